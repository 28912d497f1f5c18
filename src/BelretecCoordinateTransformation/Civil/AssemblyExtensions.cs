using Autodesk.Civil.DatabaseServices;

namespace BelretecCoordinateTransformation.Civil
{
    public static class AssemblyExtensions
    {
        public static TransformType Transformation(this Assembly assembly)
        {
            if (CTSettings.IsVerticalTransform)
            {

                // assemblys are 2d objects, and we have no reason to deal with them in vertical only mode.

                return TransformType.Skipped;
            }

            assembly.Location = assembly.Location.Transform();

            return TransformType.Move;
        }

        public static TransformType Transformation(this Subassembly subassembly)
        {           

            // A subassembly attached to an assembly is not touched here and is reported as
            // Automatic. Only detached ones are moved below.
            if (subassembly.AssemblyId != Autodesk.AutoCAD.DatabaseServices.ObjectId.Null && !CTSettings.IsVerticalTransform)
            {

                return TransformType.Automatic;
            }            

            if (CTSettings.IsVerticalTransform)
            {

                // it's a 2d object, and we have no reason to deal with them in vertical only mode.

                return TransformType.Skipped;
            }

            var extents = subassembly.GeometricExtents;

            // The top-left extents corner (min X, max Y) at Z 0 is the reference point. The
            // subassembly is displaced by that point's offset, so it is shifted, never reshaped.
            var northWest = new Autodesk.AutoCAD.Geometry.Point3d(extents.MinPoint.X, extents.MaxPoint.Y, 0);
            var transformedPoint = northWest.Transform();

            var mat = Autodesk.AutoCAD.Geometry.Matrix3d.Displacement(northWest.GetVectorTo(transformedPoint));
            subassembly.TransformBy(mat);

            return TransformType.Move;
        }
    }
}
