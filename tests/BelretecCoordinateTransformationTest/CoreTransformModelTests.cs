using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using BelretecCoordinateTransformation;
using BelretecCoordinateTransformation.Civil;
using Xunit;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace BelretecCoordinateTransformationTest;

[Collection("Drawing")]
public class CoreTransformModelTests
{
    const string Cs = "CA83-VIF"; // US survey foot
    readonly Line line = new() { StartPoint = new Point3d(1000, 2000, 100), EndPoint = new Point3d(1010, 2020, 200) };
    readonly Circle circle = new() { Center = new Point3d(1005, 2005, 50) };
    readonly CogoPoint cogoPoint = new() { Location = new Point3d(1001, 2001, 30), PointNumber = 1 };
    readonly SurfaceElevationLabel label = new() { Location = new Point3d(1002, 2002, 40) };
    readonly DBPoint lockedPoint = new() { Position = new Point3d(1003, 2003, 60), Layer = "Locked" };
    readonly TinSurface tin = new() { Name = "EG" };

    // A drawing with a locked layer and the entities in model space, and the state TransformDrawing sets before MakeTransformation.
    static CoordinateTransformation NewDrawing(TransformFlag flag, params Entity[] entities)
    {
        var db = new Database();
        Application.DocumentManager.Open(db);
        Application.SetSystemVariable("CGEOCS", Cs);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite)).Add(new LayerTableRecord { Name = "Locked", IsLocked = true });
            var modelSpace = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
            foreach (Entity entity in entities)
                modelSpace.AppendEntity(entity);
            tr.Commit();
        }

        CTSettings.TransformFlag = flag;
        CoordinateTransformation.Settings.Transform_UnlockLayers = false;
        var ct = new CoordinateTransformation();
        typeof(CoordinateTransformation).GetMethod("ResetGlobalVariables", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        CoordinateTransformation.SourceCs = CoordinateTransformation.TargetCs = Cs;
        return ct;
    }

    // A vertical-units run (US foot to international foot) through TransformModel, with what MakeTransformation
    // stores before it (TransformDrawing and MakeTransformation name WPF types and cannot run here).
    void Run()
    {
        tin.AddVertices([new Point3d(1000, 2000, 10), new Point3d(1100, 2000, 20), new Point3d(1100, 2100, 30), new Point3d(1000, 2100, 40)]);
        var ct = NewDrawing(TransformFlag.VerticalUnits, line, circle, cogoPoint, label, lockedPoint, tin);
        CoordinateTransformation.VerticalScale = CivilUtils.GetFootScale(true);
        CoordinateTransformation.StoreTinSurfaceInfos(Application.DocumentManager.MdiActiveDocument, CoordinateTransformation.TinSurfaceInfos);
        CoordinateTransformation.PointLocations.Add(1, new PointLocation { Name = "1", OrgLocation = cogoPoint.Location });
        CoordinateTransformation.SurfaceLocations.Add("EG", new SurfaceLocation { Name = "EG", OrgExtents3d = tin.GeometricExtents, OrgArea = tin.GetTerrainProperties().SurfaceArea3D });
        CoordinateTransformation.SurfaceRebuild.Add(tin.ObjectId, false);
        tin.AutoRebuild = true;

        ct.TransformModel(TransformFlag.VerticalUnits);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TransformModel_Xrefs(bool bindExplode)
    {
        var reference = new BlockReference { Position = new Point3d(1000, 2000, 0) };
        var ct = NewDrawing(TransformFlag.VerticalUnits, reference);
        var xref = new BlockTableRecord { Name = "Survey", IsFromExternalReference = true };
        ((BlockTable)reference.Database.BlockTableId.GetObject(OpenMode.ForWrite)).Add(xref);
        xref.AppendEntity(new Line { StartPoint = new Point3d(0, 0, 100), EndPoint = new Point3d(10, 0, 100) });
        reference.BlockTableRecord = xref.ObjectId;
        CoordinateTransformation.Settings.Transform_BindExplodeXrefs = bindExplode;
        CoordinateTransformation.VerticalScale = 2;

        ct.TransformModel(TransformFlag.VerticalUnits);

        var modelSpace = (BlockTableRecord)reference.Database.CurrentSpaceId.GetObject(OpenMode.ForRead);
        var lines = modelSpace.Select(id => id.GetObject(OpenMode.ForRead)).OfType<Line>().ToList();
        if (bindExplode)
        {
            Assert.True(reference.IsErased);
            Assert.Equal(new Point3d(1000, 2000, 200), Assert.Single(lines).StartPoint);
            Assert.Equal("", CoordinateTransformation.SkippedXrefs);
        }
        else
        {
            Assert.Empty(lines);
            Assert.Contains("Survey", CoordinateTransformation.SkippedXrefs);
        }
    }

    [Fact]
    public void TransformModel_VerticalUnits()
    {
        Run();
        double s = CoordinateTransformation.VerticalScale;
        Assert.Equal(new[] { 100 * s, 200 * s, 50 * s, 30 * s, 40 * s, 60 }, new[] { line.StartPoint.Z, line.EndPoint.Z, circle.Center.Z, cogoPoint.Elevation, label.Location.Z, lockedPoint.Position.Z });
        Assert.Equal(cogoPoint.Location, CoordinateTransformation.PointLocations[1].NewLocation);

        var results = CoordinateTransformation.ResultsCollection.ToDictionary(r => r.ClassName, r => (r.Pass, r.SkipCount, r.Move));
        Assert.Equal((1, 0, true), results["Line"]);
        Assert.Equal((1, 0, true), results["Circle"]);
        Assert.Equal((1, 0, true), results["CogoPoint"]);
        Assert.Equal((1, 0, true), results["SurfaceElevationLabel"]); // counted by the second step: its first step is Delayed
        Assert.Equal((0, 1, false), results["DBPoint"]);

        var surface = CoordinateTransformation.SurfaceLocations["EG"];
        Assert.Equal((tin.GetTerrainProperties().SurfaceArea3D, tin.GeometricExtents.MaxPoint), (surface.NewArea, surface.NewExtents3d.MaxPoint));
        Assert.False(tin.AutoRebuild);

        Assert.True(TransformationUtilities.GetLatestVerticalCSTransFromDrawing(out string model, out short interpolation, out double scale));
        Assert.Equal((CoordinateTransformation.Ellipsoid, (short)-1, s), (model, interpolation, scale));
    }

    [Fact]
    public void FormatResults_ReportOfTheRun()
    {
        Run();
        string path = ResultsWriter.FormatResults(TransformFlag.VerticalUnits);
        Assert.True(File.Exists(path));
        string html = File.ReadAllText(path);
        Assert.Contains($"Vertical scale: {CoordinateTransformation.VerticalScale}", html);
        Assert.Contains("<tr><td>Line</td><td>1</td><td>0</td><td>0</td>", html);
        Assert.Contains("<tr><td>DBPoint</td><td>0</td><td>0</td><td>1</td>", html);
        Assert.Contains("<tr><td>CogoPoint</td><td>1</td>", html);
        Assert.Contains("<h3>Surfaces</h3>", html);
    }

    [Fact]
    public void TransformModel_Projection_NewPVILocations()
    {
        var alignment = new Alignment { Name = "A" };
        alignment.Entities.Add(new AlignmentLine { PassThroughPoint1 = new Point2d(1000, 2000), PassThroughPoint2 = new Point2d(1100, 2000) });
        var ct = NewDrawing(TransformFlag.Projection, alignment);
        var profile = new Profile { Name = "P", AlignmentId = alignment.ObjectId };
        profile.PVIs.AddRange([new ProfilePVI { RawStation = 0, Elevation = 10 }, new ProfilePVI { RawStation = 50, Elevation = 20 }]);
        ((BlockTableRecord)alignment.Database.CurrentSpaceId.GetObject(OpenMode.ForWrite)).AppendEntity(profile);
        CoordinateTransformation.ProfileLocations.Add("A P", new AlignmentLocation { PiList = [new PointLocation(), new PointLocation()] });

        ct.TransformModel(TransformFlag.Projection);

        var pvi = CoordinateTransformation.ProfileLocations["A P"].PiList[1];
        Assert.Equal((new Point3d(1050, 2000, 20), "50.00"), (pvi.NewLocation, pvi.NewStation));
    }
}
