/*
 * Checks that a CSToolSettings option string survives a trip through the application Settings, and
 * that the vertical-units settings name their JSON file from the US-foot flag and the Xref option
 * only.
 */
using BelretecCoordinateTransformation;
using BelretecCoordinateTransformation.Properties;
using Xunit;

namespace BelretecCoordinateTransformationTest;

[Collection("Drawing")]
public class CoreSettingsTests
{
    [Fact]
    public void SettingsStringGoesToTheSettingsAndBack()
    {
        var written = new CSToolSettings();
        written.ReadSettingsString("Layers_Cogo_Sweeten_Keep_Location");
        written.SetToApplicationSettings();
        // Applying the string sets Transform_KeepTransformedAlignment in the application settings.
        Assert.True(Settings.Default.Transform_KeepTransformedAlignment);

        var read = new CSToolSettings();
        read.ReadSettings();
        // A separate instance rebuilds the exact string, token order included, from Settings
        // alone.
        Assert.Equal("Layers_Cogo_Sweeten_Keep_Location", read.BuildString());
    }

    [Fact]
    public void VerticalUnitsStringKeepsNoAlignmentOption()
    {
        Settings.Default.Transform_USFootToInternationalFoot = true;
        var settings = new CSToolSettingsVerticalUnits();
        settings.ReadSettingsString("Xref_Sweeten_Keep_Location");
        // Sweeten, Keep and Location leave no trace in the file name, and USFoot2IFoot comes from
        // the flag set above.
        Assert.Equal("__VerticalUnits_USFoot2IFoot_Xref.json", settings.ToJsonFileName);
    }
}
