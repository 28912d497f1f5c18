// Stand-in for the Autodesk host API (Autodesk.Infrastructure.SpatialReferenceMgd): only the members this project calls; the math is ProjNET's.
using ProjNet.CoordinateSystems.Transformations;

namespace Autodesk.Infrastructure.SpatialReferenceMgd
{
    public enum Status { DatumShiftWarningNoGridCoverage, OutOfRange }

    public class RuntimeException : Exception
    {
        internal RuntimeException(Status status, string message) : base(message) { ExceptionStatus = status; }
        public Status ExceptionStatus { get; }
    }

    // Lat/long systems take x = longitude, y = latitude, in degrees.
    public class CoordinateReferenceSystemTransformation
    {
        private readonly CoordinateReferenceSystemDefinition source, target;
        private readonly MathTransform transform;

        private CoordinateReferenceSystemTransformation(CoordinateReferenceSystemDefinition source, CoordinateReferenceSystemDefinition target)
        {
            (this.source, this.target) = (source, target);
            transform = new CoordinateTransformationFactory().CreateFromCoordinateSystems(source.CoordinateSystem, target.CoordinateSystem).MathTransform;
        }

        public static CoordinateReferenceSystemTransformation Load(string sourceCode, string targetCode) =>
            new(CoordinateReferenceSystemDefinition.Load(sourceCode), CoordinateReferenceSystemDefinition.Load(targetCode));

        public CoordinateReferenceSystemDefinition GetSource() => source;
        public CoordinateReferenceSystemDefinition GetTarget() => target;

        public void Transform(ref double x, ref double y)
        {
            double z = 0;
            Transform(ref x, ref y, ref z);
        }

        public void Transform(ref double x, ref double y, ref double z)
        {
            double tx = x, ty = y, tz = z;
            transform.Transform(ref tx, ref ty, ref tz);
            if (!double.IsFinite(tx) || !double.IsFinite(ty))
                throw new RuntimeException(Status.OutOfRange, $"({x}, {y}) is outside the range of {source.Id} to {target.Id}.");
            (x, y, z) = (tx, ty, tz);
        }
    }
}
