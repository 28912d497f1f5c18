/*
 * Adds a Transformation overload to each of sixteen Civil 3D object types, and every overload
 * returns TransformType.Automatic without reading or changing the object passed in. None of them
 * checks CTSettings.IsVerticalTransform, so the result is the same in vertical-only mode. The
 * overload that runs is chosen at compile time from the declared type of the receiver.
 */
namespace BelretecCoordinateTransformation.Civil
{
    /// <summary>
    /// Static class so each method can be called as an extension, for example
    /// corridor.Transformation(), without creating an instance.
    /// </summary>
    public static class AutomaticExtensions
    {
        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.Catchment catchment)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.CatchmentGroup catchmentGroup)
        {
            return TransformType.Automatic;
        }

        /// <summary>
        /// Subassembly.Transformation also returns Automatic, but only when the subassembly has an
        /// assembly and vertical mode is off. This overload has neither condition.
        /// </summary>
        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.Corridor corridor)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.Network network)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.SampleLineGroup sampleLineGroup)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.Section section)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.Grading grading)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.MassHaulLine massHaulLine)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.ProfileProjection profileProjection)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.ProfileViewPart profileViewPart)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.ProfileViewPressurePart profileViewPressurePart)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.GridVolumeSurface gridVolumeSurface)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.TinVolumeSurface tinVolumeSurface)
        {
            return TransformType.Automatic;
        }

        /// <summary>
        /// SampleLine and SampleLineGroup each have their own overload, so a sample line and its
        /// group both report Automatic.
        /// </summary>
        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.SampleLine sampleLine)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.PointCloud pointCloud)
        {
            return TransformType.Automatic;
        }

        public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.Intersection intersection)
        {
            return TransformType.Automatic;
        }
    }
}
