/*
 * Covers two readers of the active drawing: GetLatestVerticalCSTransFromDrawing, which returns the
 * vertical datum record stored as xdata on the drawing's GeoLocationData, and FindExtents, which
 * bounds the entities in model space. Each test first opens its own empty drawing, because both
 * methods read the active document.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BelretecCoordinateTransformation;
using Xunit;

namespace BelretecCoordinateTransformationTest;

[Collection("Drawing")]
public class CoreTransformationUtilitiesTests
{
    [Fact]
    public void DrawingWithoutRecordIsOnTheEllipsoid()
    {
        Application.DocumentManager.Open(new Database());
        // With no record the method returns false and still fills its out values with the
        // defaults: Ellipsoid, interpolation -1 and scale 1.
        Assert.False(TransformationUtilities.GetLatestVerticalCSTransFromDrawing(out var model, out var interpolation, out var scale));
        Assert.Equal(("Ellipsoid", (short)-1, 1.0), (model, interpolation, scale));
    }

    [Fact]
    public void RecordWithoutModelNameIsOnTheEllipsoid()
    {
        var db = new Database();
        Application.DocumentManager.Open(db);
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var geoData = tr.GetObject(db.GeoDataObject, OpenMode.ForWrite) as GeoLocationData;
            // The record layout read back: group 1001 holds the application name, 1000 the model
            // name, 1040 the scale and 1070 the interpolation as a short.
            geoData.XData = new ResultBuffer(new TypedValue(1001, "BelretecTransformationTools"), new TypedValue(1000, ""),
                new TypedValue(1040, 0.999998), new TypedValue(1070, (short)1));
            tr.Commit();
        }
        Assert.True(TransformationUtilities.GetLatestVerticalCSTransFromDrawing(out var model, out var interpolation, out var scale));
        // An empty model name comes back as Ellipsoid, while the scale and interpolation come back
        // as stored.
        Assert.Equal(("Ellipsoid", (short)1, 0.999998), (model, interpolation, scale));
    }

    [Fact]
    public void ExtentsCoverTheModelSpace()
    {
        var db = new Database();
        Application.DocumentManager.Open(db);
        // An empty model space gives a default Extents3d, not an exception.
        Assert.Equal(new Extents3d(), TransformationUtilities.FindExtents());
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var modelSpace = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
            modelSpace.AppendEntity(new Line { StartPoint = new Point3d(1, 5, 0), EndPoint = new Point3d(3, 2, 1) });
            modelSpace.AppendEntity(new DBPoint { Position = new Point3d(-4, 3, 2) });
            tr.Commit();
        }
        var extents = TransformationUtilities.FindExtents();
        // The line gives the lowest Y (2) and Z (0) and the highest X (3) and Y (5); the point
        // gives the lowest X (-4) and the highest Z (2).
        Assert.Equal((new Point3d(-4, 2, 0), new Point3d(3, 5, 2)), (extents.MinPoint, extents.MaxPoint));
    }
}
