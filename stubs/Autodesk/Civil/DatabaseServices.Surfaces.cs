// Stand-in for the Autodesk host API (Autodesk.Civil.DatabaseServices): only the members this project calls.
using System.Collections;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public class Surface : Entity { }
    public class GridSurface : Surface { }
    public class TinVolumeSurface : Surface { }
    public class GridVolumeSurface : Surface { }

    // The surface's points are the points of its add-vertices operations; its triangles fan out from the first point.
    public class TinSurface : Surface
    {
        public List<SurfaceOperation> Operations { get; } = [];
        public SurfaceDefinitionBreaklines BreaklinesDefinition => new(Operations);
        public SurfaceDefinitionBoundaries BoundariesDefinition => new(Operations);
        public bool HasSnapshot { get; set; }
        public bool AutoRebuild { get; set; }

        public void RemoveSnapshot() => HasSnapshot = false;
        /// <summary>
        /// Does nothing in this stub, so the triangles and the area stay exactly as the recorded
        /// operations give them. In Civil 3D, Rebuild recomputes the surface from its definition.
        /// </summary>
        public void Rebuild() { }

        public void AddVertices(Point3dCollection points)
        {
            var operation = new SurfaceOperationAddTinMultipleVertices();
            foreach (var p in points) operation.Add(p);
            Operations.Add(operation);
        }

        public List<TinSurfaceVertex> Vertices =>
            Operations.OfType<SurfaceOperationAddTinMultipleVertices>().SelectMany(o => o).Select(p => new TinSurfaceVertex { Location = p }).ToList();

        public TinSurfaceTriangleCollection Triangles
        {
            get
            {
                var v = Vertices;
                var triangles = new TinSurfaceTriangleCollection();
                var edges = new Dictionary<(int, int), TinSurfaceEdge>();
                TinSurfaceEdge Edge(int a, int b, TinSurfaceTriangle t)
                {
                    if (edges.TryGetValue((Math.Min(a, b), Math.Max(a, b)), out var e)) e.Triangle2 = t;
                    else edges[(Math.Min(a, b), Math.Max(a, b))] = e = new TinSurfaceEdge { Vertex1 = v[a], Vertex2 = v[b], Triangle1 = t };
                    return e;
                }
                // Only added vertices feed this fan. Breakline and boundary operations are stored
                // but never change the triangles, whereas in Civil 3D they shape the
                // triangulation. Fewer than three points give an empty collection.
                for (int i = 1; i + 1 < v.Count; i++)
                {
                    var t = new TinSurfaceTriangle();
                    (t.Edge1, t.Edge2, t.Edge3) = (Edge(0, i, t), Edge(i, i + 1, t), Edge(i + 1, 0, t));
                    triangles.Add(t);
                }
                return triangles;
            }
        }

        /// <summary>
        /// Only the 3D area is computed here: each fan triangle adds half the length of the cross
        /// product of two of its sides.
        /// </summary>
        public TerrainSurfaceProperties GetTerrainProperties() => new()
        {
            SurfaceArea3D = Triangles.Sum(t =>
            {
                Point3d a = t.Edge1.Vertex1.Location, b = t.Edge1.Vertex2.Location, c = t.Edge2.Vertex2.Location;
                return a.GetVectorTo(b).Cross(a.GetVectorTo(c)).Length / 2;
            })
        };

        public TinSurfaceEdge FindEdgeAtXY(double x, double y) => Triangles.SelectMany(t => new[] { t.Edge1, t.Edge2, t.Edge3 })
            .MinBy(e => Math.Pow((e.Vertex1.Location.X + e.Vertex2.Location.X) / 2 - x, 2) + Math.Pow((e.Vertex1.Location.Y + e.Vertex2.Location.Y) / 2 - y, 2));

        /// <summary>
        /// Records a swap operation but leaves the edge and the triangles unchanged, unlike Civil
        /// 3D, which swaps the edge shared by two triangles.
        /// </summary>
        public void SwapEdge(TinSurfaceEdge edge) => Operations.Add(new SurfaceOperationSwapEdge());

        internal override IEnumerable<Point3d> Points => Vertices.Select(v => v.Location).ToList();
    }

    public class TerrainSurfaceProperties { public double SurfaceArea3D { get; internal set; } }

    public class TinSurfaceTriangleCollection : List<TinSurfaceTriangle> { }

    public class TinSurfaceTriangle
    {
        public TinSurfaceEdge Edge1 { get; internal set; }
        public TinSurfaceEdge Edge2 { get; internal set; }
        public TinSurfaceEdge Edge3 { get; internal set; }
    }

    public class TinSurfaceEdge
    {
        public TinSurfaceTriangle Triangle1 { get; internal set; }
        public TinSurfaceTriangle Triangle2 { get; internal set; }
        public TinSurfaceVertex Vertex1 { get; internal set; }
        public TinSurfaceVertex Vertex2 { get; internal set; }
    }

    public class TinSurfaceVertex { public Point3d Location { get; internal set; } }

    public class SurfaceDefinitionBreaklines
    {
        private readonly List<SurfaceOperation> operations;
        internal SurfaceDefinitionBreaklines(List<SurfaceOperation> operations) { this.operations = operations; }

        public void AddStandardBreaklines(Point3dCollection points, double midOrdinateDistance, double maximumDistance, double weedingDistance, double weedingAngle) =>
            operations.Add(new SurfaceOperationAddBreakline { MidOrdinateDistance = midOrdinateDistance, MaximumDistance = maximumDistance, WeedingDistance = weedingDistance, WeedingAngle = weedingAngle }
                .With(new SurfaceBreakline { Vertices = points, BreaklineType = SurfaceBreaklineType.Standard }));

        public void AddNonDestructiveBreaklines(Point3dCollection points, double midOrdinateDistance) =>
            operations.Add(new SurfaceOperationAddBreakline { MidOrdinateDistance = midOrdinateDistance }
                .With(new SurfaceBreakline { Vertices = points, BreaklineType = SurfaceBreaklineType.NonDestructive }));
    }

    public class SurfaceDefinitionBoundaries
    {
        private readonly List<SurfaceOperation> operations;
        internal SurfaceDefinitionBoundaries(List<SurfaceOperation> operations) { this.operations = operations; }

        /// <summary>
        /// The useNonDestructiveBreakline argument is ignored in this stub, whereas Civil 3D uses
        /// it to decide how the boundary cuts the triangles.
        /// </summary>
        public void AddBoundaries(Point3dCollection points, double midOrdinateDistance, SurfaceBoundaryType type, bool useNonDestructiveBreakline) =>
            operations.Add(new SurfaceOperationAddBoundary { MidOrdinateDistance = midOrdinateDistance }.With(new SurfaceBoundary { Vertices = points, BoundaryType = type }));
    }

    public class SurfaceBoundary
    {
        public Point3dCollection Vertices { get; set; } = new();
        public SurfaceBoundaryType BoundaryType { get; set; }
    }

    public class SurfaceBreakline
    {
        public Point3dCollection Vertices { get; set; } = new();
        public SurfaceBreaklineType BreaklineType { get; set; }
    }

    public abstract class SurfaceOperation { }

    // An operation that holds items (boundaries, breaklines, points): filled with Add or a collection initializer.
    public abstract class SurfaceOperationItems<T> : SurfaceOperation, IEnumerable<T>
    {
        private readonly List<T> items = [];
        public void Add(T item) => items.Add(item);
        internal SurfaceOperationItems<T> With(T item) { Add(item); return this; }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SurfaceOperationAddBoundary : SurfaceOperationItems<SurfaceBoundary>
    {
        public string Name { get; set; } = "";
        public double MidOrdinateDistance { get; set; }
    }

    public class SurfaceOperationAddBreakline : SurfaceOperationItems<SurfaceBreakline>
    {
        public double MidOrdinateDistance { get; set; }
        public double MaximumDistance { get; set; }
        public double WeedingDistance { get; set; }
        public double WeedingAngle { get; set; }
    }

    public class SurfaceOperationAddTinMultipleVertices : SurfaceOperationItems<Point3d> { }

    public class SurfaceOperationAdd3DFaces : SurfaceOperation { }
    public class SurfaceOperationAddBreaklineFromFile : SurfaceOperation { }
    public class SurfaceOperationAddContour : SurfaceOperation { }
    public class SurfaceOperationAddDEMFile : SurfaceOperation { }
    public class SurfaceOperationAddDrawingObject : SurfaceOperation { }
    public class SurfaceOperationAddFigureSurveyQuery : SurfaceOperation { }
    public class SurfaceOperationAddGridPoint : SurfaceOperation { }
    public class SurfaceOperationAddImxFile : SurfaceOperation { }
    public class SurfaceOperationAddLine : SurfaceOperation { }
    public class SurfaceOperationAddPointFile : SurfaceOperation { }
    public class SurfaceOperationAddPointGroup : SurfaceOperation { }
    public class SurfaceOperationAddPointSurveyQuery : SurfaceOperation { }
    public class SurfaceOperationAddSurveyQuery : SurfaceOperation { }
    public class SurfaceOperationAddTinFile : SurfaceOperation { }
    public class SurfaceOperationAddTinVertex : SurfaceOperation { }
    public class SurfaceOperationAddXmlFile : SurfaceOperation { }
    public class SurfaceOperationCreateByCropping : SurfaceOperation { }
    public class SurfaceOperationCreatedFromCorridor : SurfaceOperation { }
    public class SurfaceOperationDeleteGridPoint : SurfaceOperation { }
    public class SurfaceOperationDeleteLine : SurfaceOperation { }
    public class SurfaceOperationDeleteMultipleGridPoints : SurfaceOperation { }
    public class SurfaceOperationDeleteMultipleLines : SurfaceOperation { }
    public class SurfaceOperationDeleteMultipleTinVertices : SurfaceOperation { }
    public class SurfaceOperationDeleteTinVertex : SurfaceOperation { }
    public class SurfaceOperationMinimizeFlatAreas : SurfaceOperation { }
    public class SurfaceOperationModifyGridPointElevation : SurfaceOperation { }
    public class SurfaceOperationModifyMultipleGridPointsElevation : SurfaceOperation { }
    public class SurfaceOperationModifyMultipleTinVerticesElevation : SurfaceOperation { }
    public class SurfaceOperationModifyTinVertexElevation : SurfaceOperation { }
    public class SurfaceOperationMoveTinVertex : SurfaceOperation { }
    public class SurfaceOperationPasteSurface : SurfaceOperation { }
    public class SurfaceOperationRaise : SurfaceOperation { }
    public class SurfaceOperationSimplify : SurfaceOperation { }
    public class SurfaceOperationSmooth : SurfaceOperation { }
    public class SurfaceOperationSwapEdge : SurfaceOperation { }
    public class SurfaceOperationTransformBy : SurfaceOperation { }
}
