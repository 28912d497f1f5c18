/*
 * Checks the projection baseline round trip on a one-line drawing: GenerateProjectionBaselineJson
 * records the drawing, CheckCurrentDwgResult compares the drawing with that record, and a changed
 * end point must make the comparison fail. The drawing, its LL84 system and the Projection flag
 * are set before the ResultsCollection is recreated. A last step checks that generating the
 * baseline for a drawing named with an upper-case .DWG extension leaves that file's contents as
 * they were.
 */
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BelretecCoordinateTransformation;
using Xunit;

namespace BelretecCoordinateTransformationTest;

/// <summary>
/// The Drawing collection makes xUnit run these tests one at a time with the other tests that
/// change the static Application and settings state.
/// </summary>
[Collection("Drawing")]
public class CoreBaselineTests
{
    [Fact]
    public void BaselineJsonMatchesTheDrawingUntilItChanges()
    {
        // CreateTempSubdirectory makes a new folder on every run, so the drawing's file name has
        // not been used before.
        var db = new Database { Filename = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Baseline.dwg") };
        Application.DocumentManager.Open(db);
        Application.SetSystemVariable("CGEOCS", "LL84");
        CTSettings.TransformFlag = TransformFlag.Projection;
        var line = new Line { StartPoint = new Point3d(1, 2, 3), EndPoint = new Point3d(4, 5, 6) };
        using (var tr = db.TransactionManager.StartTransaction())
        {
            (tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord).AppendEntity(line);
            tr.Commit();
        }
        _ = new CoordinateTransformation(); // a fresh ResultsCollection for the report part

        CSTestUtils.GenerateProjectionBaselineJson();
        Assert.True(CSTestUtils.CheckCurrentDwgResult(TransformFlag.Projection));

        // Only the end point's Z moves, from 6 to 7, so the comparison has to notice a one-unit
        // change in elevation.
        line.EndPoint = new Point3d(4, 5, 7);
        Assert.False(CSTestUtils.CheckCurrentDwgResult(TransformFlag.Projection));

        // a drawing with an upper-case extension keeps its file
        db.Filename = Path.ChangeExtension(db.Filename, ".DWG");
        // Known text in the drawing file shows whether generating the baseline overwrote it.
        File.WriteAllText(db.Filename, "drawing");
        CSTestUtils.GenerateProjectionBaselineJson();
        Assert.Equal("drawing", File.ReadAllText(db.Filename));
    }
}
