using System.Globalization;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Infrastructure.SpatialReferenceMgd;
using BelretecCoordinateTransformation;
using BelretecCoordinateTransformation.Civil;
using IxteNor;
using Xunit;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;

namespace BelretecCoordinateTransformationTest;

[Collection("Drawing")]
public class CoreTransformModelTests
{
    const string Cs = "CA83-VIF"; // US survey foot
    const string Osgb = "OSGB1936.NationalGrid";
    readonly Line lineOsgb = new() { StartPoint = new Point3d(530000, 180000, 100), EndPoint = new Point3d(531000, 180500, 120) };
    readonly Line line = new() { StartPoint = new Point3d(1000, 2000, 100), EndPoint = new Point3d(1010, 2020, 200) };
    readonly Circle circle = new() { Center = new Point3d(1005, 2005, 50) };
    readonly CogoPoint cogoPoint = new() { Location = new Point3d(1001, 2001, 30), PointNumber = 1 };
    readonly SurfaceElevationLabel label = new() { Location = new Point3d(1002, 2002, 40) };
    /// <summary>
    /// It sits on the layer NewDrawing creates locked, so it is the object the run must skip. Its Z
    /// stays 60.
    /// </summary>
    readonly DBPoint lockedPoint = new() { Position = new Point3d(1003, 2003, 60), Layer = "Locked" };
    readonly TinSurface tin = new() { Name = "EG" };

