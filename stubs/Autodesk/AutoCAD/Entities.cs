// Stand-in for the Autodesk host API (Autodesk.AutoCAD.DatabaseServices): only the members this project calls.
using System.Collections;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    // Entities whose points are public Point3d properties (or none): Entity's TransformBy/GeometricExtents cover them.
    public class Curve : Entity { }
    /// <summary>
    /// Arc, Ellipse, Spline and Polyline have no point properties, so TransformBy leaves them as
    /// they are and GeometricExtents throws eInvalidExtents. In AutoCAD they have real geometry and
    /// extents.
    /// </summary>
    public class Arc : Curve { }
    public class Ellipse : Curve { }
    public class Spline : Curve { }
    public class Polyline : Curve { }
    public class BlockReference : Entity
    {
        public ObjectId BlockTableRecord { get; set; }
        public Point3d Position { get; set; }

        // Copies the block's entities, moved to the reference's position, into model space.
        public void ExplodeToOwnerSpace()
        {
            // Only the displacement to Position is applied, and copies go to the current space.
            // AutoCAD applies the whole block transform and appends to the space that owns the
            // reference.
            var modelSpace = (DatabaseServices.BlockTableRecord)Database.Get(Database.CurrentSpaceId);
            foreach (var id in (DatabaseServices.BlockTableRecord)Database.Get(BlockTableRecord))
            {
                var copy = (Entity)Database.Get(id).Clone();
                copy.TransformBy(Matrix3d.Displacement(Point3d.Origin.GetVectorTo(Position)));
                modelSpace.AppendEntity(copy);
            }
        }
    }
    public class ProxyEntity : Entity { }
    public class PointCloud : Entity { }
    public class PointCloudEx : Entity { }
    public class Body : Entity { }
    public class Face : Entity { }
    public class Surface : Entity { }
    public class PolyFaceMesh : Entity { }
    public class PolygonMesh : Entity { }
    public class SubDMesh : Entity { }
    public class Trace : Entity { }
    public class Hatch : Entity { }
    public class Section : Entity { }
    public class Solid3d : Entity { }
    public class Dimension : Entity { }
    public class FeatureControlFrame : Entity { }
    public class Region : Entity { }
    public class DBText : Entity { }
    public class MText : Entity { }
    public class UnderlayReference : Entity { }
    public class Image : Entity { }
    public class Shape : Entity { }
    public class DetailSymbol : Entity { }
    public class SectionSymbol : Entity { }
    public class Ole2Frame : Entity { }

    public class DBPoint : Entity
    {
        public Point3d Position { get; set; }
    }

    public class Light : Entity
    {
        public Point3d Position { get; private set; }
    }

    public class Circle : Curve
    {
        /// <summary>
        /// Center is the only point, so a scaling TransformBy moves the circle but leaves its size,
        /// unlike AutoCAD, which also scales the radius.
        /// </summary>
        public Point3d Center { get; set; }
    }

    public class Line : Curve
    {
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
    }

    public class Leader : Curve
    {
        public Point3d StartPoint { get; private set; }
    }

    public class Ray : Curve
    {
        private Vector3d unitDir;
        public Point3d BasePoint { get; set; }
        public Point3d SecondPoint => BasePoint + unitDir;
        public Vector3d UnitDir { set => unitDir = value.Unit(); }

        public override void TransformBy(Matrix3d m)
        {
            var second = SecondPoint.TransformBy(m);
            BasePoint = BasePoint.TransformBy(m);
            UnitDir = BasePoint.GetVectorTo(second);
        }
    }

    // The same members as Ray; the project's Ray and Xline handlers do the same.
    public class Xline : Ray { }

    public class MLeader : Entity
    {
        private readonly List<Point3d> firstVertices = [];
        public Point3d TextLocation { get; private set; }
        public int LeaderLineCount => firstVertices.Count;
        public Point3d GetFirstVertex(int index) => firstVertices[index];
        public void SetFirstVertex(int index, Point3d point) => firstVertices[index] = point;

        internal override IEnumerable<Point3d> Points => base.Points.Concat(firstVertices);

        public override void TransformBy(Matrix3d m)
        {
            base.TransformBy(m);
            for (int i = 0; i < firstVertices.Count; i++) firstVertices[i] = firstVertices[i].TransformBy(m);
        }
    }

    public class Solid : Entity
    {
        private readonly Point3d[] points = new Point3d[4];
        public Point3d GetPointAt(short index) => points[index];
        public void SetPointAt(short index, Point3d point) => points[index] = point;

        internal override IEnumerable<Point3d> Points => points;

        public override void TransformBy(Matrix3d m)
        {
            for (int i = 0; i < points.Length; i++) points[i] = points[i].TransformBy(m);
        }
    }

    public class Mline : Entity
    {
        private readonly List<Point3d> vertices = [];
        public int NumberOfVertices => vertices.Count;
        public Point3d VertexAt(int index) => vertices[index];
        public void MoveVertexAt(int index, Point3d point) => vertices[index] = point;

        internal override IEnumerable<Point3d> Points => vertices;

        public override void TransformBy(Matrix3d m)
        {
            for (int i = 0; i < vertices.Count; i++) vertices[i] = vertices[i].TransformBy(m);
        }
    }

    public class Vertex2d : DBObject
    {
        public Point3d Position { get; set; }
    }

    public class PolylineVertex3d : DBObject
    {
        public Point3d Position { get; set; }
    }

    // The vertices are separate database objects; the polyline enumerates their ids.
    public class Polyline2d : Curve, IEnumerable<ObjectId>
    {
        private readonly List<Vertex2d> vertices = [];

        internal override IEnumerable<DBObject> SubObjects => vertices;
        internal override IEnumerable<Point3d> Points => vertices.Select(v => v.Position).ToList();

        public override void TransformBy(Matrix3d m)
        {
            foreach (var v in vertices) v.Position = v.Position.TransformBy(m);
        }

        public IEnumerator<ObjectId> GetEnumerator() => vertices.Select(v => v.ObjectId).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Polyline3d : Curve, IEnumerable<ObjectId>
    {
        private readonly List<PolylineVertex3d> vertices = [];

        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            // type and closed are ignored, so the polyline is always open here, unlike AutoCAD,
            // which honours closed.
            foreach (var p in vertices) this.vertices.Add(new PolylineVertex3d { Position = p });
        }

        internal override IEnumerable<DBObject> SubObjects => vertices;
        internal override IEnumerable<Point3d> Points => vertices.Select(v => v.Position).ToList();

        public override void TransformBy(Matrix3d m)
        {
            foreach (var v in vertices) v.Position = v.Position.TransformBy(m);
        }

        public IEnumerator<ObjectId> GetEnumerator() => vertices.Select(v => v.ObjectId).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BulgeVertex
    {
        public BulgeVertex(Point2d vertex, double bulge) { Vertex = vertex; Bulge = bulge; }
        public Point2d Vertex { get; }
        public double Bulge { get; }
    }

    public class MPolygonLoop
    {
        internal List<BulgeVertex> Vertices { get; } = [];
        public int Count => Vertices.Count;
        public BulgeVertex this[int index] => Vertices[index];
        public void Add(BulgeVertex vertex) => Vertices.Add(vertex);
    }

    public class MPolygon : Entity
    {
        private readonly List<MPolygonLoop> loops = [];
        public int NumMPolygonLoops => loops.Count;
        public MPolygonLoop GetMPolygonLoopAt(int index) => loops[index];
        public void RemoveMPolygonLoopAt(int index) => loops.RemoveAt(index);
        public void InsertMPolygonLoopAt(int index, MPolygonLoop loop, bool excludeCrossing, double tolerance) => loops.Insert(index, loop);

        internal override IEnumerable<Point3d> Points =>
            loops.SelectMany(l => l.Vertices).Select(v => new Point3d(v.Vertex.X, v.Vertex.Y, 0)).ToList();

        public override void TransformBy(Matrix3d m)
        {
            foreach (var vertices in loops.Select(l => l.Vertices))
            {
                for (int i = 0; i < vertices.Count; i++)
                {
                    var p = new Point3d(vertices[i].Vertex.X, vertices[i].Vertex.Y, 0).TransformBy(m);
                    vertices[i] = new BulgeVertex(new Point2d(p.X, p.Y), vertices[i].Bulge);
                }
            }
        }
    }
}
