/*
 * Holds the current coordinate transformation as static state and exposes extension methods that
 * move points accordingly. SetTransform has to run first: it loads the projection transform
 * between the two coordinate systems, the transforms from each system to its datum lat/long
 * system, and, when both elevation models are given, a geoid elevation tool. Transform on Point3d
 * then branches on CTSettings.TransformFlag: a projection moves X and Y, a vertical datum change
 * adds a geoid delta, and a vertical unit change scales Z. The collection overloads map each point
 * into a new collection. On an exception, the Point3d and Point2d versions log the message and
 * return the input point unchanged.
 */
using IxteNor;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Infrastructure.SpatialReferenceMgd;
using System;

namespace BelretecCoordinateTransformation;

public static class PointExtensions
{
    /// <summary>
    /// Projection from the source system to the target system.
    /// </summary>
    private static CoordinateReferenceSystemTransformation _transformToTarget;
    /// <summary>
    /// Transforms from the source and target systems to their datum lat/long systems; PointLocation
    /// uses these through ToLatLongSource and ToLatLongTarget.
    /// </summary>
    private static CoordinateReferenceSystemTransformation _transformToLatLong;
    private static CoordinateReferenceSystemTransformation _transformToLatLongTarget;
    /// <summary>
    /// Recreated on every SetTransform call and configured for elevation deltas; the shared
    /// instance below is used only to look up datum system names.
    /// </summary>
    private static GeoidElevationTool _geoidElevationTool;
    private static GeoidElevationTool geoidElevationTool = new();
    private static bool ShowVerticalDatumTransformLog = false;
    public static GeoidModelFile SourceElevationModel { get; set; }
    public static GeoidModelFile TargetElevationModel { get; set; }

    private static void SetVerticalDatumTransformLogFlag()
    {
        // Detailed vertical-datum logging is turned on only when QAFLAGS equals exactly 661.
        ShowVerticalDatumTransformLog = AcadQaflags() == 661;
    }

    private static short AcadQaflags()
    {
        return Convert.ToInt16(Application.GetSystemVariable("QAFLAGS"));
    }

    /// <summary>
    /// Sets the transform for the given source and target coordinate systems.
    /// </summary>
    public static void SetTransform(string oldCs, string newCs, GeoidModelFile sourceEm, GeoidModelFile targetEm)
    {
        _transformToTarget = Utils.CSLoad(oldCs, newCs);

        // If loading fails, the method returns early and the lat/long transforms and elevation
        // tool from any earlier call stay as they were.
        if (_transformToTarget == null)
        {
            System.Windows.MessageBox.Show($"Failed to load Coordinate System Transformation from \"{oldCs}\" to \"{newCs}\".");
            return;
        }

        var unitCode = _transformToTarget.GetSource().UnitCode;

        var oldDatumCS = geoidElevationTool.GetDatumCS(_transformToTarget.GetSource());
        _transformToLatLong = Utils.CSLoad(oldCs, oldDatumCS);

        var newDatumCS = geoidElevationTool.GetDatumCS(_transformToTarget.GetTarget());
        _transformToLatLongTarget = Utils.CSLoad(newCs, newDatumCS);

        _geoidElevationTool = new GeoidElevationTool();

        var setting = BelretecCoordinateTransformation.Properties.Settings.Default;

        // The vertical datum setup runs only when both elevation models are supplied.
        if (sourceEm != null && targetEm != null)
        {
            SetVerticalDatumTransformLogFlag();

            TransformationUtilities.GetLatestVerticalCSTransFromDrawing(out string sourceGeoidOrHydroModelName, out short verticalInterpolation, out double verticalScale);

            // A negative interpolation value read from the drawing falls back to the saved
            // setting. For example, -1 from the drawing uses the setting, while 2 is used as is.
            _geoidElevationTool.SetupTransformation(sourceEm, targetEm, TransformationUtilities.FindExtents(), unitCode, (verticalInterpolation >= 0) ? verticalInterpolation : setting.Transform_VerticalInterpolation, setting.Transform_VerticalInterpolation);
        }
    }

