/*
 * Handles Civil 3D labels in two passes. Transformation marks surface elevation labels, surface
 * slope labels and surface contour label groups as Delayed and leaves all other labels to
 * Automatic handling. The TransformationSecondStep overloads then move those delayed labels.
 * Contour label groups have their label line points transformed. Elevation and slope labels first
 * try to set their anchor points directly. If that throws, they fall back to displacing the whole
 * label by the shift of the label's original text location. Every failure is logged and reported
 * as None.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using AD = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using CA = Autodesk.Civil.ApplicationServices.CivilApplication;

namespace BelretecCoordinateTransformation.Civil
{
    /// <summary>
    /// https://help.autodesk.com/view/OARX/2024/ENU/?guid=OARX-ManagedRefGuide-Autodesk_Civil_DatabaseServices_LabelBase
    /// </summary>
    public static class LabelBaseExtension
    {
        public static TransformType Transformation(this LabelBase label)
        {
            // Only these three surface label types get a second step; the match is on runtime
            // type.
            if (label is SurfaceElevationLabel || label is SurfaceSlopeLabel || label is SurfaceContourLabelGroup)
                return TransformType.Delayed;

            return TransformType.Automatic;
        }

        /// <summary>
        /// https://help.autodesk.com/view/OARX/2024/ENU/?guid=OARX-ManagedRefGuide-Autodesk_Civil_DatabaseServices_SurfaceContourLabelGroup
        /// </summary>
        /// <param name="contourLabel"></param>
        /// <returns></returns>
        public static TransformType TransformationSecondStep(this SurfaceContourLabelGroup contourLabel)
        {
            try
            {
                Point2dCollection pts = contourLabel.LabelLinePoints;
                // The whole collection is passed through the transform and assigned back in one
                // step, so the group either takes all the new points or keeps the old ones if the
                // assignment throws.
                contourLabel.LabelLinePoints = PointExtensions.Transform(pts);
                return TransformType.Move | TransformType.Rotate | TransformType.Scale;
            }
            catch (System.Exception exception) { IxteNor.Utils.WriteLine( "TransformationSecondStep for SurfaceContourLabelGroup Exception=" + exception.Message); }
            return TransformType.None;

        }

        /// <summary>
        /// https://help.autodesk.com/view/OARX/2024/ENU/?guid=OARX-ManagedRefGuide-Autodesk_Civil_DatabaseServices_SurfaceElevationLabel
        /// </summary>
        /// <param name="spotElevationLabel"></param>
        /// <returns></returns>
        public static TransformType TransformationSecondStep(this SurfaceElevationLabel spotElevationLabel)
        {
            try
            {
                // The text location is read before anything moves, because the fallback below
                // needs the untransformed value.
                Point3d oldLocation = spotElevationLabel.LabelLocation;
                // This is the first attempt: the label's anchor is moved, and the label keeps its
                // own placement rules.
                try { spotElevationLabel.Location = PointExtensions.Transform(spotElevationLabel.Location); }
                catch (System.Exception ex)
                {
                    IxteNor.Utils.WriteLine("TransformationSecondStep for SurfaceElevationLabel Exception1=" + ex.Message);
                    try
                    {
                        Point3d p = oldLocation;
                        Point3d transformedPoint = PointExtensions.Transform(p);
                        // The fallback uses the label text location, not the anchor, to build the
                        // shift. The label then moves by that vector with no rotation or scale.
                        Vector3d vector = p.GetVectorTo(transformedPoint);
                        Matrix3d dispText = Matrix3d.Displacement(vector);
                        spotElevationLabel.TransformBy(dispText);
                    }
                    catch(System.Exception ex1)
                    {
                        IxteNor.Utils.WriteLine("TransformationSecondStep for SurfaceElevationLabel Exception2=" + ex1.Message);
                        return TransformType.None;
                    }
                };

            }
            catch(System.Exception exception) { IxteNor.Utils.WriteLine("TransformationSecondStep for SurfaceElevationLabel Exception0=" + exception.Message); return TransformType.None; }
            // The result is reported as Move on either the direct path or the fallback path.
            return TransformType.Move;
        }

        public static TransformType TransformationSecondStep(this SurfaceSlopeLabel label)
        {
            try
            {
                // Both the text location and the first anchor are saved before any change, so the
                // fallback can undo a partial move.
                Point3d oldLocation = label.LabelLocation;
                Point3d oldPoint = label.Location;
                try 
                { 
                    label.Location = PointExtensions.Transform(label.Location);
                    // Only two-point slope labels have a second anchor to transform.
                    if (label.SlopeLabelType == SurfaceSlopeLabelType.TwoPoint)
                        label.Location2 = PointExtensions.Transform(label.Location2);
                }
                catch (System.Exception ex) 
                {
                    IxteNor.Utils.WriteLine("TransformationSecondStep for SurfaceSlopeLabel Exception1=" + ex.Message);
                    try
                    {
                        label.Location = oldPoint; //the first point may have moved already; the displacement moves both
                        Point3d p = oldLocation;
                        Point3d transformedPoint = PointExtensions.Transform(p);
                        Vector3d vector = p.GetVectorTo(transformedPoint);
                        Matrix3d dispText = Matrix3d.Displacement(vector);
                        label.TransformBy(dispText);
                    }
                    catch (System.Exception ex1)
                    {
                        IxteNor.Utils.WriteLine("TransformationSecondStep for SurfaceSlopeLabel Exception2=" + ex1.Message);
                        return TransformType.None;
                    }
                };
            }
            catch(System.Exception exception) { IxteNor.Utils.WriteLine("TransformationSecondStep for SurfaceSlopeLabel Exception0=" + exception.Message); return TransformType.None; }
            // Unlike the elevation label, a slope label reports Rotate as well, because both
            // anchor points are mapped.
            return TransformType.Move | TransformType.Rotate;
        }
    }
}
