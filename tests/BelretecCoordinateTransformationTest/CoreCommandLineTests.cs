using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using BelretecCoordinateTransformation.Civil;
using BelretecCoordinateTransformation.Resources;
using Xunit;

namespace BelretecCoordinateTransformationTest;

// The command-line transformations of CivilUtils up to their call of TransformDrawing: the checks that stop them.
[Collection("Drawing")]
public class CoreCommandLineTests
{
    const string MetricCs = "UTM84-33N";

    static Document OpenDrawing(string cs, string answers)
    {
        var doc = Application.DocumentManager.Open(new Database());
        Application.SetSystemVariable("CGEOCS", cs);
        doc.Editor.Input = new StringReader(answers);
        return doc;
    }

    [Fact]
    public void ProjectionNeedsACoordinateSystem()
    {
        var doc = OpenDrawing("", "");
        Assert.False(CivilUtils.CoordinateSystemTransformationCommandLine());
        Assert.Contains(Resource.MsgNoCS, doc.Editor.Output.ToString());
    }

    [Fact]
    public void ProjectionToTheSameSystemStops()
    {
        var doc = OpenDrawing(MetricCs, MetricCs.ToLower() + "\n");
        Assert.False(CivilUtils.CoordinateSystemTransformationCommandLine());
        Assert.Contains(Resource.MsgSameCoordinateSystem, doc.Editor.Output.ToString());
    }

    [Fact]
    public void VerticalDatumRejectsAnUnknownModel()
    {
        var content = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(content, "Geoid Models"));
        Environment.SetEnvironmentVariable("AECCCONTENT_DIR", content);
        var doc = OpenDrawing(MetricCs, "NoSuchModel\n");
        Assert.False(CivilUtils.VerticalDatumTransformCommandLine());
        Assert.Contains(Resource.InvalidVerticalDatum, doc.Editor.Output.ToString());
    }

    [Fact]
    public void VerticalUnitsNeedAFootDrawing()
    {
        var doc = OpenDrawing(MetricCs, "");
        Assert.False(CivilUtils.VerticalUnitsTransformationCommandLine());
        Assert.Contains(Resource.MsgWrongCSOnUnitConversion, doc.Editor.Output.ToString());
    }
}