    public static bool NotEqual(this double orgValue, double newValue)
    {
        // Treats differences up to TOLORENCE as equal, so 1.0 and 1.0 + TOLORENCE/2 are not "not
        // equal".
        return Math.Abs(orgValue - newValue) > IxteNor.ExtenstionClass.TOLORENCE;
    }

    public static Point3d Transform(this Point3d pt)
    {
        var newPt = pt;

        switch(CTSettings.TransformFlag)
        {
            case TransformFlag.Projection:
                try
                {
                    var x = pt.X;
                    var y = pt.Y;
                    // Only X and Y are projected; Z is carried over unchanged.
                    _transformToTarget.Transform(ref x, ref y);

                    newPt = new Point3d(x, y, pt.Z);
                }
                catch (Exception ex)
                {
                    Utils.WriteLine(ex.Message);
                    return pt;
                }
                break;
            case TransformFlag.VerticalDatum:
                try
                {
                    var delta = _geoidElevationTool.GetElevationDelta(pt);
                    if (ShowVerticalDatumTransformLog)
                    {
                        var geoLocation = _geoidElevationTool.ToLLPoint2d(pt);
                        CSTestUtils.WriteLineMessage($"Vertical Datum Transform: LongLat=({geoLocation.X},{geoLocation.Y}) ElevationDelta={delta.Z}");
                    }

                    // Adds the geoid delta vector to the point, shifting its elevation.
                    newPt += delta;
                }
                catch (Exception ex)
                {
                    Utils.WriteLine(ex.Message);
                    return pt;
                }
                break;
            case TransformFlag.VerticalUnits:
                // Only Z is scaled; for example, Z 100 with VerticalScale 0.3048 becomes 30.48.
                newPt = new Point3d(newPt.X, newPt.Y, newPt.Z * CoordinateTransformation.VerticalScale);
                break;
            default:
                return newPt;
        }

        return newPt;
    }

    public static Point2d ToLatLongSource(this Point3d pt)
    {
        var x = pt.X;
        var y = pt.Y;
        Utils.TransformNoException(_transformToLatLong, ref x, ref y);

        // The components are swapped: X of the result holds the transformed y value and Y holds
        // the transformed x value.
        return new Point2d(y, x);
    }

    public static Point2d ToLatLongTarget(this Point3d pt)
    {
        var x = pt.X;
        var y = pt.Y;
        Utils.TransformNoException(_transformToLatLongTarget, ref x, ref y);

        return new Point2d(y, x);
    }

    public static Point2d Transform(this Point2d pt)
    {
        // Under the vertical modes a 2D point has nothing to change, so it is returned as is.
        if (CTSettings.TransformFlag != TransformFlag.Projection)
        {
            return pt;
        }

        try
        {
            var x = pt.X;
            var y = pt.Y;
            _transformToTarget.Transform(ref x, ref y);

            return new Point2d(x, y);
        }
        catch (Exception ex)
        {
            Utils.WriteLine(ex.Message);
        }

        return pt;
    }

    public static Point3dCollection Transform(this Point3dCollection ptCollection)
    {
        // Builds a new collection and leaves the input unchanged; each point follows the same mode
        // rules and failure handling as the single-point version.
        var transformPointCollection = new Point3dCollection();
        foreach (Point3d pt in ptCollection)
        {
            transformPointCollection.Add(pt.Transform());
        }

        return transformPointCollection;
    }

    public static Point2dCollection Transform(this Point2dCollection ptCollection)
    {
        var transformPointCollection = new Point2dCollection();
        var enumerator = ptCollection.GetEnumerator();
        while (enumerator.MoveNext())
        {
            transformPointCollection.Add(enumerator.Current.Transform());
        }

        return transformPointCollection;
    }
}
