/*
 * Classifies parcel objects for the transform. Sites and parcels report Automatic. Parcel segments
 * get a 3D coordinate-system transform through CivilUtils, except during a vertical transform,
 * when they are skipped.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;

using AD = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using CA = Autodesk.Civil.ApplicationServices.CivilApplication;

namespace BelretecCoordinateTransformation.Civil
{ 
    public static class ParcelExtensions
    {  

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.Site site) { return TransformType.Automatic; }
        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.Parcel parcel) { return TransformType.Automatic; }
        public static TransformType Transformation(this ParcelSegment parcelSegment)
        {
            if (!CTSettings.IsVerticalTransform)
            {
                // The second argument is passed as false; the segment itself is changed in place.
                CivilUtils.ApplyCSTransform3D(parcelSegment, false);
                return TransformType.Move | TransformType.Rotate | TransformType.Scale;
            }
            return TransformType.Skipped;
        }
    }
}
