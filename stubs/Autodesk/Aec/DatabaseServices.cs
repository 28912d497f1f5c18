// Stand-in for the Autodesk host API (Autodesk.Aec.DatabaseServices, Autodesk.Aec.PropertyData.DatabaseServices): only the members this project calls.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Aec.DatabaseServices
{
    // An AEC entity moves with its base curve, unless that curve is a drawing object of its own (which moves by itself).
    public class Entity : AutoCAD.DatabaseServices.Entity
    {
        public Curve BaseCurve { get; set; }
        public ObjectId StyleId { get; set; }

        internal override IEnumerable<Point3d> Points => BaseCurve == null ? base.Points : base.Points.Concat(BaseCurve.Points).ToList();

        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            if (BaseCurve is { ObjectId.IsValid: false }) BaseCurve.TransformBy(m);
        }
    }

    public class LayoutTool : Entity { }
    public class BlockReference : Entity { }
    public class ClipVolumeResult : Entity { }
    public class DisplayTheme : Entity { }
    public class EditInPlaceProfile : Entity { }
    public class MassElement : Entity { }
    public class MassGroup : Entity { }
    public class Section2d : Entity { }
}

namespace Autodesk.Aec.PropertyData.DatabaseServices
{
    public class PropertySet : DBObject { }
}
