/*
 * Gives proxy entities and block references a Transformation step. Proxies are left as they are
 * and reported as skipped, while block references get the 3D coordinate-system transform and
 * report move, rotate and scale.
 */
using BelretecCoordinateTransformation.Civil;
using Autodesk.AutoCAD.DatabaseServices;

namespace BelretecCoordinateTransformation.AutoCAD
{
    public static class BlockReferenceExtensions
    {
        public static TransformType Transformation(this Autodesk.AutoCAD.DatabaseServices.ProxyEntity proxy)
        {
            return TransformType.Skipped;
        }

        public static TransformType Transformation(this BlockReference bk)
        {
            CivilUtils.ApplyCSTransform3D(bk, false);

            return TransformType.Move | TransformType.Rotate | TransformType.Scale;
        }
    }
}