    // A drawing with a locked layer and the entities in model space, and the state TransformDrawing sets before MakeTransformation.
    static CoordinateTransformation NewDrawing(TransformFlag flag, string cs, params Entity[] entities)
    {
        var db = new Database();
        Application.DocumentManager.Open(db);
        Application.SetSystemVariable("CGEOCS", cs);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite)).Add(new LayerTableRecord { Name = "Locked", IsLocked = true });
            var modelSpace = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
            foreach (Entity entity in entities)
                modelSpace.AppendEntity(entity);
            tr.Commit();
        }

        CTSettings.TransformFlag = flag;
        // With unlocking off, the locked layer stays locked for the whole run.
        CoordinateTransformation.Settings.Transform_UnlockLayers = false;
        var ct = new CoordinateTransformation();
        // This method is private static and is reached by reflection. The static collections are
        // shared by every test in the process, so each drawing starts from reset state.
        typeof(CoordinateTransformation).GetMethod("ResetGlobalVariables", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        // Source and target start equal. LoadTransform replaces the target.
        CoordinateTransformation.SourceCs = CoordinateTransformation.TargetCs = cs;
        return ct;
    }

    // What a successful SetTransform sets (it names WPF types and cannot run here), with the target and the models TransformDrawing sets.
    static void LoadTransform(string targetCs, GeoidModelFile sourceEm = null, GeoidModelFile targetEm = null)
    {
        string sourceCs = CoordinateTransformation.SourceCs;
        CoordinateTransformation.TargetCs = targetCs;
        (CoordinateTransformation.SourceElevationModel, CoordinateTransformation.TargetElevationModel) = (sourceEm, targetEm);
        // Loaded from the current source to the new target and stored as the transform the run
        // uses.
        var transform = CoordinateTransformation.Transform = CoordinateReferenceSystemTransformation.Load(sourceCs, targetCs);
        var tool = new GeoidElevationTool();
        // These are private static fields of PointExtensions, written by reflection because
        // SetTransform cannot run here.
        void Set(string field, object value) => typeof(PointExtensions).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        Set("_transformToTarget", transform);
        Set("_transformToLatLong", Utils.CSLoad(sourceCs, tool.GetDatumCS(transform.GetSource())));
        Set("_transformToLatLongTarget", Utils.CSLoad(targetCs, tool.GetDatumCS(transform.GetTarget())));
        // The geoid tool is set up only when both models are given. A projection run leaves it
        // without models.
        if (sourceEm != null && targetEm != null)
        {
            // The same interpolation setting is used for the source and the target model.
            int interpolation = CoordinateTransformation.Settings.Transform_VerticalInterpolation;
            tool.SetupTransformation(sourceEm, targetEm, TransformationUtilities.FindExtents(), transform.GetSource().UnitCode, interpolation, interpolation);
        }
        Set("_geoidElevationTool", tool);
    }

    static void AssertNear(Point3d expected, Point3d actual, double tolerance) =>
        Assert.True(expected.GetVectorTo(actual).Length < tolerance, $"expected {expected.X}, {expected.Y}, {expected.Z}; was {actual.X}, {actual.Y}, {actual.Z}");

    // A vertical-units run (US foot to international foot) through TransformModel, with what MakeTransformation
    // stores before it (TransformDrawing and MakeTransformation name WPF types and cannot run here).
    void Run()
    {
        // A 100 × 100 square with a different elevation at each corner, so scaling Z changes the
        // area.
        tin.AddVertices([new Point3d(1000, 2000, 10), new Point3d(1100, 2000, 20), new Point3d(1100, 2100, 30), new Point3d(1000, 2100, 40)]);
        // Weeding distance 2 and angle 0.1 are checked after the run, to show the breakline
        // survives it.
        tin.BreaklinesDefinition.AddStandardBreaklines([new Point3d(1000, 2000, 10), new Point3d(1100, 2100, 30)], 1, 10, 2, 0.1);
        var ct = NewDrawing(TransformFlag.VerticalUnits, Cs, line, circle, cogoPoint, label, lockedPoint, tin);
        // The foot-to-foot factor is taken from the code under test, so the asserts below use
        // whatever it returns.
        CoordinateTransformation.VerticalScale = CivilUtils.GetFootScale(true);
        CoordinateTransformation.StoreTinSurfaceInfos(Application.DocumentManager.MdiActiveDocument, CoordinateTransformation.TinSurfaceInfos);
        CoordinateTransformation.PointLocations.Add(1, new PointLocation { Name = "1", OrgLocation = cogoPoint.Location });
        CoordinateTransformation.SurfaceLocations.Add("EG", new SurfaceLocation { Name = "EG", OrgExtents3d = tin.GeometricExtents, OrgArea = tin.GetTerrainProperties().SurfaceArea3D });
        CoordinateTransformation.SurfaceRebuild.Add(tin.ObjectId, false);
        // Set on, so the test can see that the run turns it off.
        tin.AutoRebuild = true;

        ct.TransformModel(TransformFlag.VerticalUnits);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TransformModel_Xrefs(bool bindExplode)
    {
        var reference = new BlockReference { Position = new Point3d(1000, 2000, 0) };
        var ct = NewDrawing(TransformFlag.VerticalUnits, Cs, reference);
        var xref = new BlockTableRecord { Name = "Survey", IsFromExternalReference = true };
        ((BlockTable)reference.Database.BlockTableId.GetObject(OpenMode.ForWrite)).Add(xref);
        xref.AppendEntity(new Line { StartPoint = new Point3d(0, 0, 100), EndPoint = new Point3d(10, 0, 100) });
        // The reference now points at the xref. Its only content is one line at Z 100.
        reference.BlockTableRecord = xref.ObjectId;
        CoordinateTransformation.Settings.Transform_BindExplodeXrefs = bindExplode;
        // With a scale of 2, the bound line's Z of 100 becomes 200.
        CoordinateTransformation.VerticalScale = 2;

        ct.TransformModel(TransformFlag.VerticalUnits);

        var modelSpace = (BlockTableRecord)reference.Database.CurrentSpaceId.GetObject(OpenMode.ForRead);
        var lines = modelSpace.Select(id => id.GetObject(OpenMode.ForRead)).OfType<Line>().ToList();
        if (bindExplode)
        {
            // Binding and exploding erases the reference and leaves the xref's line in model
            // space, scaled. Nothing is reported as skipped.
            Assert.True(reference.IsErased);
            Assert.Equal(new Point3d(1000, 2000, 200), Assert.Single(lines).StartPoint);
            Assert.Equal("", CoordinateTransformation.SkippedXrefs);
        }
        else
        {
            // Without binding, nothing is added to model space, and the xref is named in
            // SkippedXrefs.
            Assert.Empty(lines);
            Assert.Contains("Survey", CoordinateTransformation.SkippedXrefs);
        }
    }

    [Fact]
    public void TransformModel_VerticalUnits()
    {
        Run();
        double s = CoordinateTransformation.VerticalScale;
        // Every Z is scaled except the point on the locked layer, which keeps 60.
        Assert.Equal(new[] { 100 * s, 200 * s, 50 * s, 30 * s, 40 * s, 60 }, new[] { line.StartPoint.Z, line.EndPoint.Z, circle.Center.Z, cogoPoint.Elevation, label.Location.Z, lockedPoint.Position.Z });
        // The cogo point's new location is recorded from where it ended up.
        Assert.Equal(cogoPoint.Location, CoordinateTransformation.PointLocations[1].NewLocation);

        var results = CoordinateTransformation.ResultsCollection.ToDictionary(r => r.ClassName, r => (r.Pass, r.SkipCount, r.Move));
        Assert.Equal((1, 0, true), results["Line"]);
        Assert.Equal((1, 0, true), results["Circle"]);
        Assert.Equal((1, 0, true), results["CogoPoint"]);
        Assert.Equal((1, 0, true), results["SurfaceElevationLabel"]); // counted by the second step: its first step is Delayed
        // Skipped once and not moved.
        Assert.Equal((0, 1, false), results["DBPoint"]);

        var surface = CoordinateTransformation.SurfaceLocations["EG"];
        // The new area and extents recorded for the surface are those it has after the run.
        Assert.Equal((tin.GetTerrainProperties().SurfaceArea3D, tin.GeometricExtents.MaxPoint), (surface.NewArea, surface.NewExtents3d.MaxPoint));
        Assert.False(tin.AutoRebuild);
        var breakline = Assert.Single(tin.Operations.OfType<SurfaceOperationAddBreakline>());
        Assert.Equal((2, 0.1), (breakline.WeedingDistance, breakline.WeedingAngle));

        Assert.True(TransformationUtilities.GetLatestVerticalCSTransFromDrawing(out string model, out short interpolation, out double scale));
        // A vertical-units run records the ellipsoid model, interpolation -1 and the scale it
        // applied.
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
        // The Line row shows its single pass in the second cell. The DBPoint row shows its skip in
        // the fourth.
        Assert.Contains("<tr><td>Line</td><td>1</td><td>0</td><td>0</td>", html);
        Assert.Contains("<tr><td>DBPoint</td><td>0</td><td>0</td><td>1</td>", html);
        Assert.Contains("<tr><td>CogoPoint</td><td>1</td>", html);
        Assert.Contains("<h3>Surfaces</h3>", html);
    }

    [Fact]
    public void TransformModel_Projection()
    {
        var cogoPointOsgb = new CogoPoint { Location = new Point3d(530100, 180100, 101), PointNumber = 1 };
        var alignment = new Alignment { Name = "A" };
        alignment.Entities.Add(new AlignmentLine { PassThroughPoint1 = new Point2d(530000, 180000), PassThroughPoint2 = new Point2d(530100, 180000) });
        var ct = NewDrawing(TransformFlag.Projection, Osgb, lineOsgb, cogoPointOsgb, alignment);
        var profile = new Profile { Name = "P", AlignmentId = alignment.ObjectId };
        profile.PVIs.AddRange([new ProfilePVI { RawStation = 0, Elevation = 10 }, new ProfilePVI { RawStation = 50, Elevation = 20 }]);
        ((BlockTableRecord)alignment.Database.CurrentSpaceId.GetObject(OpenMode.ForWrite)).AppendEntity(profile);
        CoordinateTransformation.PointLocations.Add(1, new PointLocation { OrgLocation = cogoPointOsgb.Location });
        // The key is the alignment name and the profile name joined by a space. There is one PI
        // entry for each of the two PVIs.
        CoordinateTransformation.ProfileLocations.Add("A P", new AlignmentLocation { PiList = [new PointLocation(), new PointLocation()] });
        CoordinateTransformation.AlignmentLocations.Add("A", new AlignmentLocation());
        // the event points are read inside the caller's transaction, which stays open
        using (var tr = alignment.Database.TransactionManager.StartTransaction())
        {
            new AlignmentEventPoints().ReadEventPoints(alignment);
            var pvi = new EventPoint { ParentId = profile.ObjectId, Station = 50 };
            // Reading the event points must not commit or replace the caller's transaction.
            Assert.Same(tr, alignment.Database.TransactionManager.TopTransaction);
            // An event point built from the profile's id equals one that names "Profile P" at the
            // same station, and hashes the same.
            Assert.Contains(new EventPoint { ParentName = "Profile P", Station = 50 }, new HashSet<EventPoint> { pvi });
        }
        // London lies far west of zone 33's central meridian, so the eastings come out negative.
        LoadTransform("UTM84-33N");

        ct.TransformModel(TransformFlag.Projection);

        // figures from PROJ, EPSG:27700 to EPSG:32633
        AssertNear(new Point3d(-547138.82, 5815199.84, 100), lineOsgb.StartPoint, 0.05);
        AssertNear(new Point3d(-546035.70, 5815457.60, 120), lineOsgb.EndPoint, 0.05);
        AssertNear(new Point3d(-547016.75, 5815274.90, 101), cogoPointOsgb.Location, 0.05);
        // The first PVI, at station 0, lands on the alignment's start point with the PVI's
        // elevation 10 as Z.
        AssertNear(new Point3d(-547138.82, 5815199.84, 10), CoordinateTransformation.ProfileLocations["A P"].PiList[0].NewLocation, 0.05);
    }

    [Fact]
    public void TransformModel_VerticalDatum()
    {
        var ct = NewDrawing(TransformFlag.VerticalDatum, Osgb, lineOsgb);
        // The folder name carries the process id, so parallel test processes do not share model
        // files.
        string models = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"CoreTransformModelTests-{Environment.ProcessId}", "Geoid Models")).FullName;
        // ISG 1.0 over lat 51..52, lon -1..1, 0.5 degree nodes, rows north to south
        string Isg(Func<double, double, double> height) => "lat min = 51\nlat max = 52\nlon min = -1\nlon max = 1\ndelta lat = 0.5\ndelta lon = 0.5\nnrows = 3\nncols = 5\nend_of_head\n"
            + string.Join("\n", new[] { 52, 51.5, 51 }.Select(lat => string.Join(" ", new[] { -1, -0.5, 0, 0.5, 1 }.Select(lon => height(lat, lon).ToString(CultureInfo.InvariantCulture)))));
        // The source height is a plane: 45 + 2(lat − 51) + (lon + 1). The target is 40 everywhere.
        File.WriteAllText(Path.Combine(models, "SOURCE.isg"), Isg((lat, lon) => 45 + 2 * (lat - 51) + (lon + 1)));
        File.WriteAllText(Path.Combine(models, "TARGET.isg"), Isg((lat, lon) => 40));
        Environment.SetEnvironmentVariable("AECCCONTENT_DIR", Path.GetDirectoryName(models));
        var library = GeoidModelLibrary.GetGeoidLibrary();
        // Bilinear interpolation reproduces a plane exactly, so the expected heights below are
        // exact.
        CoordinateTransformation.Settings.Transform_VerticalInterpolation = (int)GeoidElevationTool.VerticalDatumInterpolation.Bilinear;
        LoadTransform(Osgb, library["SOURCE"], library["TARGET"]);

        ct.TransformModel(TransformFlag.VerticalDatum);

        // PROJ puts the ends at lat 51.503480, lon -0.126748 and lat 51.507743, lon -0.112161 on OSGB36
        Assert.Equal(106.8802, lineOsgb.StartPoint.Z, 0.001);
        Assert.Equal(126.9033, lineOsgb.EndPoint.Z, 0.001);
        Assert.True(TransformationUtilities.GetLatestVerticalCSTransFromDrawing(out string model, out short interpolation, out _));
        // The drawing records the target model and the interpolation 0.
        Assert.Equal(("TARGET", (short)0), (model, interpolation));
    }
}
