/*
 * Drives single Commands methods against a fresh, empty drawing and checks the editor text for the
 * resource message that ends each one. Run opens the drawing, sets its CGEOCS coordinate system,
 * queues the prompt answers as lines of a StringReader and then calls the command, so the system
 * variable and the answers are in place before the call. The environment variable and the static
 * Application state stay set after a test, and xUnit runs the tests of the shared Drawing
 * collection one at a time.
 */
using System.IO;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using BelretecCoordinateTransformation;
using BelretecCoordinateTransformation.Resources;
using Xunit;

namespace BelretecCoordinateTransformationTest;

// The command-line commands as Civil 3D calls them, up to their call of TransformDrawing: the checks that stop them.
[Collection("Drawing")]
public class CommandsTests
{
    /// <summary>
    /// UTM zones are measured in metres, so this code gives the metric drawing the vertical-units
    /// test needs, and the system the same-system test answers with.
    /// </summary>
    const string MetricCs = "UTM84-33N";

    /// <summary>
    /// Answers are read one line per prompt, in order, and an empty string gives none. The return
    /// value is all the editor text the command wrote to the newly opened document.
    /// </summary>
    static string Run(string cs, string answers, Action<Commands> command)
    {
        var doc = Application.DocumentManager.Open(new Database());
        Application.SetSystemVariable("CGEOCS", cs);
        doc.Editor.Input = new StringReader(answers);
        command(new Commands());
        return doc.Editor.Output.ToString();
    }

    [Fact]
    public void ProjectionNeedsACoordinateSystem()
    {
        // An empty CGEOCS stands for a drawing without a coordinate system, and no answers are
        // given, so the message comes before any prompt is answered.
        Assert.Contains(Resource.MsgNoCS, Run("", "", c => c.CoordinateSystemTransformationCommandLine()));
    }

    [Fact]
    public void ProjectionToTheSameSystemStops()
    {
        // The target is answered in lower case while CGEOCS is upper case, so this passes only if
        // the command matches the two codes regardless of case.
        Assert.Contains(Resource.MsgSameCoordinateSystem, Run(MetricCs, MetricCs.ToLower() + "\n", c => c.CoordinateSystemTransformationCommandLine()));
    }

    [Fact]
    public void VerticalDatumRejectsAnUnknownModel()
    {
        // A new temporary content folder with an empty Geoid Models folder gives a model library
        // with no model files, so NoSuchModel cannot match one.
        var content = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(content, "Geoid Models"));
        // The variable is process-wide and stays pointed at this folder until another test, such
        // as GeoidTests.Library, sets it again.
        Environment.SetEnvironmentVariable("AECCCONTENT_DIR", content);
        Assert.Contains(Resource.InvalidVerticalDatum, Run(MetricCs, "NoSuchModel\n", c => c.VerticalDatumTransformCommandLine()));
    }

    [Fact]
    public void VerticalUnitsNeedAFootDrawing()
    {
        // No answers are given, so the message must come from the check of the drawing's metric
        // system alone.
        Assert.Contains(Resource.MsgWrongCSOnUnitConversion, Run(MetricCs, "", c => c.VerticalUnitsTransformationCommandLine()));
    }
}
