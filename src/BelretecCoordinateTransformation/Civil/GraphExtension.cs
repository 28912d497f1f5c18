/*
 * Moves Civil 3D graph-like views by a single translation. Graph and SuperelevationView move their
 * insertion Location through the point transform and are skipped during a vertical transform.
 * Sheet is shifted as a whole by the displacement of its extents' minimum point.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using AD = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using CA = Autodesk.Civil.ApplicationServices.CivilApplication;

namespace BelretecCoordinateTransformation.Civil
{
    public static class GraphExtension
    {
        public static TransformType Transformation(this Graph graph)
        {
            if (CTSettings.IsVerticalTransform) return TransformType.Skipped;

            graph.Location = PointExtensions.Transform(graph.Location);

            return TransformType.Move;
        }

        /// <summary>
        /// https://help.autodesk.com/view/OARX/2024/ENU/?guid=OARX-ManagedRefGuide-Autodesk_Civil_DatabaseServices_SuperelevationView
        /// </summary>
        /// <param name="graph"></param>
        /// <returns></returns>
        public static TransformType Transformation(this SuperelevationView graph)
        {
            if (CTSettings.IsVerticalTransform) return TransformType.Skipped;
            graph.Location = PointExtensions.Transform(graph.Location);
            return TransformType.Move;
        }

        public static TransformType Transformation(this Sheet sheet)
        {
            Extents3d ext = sheet.GeometricExtents;
            Point3d minPt = ext.MinPoint;
            Point3d newMinPt = PointExtensions.Transform(minPt);
            // This is a pure translation: rotation and scale from the transform are not applied.
            // For example, if the minimum point (100,200,0) maps to (150,180,0), the whole sheet
            // moves by (50,-20,0).
            Vector3d vector = minPt.GetVectorTo(newMinPt);
            Matrix3d dispSheet = Matrix3d.Displacement(vector);
            sheet.TransformBy(dispSheet);
            return TransformType.Move;
        }
    }
}
