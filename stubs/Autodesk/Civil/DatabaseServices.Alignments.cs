// Stand-in for the Autodesk host API (Autodesk.Civil.DatabaseServices): only the members this project calls.
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
    // The geometry is the polyline through the entities' pass-through points, in order; stations run along it.
    public class Alignment : Entity
    {
        public string Description { get; set; } = "";
        public double StartingStation { get; set; }
        public double EndingStation => StartingStation + Length;
        /// <summary>
        /// Arcs count as chords between their pass-through points, and spirals and combined
        /// entities add no points. Lengths and stations here therefore differ from Civil 3D's,
        /// which follow the true curves.
        /// </summary>
        public double Length => Segments().Sum(s => s.Length);
        public bool IsConnectedAlignment { get; set; }
        public bool IsOffsetAlignment { get; set; }
        public List<AlignmentEntity> Entities { get; } = [];
        public List<DesignSpeed> DesignSpeeds { get; } = [];
        public List<StationEquation> StationEquations { get; } = [];

        private List<Point2d> Vertices()
        {
            var points = new List<Point2d>();
            foreach (var p in Entities.SelectMany(e => e.Points))
                if (points.Count == 0 || Math.Abs(points[^1].X - p.X) + Math.Abs(points[^1].Y - p.Y) > 1e-9) points.Add(p);
            return points;
        }

        // Each segment: start point, unit direction, length, station at its start.
        private List<(Point2d P, double Dx, double Dy, double Length, double Station)> Segments()
        {
            var v = Vertices();
            var segments = new List<(Point2d, double, double, double, double)>();
            double station = StartingStation;
            for (int i = 1; i < v.Count; i++)
            {
                double dx = v[i].X - v[i - 1].X, dy = v[i].Y - v[i - 1].Y, length = Math.Sqrt(dx * dx + dy * dy);
                segments.Add((v[i - 1], dx / length, dy / length, length, station));
                station += length;
            }
            return segments;
        }

        // Offsets are positive to the right of the direction of travel.
        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            var segments = Segments();
            // A station outside the alignment is extrapolated along the first or last segment
            // here, and an empty alignment gives (0, 0). Civil 3D throws for an out-of-range
            // station.
            var s = segments.LastOrDefault(s => s.Station <= station, segments.FirstOrDefault());
            double along = station - s.Station;
            easting = s.P.X + along * s.Dx + offset * s.Dy;
            northing = s.P.Y + along * s.Dy - offset * s.Dx;
        }

        public void StationOffsetAcceptOutOfRange(double easting, double northing, ref double station, ref double offset, ref bool onAlignment)
        {
            double best = double.MaxValue;
            station = StartingStation;
            offset = 0;
            onAlignment = false;
            foreach (var s in Segments())
            {
                double ex = easting - s.P.X, ny = northing - s.P.Y;
                double along = ex * s.Dx + ny * s.Dy, clamped = Math.Clamp(along, 0, s.Length);
                double cx = ex - clamped * s.Dx, cy = ny - clamped * s.Dy, distance = Math.Sqrt(cx * cx + cy * cy);
                if (distance >= best) continue;
                best = distance;
                station = s.Station + along;
                offset = ex * s.Dy - ny * s.Dx;
                onAlignment = along == clamped;
            }
        }

        // One geometry point at each polyline vertex.
        public Station[] GetStationSet(StationTypes types)
        {
            // types is ignored here, and every vertex is reported as a point of tangency. Civil 3D
            // returns only the requested station types, each with its real geometry point type.
            var points = Segments().Select(s => (s.P, s.Station)).ToList();
            if (points.Count > 0) points.Add((Vertices()[^1], EndingStation));
            return points.Select(p => new Station
            {
                GeometryStationType = AlignmentGeometryPointStationType.PointOfTangency,
                Location = new Point3d(p.P.X, p.P.Y, 0),
                RawStation = p.Station
            }).ToArray();
        }

        /// <summary>
        /// Station equations and the drawing's station style are ignored, so 150 gives "150.00"
        /// rather than a string in the styled station format.
        /// </summary>
        public string GetStationStringWithEquations(double rawStation) => rawStation.ToString("0.00", CultureInfo.InvariantCulture);

        public ObjectIdCollection GetProfileIds() => CivilDocument.Ids(Database, o => o is Profile p && p.AlignmentId == ObjectId);
        public ObjectIdCollection GetProfileViewIds() => CivilDocument.Ids(Database, o => o is ProfileView p && p.AlignmentId == ObjectId);
        public ObjectIdCollection GetSampleLineGroupIds() => CivilDocument.Ids(Database, o => o is SampleLineGroup g && g.AlignmentId == ObjectId);
        public ObjectIdCollection GetAlignmentLabelGroupIds() => CivilDocument.Ids(Database, o => o is AlignmentLabelGroup g && g.AlignmentId == ObjectId);

        /// <summary>
        /// Does nothing here, unlike Civil 3D, which puts the alignment into the given site.
        /// </summary>
        public void CopyToSite(ObjectId siteId) { }

        internal override IEnumerable<Point3d> Points => Vertices().Select(p => new Point3d(p.X, p.Y, 0)).ToList();

        public override void TransformBy(Matrix3d m)
        {
            foreach (var e in Entities) Move(e, m);
        }

        // Moves every Point2d property of an alignment entity and of its sub-entities.
        private static void Move(object o, Matrix3d m)
        {
            foreach (var p in o.GetType().GetProperties())
            {
                var value = p.GetValue(o);
                if (value is AlignmentSubEntity sub) Move(sub, m);
                if (value is not Point2d pt || !p.CanWrite) continue;
                var moved = new Point3d(pt.X, pt.Y, 0).TransformBy(m);
                p.SetValue(o, new Point2d(moved.X, moved.Y));
            }
        }
    }

    public class AlignmentEntity
    {
        public AlignmentEntityType EntityType { get; set; }
        public AlignmentEntityConstraintType Constraint1 { get; set; }
        internal virtual IEnumerable<Point2d> Points => [];
    }

    public class AlignmentCurve : AlignmentEntity
    {
        public double StartStation { get; set; }
        public double EndStation { get; set; }
    }

    public class AlignmentLine : AlignmentCurve
    {
        public AlignmentLine() { EntityType = AlignmentEntityType.Line; }
        public Point2d PassThroughPoint1 { get; set; }
        public Point2d PassThroughPoint2 { get; set; }
        internal override IEnumerable<Point2d> Points => [PassThroughPoint1, PassThroughPoint2];
    }

    public class AlignmentArc : AlignmentCurve
    {
        public AlignmentArc() { EntityType = AlignmentEntityType.Arc; }
        public double Radius { get; set; }
        public AlignmentArcConstraintType Constraint2 { get; set; }
        public Point2d CenterPoint { get; set; }
        public Point2d PassThroughPoint1 { get; set; }
        public Point2d PassThroughPoint2 { get; set; }
        public Point2d PassThroughPoint3 { get; set; }
        internal override IEnumerable<Point2d> Points => [PassThroughPoint1, PassThroughPoint2, PassThroughPoint3];
    }

    public class AlignmentSpiral : AlignmentCurve
    {
        public AlignmentSpiral() { EntityType = AlignmentEntityType.Spiral; }
        public double Length { get; set; }
    }

    public class AlignmentSCS : AlignmentCurve
    {
        public AlignmentSCS() { EntityType = AlignmentEntityType.SpiralCurveSpiral; }
        public AlignmentSubEntitySpiral SpiralIn { get; set; } = new();
        public AlignmentSubEntityArc Arc { get; set; } = new();
        public AlignmentSubEntitySpiral SpiralOut { get; set; } = new();
        public AlignmentSCSConstraintType Constraint2 { get; set; }
    }

    public class AlignmentSTS : AlignmentCurve
    {
        public AlignmentSTS() { EntityType = AlignmentEntityType.SpiralLineSpiral; }
        public AlignmentSubEntitySpiral SpiralIn { get; set; } = new();
        public AlignmentSubEntityLine Tangent { get; set; } = new();
        public AlignmentSubEntitySpiral SpiralOut { get; set; } = new();
        public AlignmentSTSConstraintType Constraint2 { get; set; }
    }

    public class AlignmentSSCSS : AlignmentCurve
    {
        public AlignmentSSCSS() { EntityType = AlignmentEntityType.SpiralSpiralCurveSpiralSpiral; }
        public AlignmentSubEntitySpiral Spiral1 { get; set; } = new();
        public AlignmentSubEntitySpiral Spiral2 { get; set; } = new();
        public AlignmentSubEntityArc Arc { get; set; } = new();
        public AlignmentSubEntitySpiral Spiral3 { get; set; } = new();
        public AlignmentSubEntitySpiral Spiral4 { get; set; } = new();
        public AlignmentSSCSSConstraintType Constraint2 { get; set; }
    }

    public class AlignmentSCSCS : AlignmentCurve
    {
        public AlignmentSCSCS() { EntityType = AlignmentEntityType.SpiralCurveSpiralCurveSpiral; }
        public AlignmentSubEntitySpiral Spiral1 { get; set; } = new();
        public AlignmentSubEntityArc Arc1 { get; set; } = new();
        public AlignmentSubEntitySpiral Spiral2 { get; set; } = new();
        public AlignmentSubEntityArc Arc2 { get; set; } = new();
        public AlignmentSubEntitySpiral Spiral3 { get; set; } = new();
        public AlignmentSCSCSConstraintType Constraint2 { get; set; }
    }

    public class AlignmentSCSSCS : AlignmentCurve
    {
        public AlignmentSCSSCS() { EntityType = AlignmentEntityType.SpiralCurveSpiralSpiralCurveSpiral; }
        public AlignmentSubEntitySpiral Spiral1 { get; set; } = new();
        public AlignmentSubEntityArc Arc1 { get; set; } = new();
        public AlignmentSubEntitySpiral Spiral2 { get; set; } = new();
        public AlignmentSubEntitySpiral Spiral3 { get; set; } = new();
        public AlignmentSubEntityArc Arc2 { get; set; } = new();
        public AlignmentSubEntitySpiral Spiral4 { get; set; } = new();
    }

    public class AlignmentCTC : AlignmentCurve
    {
        public AlignmentCTC() { EntityType = AlignmentEntityType.CurveLineCurve; }
        public AlignmentSubEntityArc Arc1 { get; set; } = new();
        public AlignmentSubEntityArc Arc2 { get; set; } = new();
    }

    public class AlignmentCRC : AlignmentCurve
    {
        public AlignmentCRC() { EntityType = AlignmentEntityType.CurveReverseCurve; }
        public AlignmentSubEntityArc Arc1 { get; set; } = new();
        public AlignmentSubEntityArc Arc2 { get; set; } = new();
    }

    public class AlignmentCCRC : AlignmentCurve
    {
        public AlignmentCCRC() { EntityType = AlignmentEntityType.CurveCurveReverseCurve; }
        public AlignmentSubEntityArc Arc1 { get; set; } = new();
        public AlignmentSubEntityArc Arc2 { get; set; } = new();
        public AlignmentSubEntityArc Arc3 { get; set; } = new();
    }

    public class AlignmentSubEntity { }

    public class AlignmentSubEntitySpiral : AlignmentSubEntity { public double Length { get; set; } }

    public class AlignmentSubEntityArc : AlignmentSubEntity
    {
        public double Radius { get; set; }
        public Point2d PassThroughPoint1 { get; set; }
        public Point2d PassThroughPoint2 { get; set; }
        public Point2d PassThroughPoint3 { get; set; }
    }

    public class AlignmentSubEntityLine : AlignmentSubEntity
    {
        public Point2d PassThroughPoint1 { get; set; }
        public Point2d PassThroughPoint2 { get; set; }
    }

    public class Station
    {
        public AlignmentGeometryPointStationType GeometryStationType { get; set; }
        public Point3d Location { get; set; }
        public double RawStation { get; set; }
    }

    public class DesignSpeed { public double Station { get; set; } }

    public class StationEquation { public double RawStationBack { get; set; } }

    public class SampleLineGroup : Entity
    {
        public ObjectId AlignmentId { get; set; }
        public ObjectIdCollection GetSampleLineIds() => CivilDocument.Ids(Database, o => o is SampleLine s && s.GroupId == ObjectId);
    }

    public class SampleLine : Entity
    {
        public ObjectId GroupId { get; set; }
        public double Station { get; set; }
    }

    public class Profile : Entity
    {
        public string Description { get; set; } = "";
        public ProfileType ProfileType { get; set; }
        public ProfileUpdateType UpdateMode { get; set; }
        public ObjectId AlignmentId { get; set; }
        public double StartingStation => PVIs.Count == 0 ? 0 : PVIs.Min(p => p.RawStation);
        public List<ProfilePVI> PVIs { get; } = [];
        public List<ProfileEntity> Entities { get; } = [];
    }

    public class ProfilePVI
    {
        public double RawStation { get; set; }
        public double Elevation { get; set; }
    }

    public class ProfileEntity
    {
        public uint EntityId { get; set; }
        public ProfileEntityType EntityType { get; set; }
        public double StartStation { get; set; }
        public double EndStation { get; set; }
        public double StartElevation { get; set; }
        public double EndElevation { get; set; }
        public double Length => EndStation - StartStation;
        public ProfileEntityConstraintType Constraint1 { get; set; }
        public EntityVerticalConstraintType Constraint2 { get; set; }
    }

    public class ProfileCircular : ProfileEntity
    {
        public ProfileCircular() { EntityType = ProfileEntityType.Circular; }
        public double Radius { get; set; }
    }

    public class ProfileParabolaSymmetric : ProfileEntity
    {
        public ProfileParabolaSymmetric() { EntityType = ProfileEntityType.ParabolaSymmetric; }
        public double K { get; set; }
    }

    public class ProfileParabolaAsymmetric : ProfileEntity
    {
        public ProfileParabolaAsymmetric() { EntityType = ProfileEntityType.ParabolaAsymmetric; }
        public double K { get; set; }
    }

    public class ProfileView : Entity { public ObjectId AlignmentId { get; set; } }
    public class AlignmentLabelGroup : LabelBase { public ObjectId AlignmentId { get; set; } }
    public class ProfileLabelGroup : LabelBase { }
    public class ProfileProjection : Entity { }
    public class ProfileViewPart : Entity { }
    public class ProfileViewPressurePart : Entity { }
}
