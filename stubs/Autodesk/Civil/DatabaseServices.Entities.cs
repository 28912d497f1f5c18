// Stand-in for the Autodesk host API (Autodesk.Civil.DatabaseServices): only the members this project calls.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;

namespace Autodesk.Civil.DatabaseServices
{
    // Civil entities are AEC entities and so AutoCAD entities: AutoCAD's TransformBy moves their Point3d properties.
    public class Entity : Aec.DatabaseServices.Entity
    {
        public string Name { get; set; } = "";
        public bool IsReferenceObject { get; set; }
    }

    public class CogoPoint : Entity
    {
        public Point3d Location
        {
            get => new(Easting, Northing, Elevation);
            set { Easting = value.X; Northing = value.Y; Elevation = value.Z; }
        }
        public double Easting { get; set; }
        public double Northing { get; set; }
        public double Elevation { get; set; }
        public uint PointNumber { get; set; }
        public string PointName { get; set; } = "";
        public bool IsSurveyPoint { get; set; }
        public bool IsLocked { get; set; }
    }

    public class FeatureLine : Entity
    {
        public static ObjectId Create(string name, ObjectId curveId) =>
            CivilDocument.AppendToModelSpace(curveId.Database, new FeatureLine { Name = name, BaseCurve = (Curve)curveId.GetObject(OpenMode.ForRead) });
    }

    public class Site : Entity
    {
        public static ObjectId Create(CivilDocument document, string name) => document.Database.Add(new Site { Name = name });
    }

    public class Structure : Entity
    {
        public Point3d Location { get; set; }
        public double RimElevation { get; set; }
        public double SumpElevation { get; set; }
        public double Rotation { get; set; }
    }

    public class Pipe : Entity
    {
        public ObjectId StartStructureId { get; set; }
        public ObjectId EndStructureId { get; set; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
    }

    public class PressurePipe : Entity
    {
        public ObjectId NetworkId { get; set; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
    }

    public class PressurePipeNetwork : Entity
    {
        public ObjectIdCollection GetPipeIds() => CivilDocument.Ids(Database, o => o is PressurePipe p && p.NetworkId == ObjectId);
    }

    public class PressureAppurtenance : Entity { public Point3d Location { get; set; } }
    public class PressureFitting : Entity { public Point3d Location { get; set; } }
    public class Graph : Entity { public Point3d Location { get; set; } }
    public class SuperelevationView : Entity { public Point3d Location { get; set; } }
    public class Assembly : Entity { public Point3d Location { get; set; } }
    public class Subassembly : Entity { public ObjectId AssemblyId { get; set; } }

    public class LabelBase : Entity { }
    public class AutoFeatureLabelGroup : LabelBase { }
    public class SurfaceContourLabelGroup : LabelBase { public Point2dCollection LabelLinePoints { get; set; } = new(); }

    public class SurfaceElevationLabel : LabelBase
    {
        public Point3d LabelLocation { get; set; }
        public Point3d Location { get; set; }
    }

    public class SurfaceSlopeLabel : LabelBase
    {
        public Point3d LabelLocation { get; set; }
        public Point3d Location { get; set; }
        public Point3d Location2 { get; set; }
        public SurfaceSlopeLabelType SlopeLabelType { get; set; }
    }

    public class Table : Entity { }
    public class Sheet : Entity { }
    public class ViewFrame : Entity { }
    public class MatchLine : Entity { }
    public class Parcel : Entity { }
    public class ParcelSegment : Entity { }
    public class PointCloud : Entity { }
    public class Interference : Entity { }
    public class InterferenceCheck : Entity { }
    public class Catchment : Entity { }
    public class CatchmentGroup : Entity { }
    public class Corridor : Entity { }
    public class Network : Entity { }
    public class Section : Entity { }
    public class Grading : Entity { }
    public class MassHaulLine : Entity { }
    public class Intersection : Entity { }
}
