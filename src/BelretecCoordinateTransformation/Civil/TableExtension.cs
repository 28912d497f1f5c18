/*
 * Moves a Civil table so that its top-left corner lands where the coordinate transform puts that
 * corner, leaving rotation and scale alone. When vertical transforms are on, the table is left for
 * automatic handling.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

#nullable enable

namespace BelretecCoordinateTransformation.Civil
{
    public static class TableExtension
    {
        public static TransformType Transformation(this Table table)
        {
            if (CTSettings.IsVerticalTransform)
            {
                return TransformType.Automatic;
            }
            Autodesk.AutoCAD.DatabaseServices.Extents3d extents = table.GeometricExtents;

            Point3d point1 = new(extents.MinPoint.X, extents.MaxPoint.Y, 0);
            Point3d point2 = point1.Transform();

            Matrix3d m = Matrix3d.Displacement(point1.GetVectorTo(point2));

            table.TransformBy(m);
            return TransformType.Move;
        }
    }
}
