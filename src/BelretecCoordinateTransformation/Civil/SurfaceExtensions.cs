/*
 * Re-creates Civil TIN surfaces in transformed coordinates and captures the definition data this
 * needs. ReadTinSurface walks a surface's operations and copies its boundaries and breaklines into
 * a TinSurfaceInfo. TransformationImp classifies the surface with CheckSurface, then either
 * returns early or removes every operation, optionally re-adds transformed vertices, rebuilds, and
 * replays the stored breaklines, boundaries and edge swaps through the transform. Data is looked
 * up in the CoordinateTransformation dictionaries by surface name. Grid surfaces are transformed
 * whole, and FindBoundaries traces a TIN's border into a new 3D polyline.
 */
using IxteNor;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

#nullable enable

namespace BelretecCoordinateTransformation.Civil
{
    public static class SurfaceExtensions
    {
        /// <summary>
        /// Blocks on the async version without waiting, because TransformVertices hands back an
        /// already-completed task, so the only await in TransformationImp never yields.
        /// </summary>
        public static TransformType Transformation(this TinSurface tin)
        {
            return TransformationImp(tin).Result;
        }

        /// <summary>
        /// Returns Skipped for empty or unreadable surfaces and Automatic when CheckSurface's
        /// result carries the Automatic or Transform flag; otherwise it rebuilds the surface from
        /// transformed data. The order matters: vertices are read before operations are removed,
        /// the snapshot is dropped before Rebuild, and breaklines, boundaries and edge swaps are
        /// added only after the rebuild.
        /// </summary>
        public static async Task<TransformType> TransformationImp(this TinSurface tin)
        {
            // If reading Triangles throws, the surface is skipped instead of the error
            // propagating.
            try
            {
                if (tin.Triangles.Count == 0)
                    return TransformType.Skipped;
            }
            catch
            {
                return TransformType.Skipped;
            }

            if (tin.Triangles.Count == 0)
                return TransformType.Skipped;

            // Example: AddBoundary followed by TransformBy gives Transform | StaticCopy, so the
            // Transform test below returns Automatic; TransformBy alone gives StaticCopy and falls
            // through to the rebuild.
            SurfaceResult tinResult = CheckSurface(tin);
            // Automatic is tested first, so a result holding both Automatic and StaticCopy returns
            // Automatic and the surface is not rebuilt.
            if ((tinResult & SurfaceResult.Automatic) == SurfaceResult.Automatic)
                return TransformType.Automatic;

            if ((tinResult & SurfaceResult.Skip) == SurfaceResult.Skip)
                return TransformType.Skipped;

            if ((tinResult & SurfaceResult.Transform) == SurfaceResult.Transform)
                return TransformType.Automatic;

            // Reference objects are skipped, but this test only runs when the CheckSurface flags
            // did not already decide the result.
            if (tin.IsReferenceObject)
            {
                return TransformType.Skipped;
            }

            // SurfaceLocations is only tested for the name here; a missing entry is logged and the
            // surface is left unchanged.
            if (CoordinateTransformation.SurfaceLocations.ContainsKey(tin.Name) == false)
            {
                Utils.WriteErrorLine($"TinSurface TransformationImp cannot find the surface name={tin.Name} from SurfaceLocations");
                return TransformType.Skipped;
            }

            // Stays empty unless StaticCopy is set. Then it holds every current vertex mapped
            // through the transform, read before RemoveOperations and Rebuild change the surface.
            Point3dCollection vertexCollection = [];
            if ((tinResult & SurfaceResult.StaticCopy) == SurfaceResult.StaticCopy)
            {
                vertexCollection = await TransformVertices(tin);
            }

            if (CoordinateTransformation.TinSurfaceInfos.ContainsKey(tin.Name) == false)
            {
                Utils.WriteErrorLine($"TinSurface TransformationImp cannot find the surface name={tin.Name} from TinSurfaceInfos");
                return TransformType.Skipped;
            }

            TinSurfaceInfo tinSurfaceInfo = CoordinateTransformation.TinSurfaceInfos[tin.Name];

            // Every existing operation is removed so that Rebuild does not replay the old,
            // untransformed definition.
            RemoveOperations(tin);

            List<TempEdge> edgeSwapList = tinSurfaceInfo.edgeSwapList;
            List<BreaklineHolder> breaklineList = tinSurfaceInfo.breaklineList;
            List<BoundaryHolder> boundaryList = tinSurfaceInfo.boundaryList;

            // A snapshot also makes CheckSurface report StaticCopy. It is removed before the
            // transformed vertices are added and the surface is rebuilt.
            if (tin.HasSnapshot)
            {
                tin.RemoveSnapshot();
            }

            if (vertexCollection.Count > 0)
            {
                tin.AddVertices(vertexCollection);
            }
            tin.Rebuild();

            // Entries with no vertices are skipped. Each remaining breakline is re-added with its
            // captured settings after its vertices are transformed: standard breaklines keep all
            // weeding settings, non-destructive ones keep only the mid-ordinate distance, and
            // proximity or any other type is not re-added.
            foreach (BreaklineHolder breaklineHolder in breaklineList)
            {
                if (breaklineHolder.VertexCollection.Count == 0)
                {
                    continue;
                }

                switch (breaklineHolder.Type)
                {
                    case SurfaceBreaklineType.Standard:
                        tin.BreaklinesDefinition.AddStandardBreaklines(
                            breaklineHolder.VertexCollection.Transform(),
                            breaklineHolder.MidOrdinateDistance,
                            breaklineHolder.MaximumDistance,
                            breaklineHolder.WeedingDistance,
                            breaklineHolder.WeedingAngle);
                        break;
                    case SurfaceBreaklineType.NonDestructive:
                        tin.BreaklinesDefinition.AddNonDestructiveBreaklines(
                            breaklineHolder.VertexCollection.Transform(),
                            breaklineHolder.MidOrdinateDistance);
                        break;
                    case SurfaceBreaklineType.Proximity:
                        break;
                    default:
                        break;
                }
            }

            // ReadTinSurface filled this list from the last operation to the first, so reversing
            // restores the original order before the boundaries are re-added. Reverse works in
            // place, so the list held in TinSurfaceInfos stays reversed afterwards.
            boundaryList.Reverse();
            foreach (BoundaryHolder boundaryHolder in boundaryList)
            {
                // Each boundary keeps its captured type, mid-ordinate distance and trim flag; only
                // its vertices go through the transform.
                tin.BoundariesDefinition.AddBoundaries(
                    boundaryHolder.VertexCollection.Transform(),
                    boundaryHolder.MidOrdinateDistance,
                    boundaryHolder.Type,
                    boundaryHolder.IsTrimmed);
            }

            // Each swap is replayed by locating the edge under the midpoint of its transformed end
            // points. For example, ends (0,0) and (10,4) give a midpoint of (5,2). If no edge is
            // found or the swap fails, the message is written and the loop moves on.
            foreach (TempEdge tempEdge in edgeSwapList)
            {
                Point3d startPoint = tempEdge.StartPoint.Transform();
                Point3d endPoint = tempEdge.EndPoint.Transform();
                Point3d midPoint = startPoint + startPoint.GetVectorTo(endPoint) * 0.5;
                try
                {
                    tin.SwapEdge(tin.FindEdgeAtXY(midPoint.X, midPoint.Y));
                }
                catch (Exception ex)
                {
                    Utils.WriteLine(ex.Message);
                }
            }

            return TransformType.Move | TransformType.Rotate | TransformType.Scale;
        }

        /// <summary>
        /// Captures a TIN's boundaries and breaklines into tinSurfaceInfo, the same record type
        /// that TransformationImp reads back. The three lists are replaced with new empty ones
        /// first, so any earlier contents are discarded.
        /// </summary>
        public static void ReadTinSurface(this TinSurface tin, TinSurfaceInfo tinSurfaceInfo)
        {
            tinSurfaceInfo.name = tin.Name;
            tinSurfaceInfo.edgeSwapList = [];
            tinSurfaceInfo.breaklineList = [];
            tinSurfaceInfo.boundaryList = [];

            List<SurfaceOperation> operationList = [];
            // Operations are walked from newest to oldest, which is why TransformationImp reverses
            // the boundary list before re-adding it.
            for (int i = CivilUtils.OperationsCount(tin) - 1; i >= 0; i--)
            {
                SurfaceOperation operation = tin.Operations[i];
                if (operation is SurfaceOperationAddBoundary addBoundary)
                {
                    foreach (SurfaceBoundary boundary in addBoundary)
                    {
                        // Boundaries with fewer than two vertices are logged and left out; the
                        // same rule applies to breaklines below.
                        if (boundary.Vertices.Count >= 2)
                        {
                            BoundaryHolder bh = new()
                            {
                                Name = addBoundary.Name,
                                Type = boundary.BoundaryType,
                                VertexCollection = boundary.Vertices,
                                MidOrdinateDistance = addBoundary.MidOrdinateDistance,
                            };
                            tinSurfaceInfo.boundaryList.Add(bh);
                        }
                        else
                        {
                            Utils.WriteLine($"Warning: surface operation add boundary vertices count is {boundary.Vertices.Count}. But the number of the points should greater than or equal to two.");
                        }
                    }
                }
                else if (operation is SurfaceOperationAdd3DFaces add3dfaces)
                {
                    continue;
                }
                else if (operation is SurfaceOperationAddBreakline addBreakline)
                {
                    foreach (SurfaceBreakline breakline in addBreakline)
                    {
                        if (breakline.Vertices.Count >= 2)
                        {
                            // A zero weeding distance becomes 4 and a zero weeding angle becomes
                            // 15.0.ToRadian(), so replayed standard breaklines always get non-zero
                            // weeding values.
                            BreaklineHolder bfh = new()
                            {
                                Type = breakline.BreaklineType,
                                VertexCollection = breakline.Vertices,
                                MidOrdinateDistance = addBreakline.MidOrdinateDistance,
                                MaximumDistance = addBreakline.MaximumDistance,
                                WeedingDistance = addBreakline.WeedingDistance != 0.0 ? addBreakline.WeedingDistance : 4,
                                WeedingAngle = addBreakline.WeedingAngle != 0 ? addBreakline.WeedingAngle : 15.0.ToRadian()
                            };
                            tinSurfaceInfo.breaklineList.Add(bfh);
                        }
                        else
                        {
                            Utils.WriteLine($"Warning: surface operation add break line vertices count is {breakline.Vertices.Count}. But the number of the points should greater than or equal to two.");
                        }
                    }
                }
                else if (operation is SurfaceOperationAddBreaklineFromFile or
                    SurfaceOperationAddContour or
                    SurfaceOperationAddDEMFile or
                    SurfaceOperationAddDrawingObject or
                    SurfaceOperationAddFigureSurveyQuery or
                    SurfaceOperationAddGridPoint or
                    SurfaceOperationAddImxFile or
                    SurfaceOperationAddLine or
                    SurfaceOperationAddPointFile or
                    SurfaceOperationAddPointGroup or
                    SurfaceOperationAddPointSurveyQuery or
                    SurfaceOperationAddSurveyQuery or
                    SurfaceOperationAddTinFile or
                    SurfaceOperationAddTinMultipleVertices or
                    SurfaceOperationAddTinVertex or
                    SurfaceOperationAddXmlFile or
                    SurfaceOperationCreateByCropping or
                    SurfaceOperationCreatedFromCorridor or
                    SurfaceOperationDeleteGridPoint or
                    SurfaceOperationDeleteLine or
                    SurfaceOperationDeleteMultipleGridPoints or
                    SurfaceOperationDeleteMultipleLines or
                    SurfaceOperationDeleteMultipleTinVertices or
                    SurfaceOperationDeleteTinVertex or
                    SurfaceOperationMinimizeFlatAreas or
                    SurfaceOperationModifyGridPointElevation or
                    SurfaceOperationModifyMultipleGridPointsElevation or
                    SurfaceOperationModifyMultipleTinVerticesElevation or
                    SurfaceOperationModifyTinVertexElevation or
                    SurfaceOperationMoveTinVertex or
                    SurfaceOperationPasteSurface or
                    SurfaceOperationRaise or
                    SurfaceOperationSimplify or
                    SurfaceOperationSmooth or
                    SurfaceOperationSwapEdge)
                {
                    continue;
                }
                else if (operation is SurfaceOperationTransformBy transformBy)
                {

                }
                else
                {
                    continue;
                }
                operationList.Add(operation);
            }
        }

        /// <summary>
        /// Removes from the last index down so that each RemoveAt leaves the lower indices
        /// unchanged; with three operations it removes 2, then 1, then 0.
        /// </summary>
        public static void RemoveOperations(TinSurface tin)
        {
            for (int i = CivilUtils.OperationsCount(tin) - 1; i >= 0; i--)
            {
                tin.Operations.RemoveAt(i);
            }
        }

        /// <summary>
        /// Maps every current vertex through the transform and wraps the result in an
        /// already-completed task, so awaiting it never yields.
        /// </summary>
        private static Task<Point3dCollection> TransformVertices(TinSurface tin)
        {
            Point3dCollection p3ds = [];
            foreach (TinSurfaceVertex vertex in tin.Vertices)
            {
                p3ds.Add(vertex.Location.Transform());
            }

            TaskCompletionSource<Point3dCollection> taskCompletionSource = new();
            taskCompletionSource.SetResult(p3ds);
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Traces the surface's border into a closed 3D polyline, adds it to the current space of
        /// the active drawing, and returns its ObjectId in a completed task.
        /// </summary>
        public static Task<Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection> FindBoundaries(TinSurface tin)
        {
            TinSurfaceTriangleCollection tstc = tin.Triangles;

            // An edge missing either neighbouring triangle lies on the surface border. If reading
            // one triangle's edges throws, the exception is logged and the rest of that triangle's
            // edges are not checked.
            List<TinSurfaceEdge> tseList = [];
            foreach (TinSurfaceTriangle tst in tstc)
            {
                try
                {
                    if (tst.Edge1!.Triangle1 is null || tst.Edge1.Triangle2 is null)
                    {
                        tseList.Add(tst.Edge1);
                    }

                    if (tst.Edge2!.Triangle1 is null || tst.Edge2.Triangle2 is null)
                    {
                        tseList.Add(tst.Edge2);
                    }
                    if (tst.Edge3!.Triangle1 is null || tst.Edge3.Triangle2 is null)
                    {
                        tseList.Add(tst.Edge3);
                    }
                }
                catch (Exception e)
                {
                    Utils.WriteLine(e.Message);
                }
            }

            bool searchOver = false;
            List<TinSurfaceVertex> tsvList = [];

            // At least one border edge is needed here, because indexing an empty list throws.
            TinSurfaceEdge firstEdge = tseList[0];
            tseList.RemoveAt(0);

            tsvList.Add(firstEdge.Vertex1!);
            tsvList.Add(firstEdge.Vertex2!);

            TinSurfaceVertex start = firstEdge.Vertex1!;
            TinSurfaceVertex next = firstEdge.Vertex2!;

            // The walk grows the vertex chain by finding an unused edge that touches next and
            // stepping to its other end. It stops when the chain returns to start or when one edge
            // remains. For a square A-B, B-C, C-D, D-A it yields A, B, C, D and leaves D-A unused,
            // which the closed polyline draws anyway.
            while (tseList.Count > 1 && searchOver == false)
            {
                TinSurfaceEdge? tseNeedToRemove = null;
                foreach (TinSurfaceEdge tse in tseList)
                {
                    // Edges have no direction, so next may match either end. The matched edge is
                    // removed after the foreach, because changing the list while enumerating it
                    // would throw.
                    if (tse.Vertex1!.Equals(next))
                    {
                        next = tse.Vertex2!;
                        tsvList.Add(next);
                        if (next.Equals(start))
                        {
                            searchOver = true;
                        }

                        tseNeedToRemove = tse;
                        break;
                    }
                    else if (tse.Vertex2!.Equals(next))
                    {
                        next = tse.Vertex1!;
                        tsvList.Add(next);
                        if (next.Equals(start))
                        {
                            searchOver = true;
                        }

                        tseNeedToRemove = tse;
                        break;
                    }
                }

                if (tseNeedToRemove is not null)
                {
                    tseList.Remove(tseNeedToRemove);
                }
            }

            Point3dCollection p3dc = [];
            foreach (TinSurfaceVertex tsv in tsvList)
            {
                p3dc.Add(tsv.Location);
            }

            // The final true makes the polyline closed, joining the last vertex back to the first.
            Autodesk.AutoCAD.DatabaseServices.Polyline3d p3d = new(Autodesk.AutoCAD.DatabaseServices.Poly3dType.SimplePoly, p3dc, true);

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            // The polyline is appended to the current space and registered with the transaction,
            // which commits before the ObjectId is read.
            using var t = doc.TransactionManager.StartTransaction();
            (t.GetObject(db.CurrentSpaceId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)!.AppendEntity(p3d);
            t.AddNewlyCreatedDBObject(p3d, true);
            t.Commit();

            Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection returnValue = [p3d.ObjectId];
            TaskCompletionSource<Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection> taskCompletionSource = new();
            taskCompletionSource.SetResult(returnValue);
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Scans operations from newest to oldest. The first operation found in the long list ends
        /// the scan with StaticCopy alone, dropping any flags already collected and skipping the
        /// snapshot test. Other listed types add Automatic, Transform or StaticCopy, and unlisted
        /// types are ignored. Example: Raise followed by PasteSurface gives Automatic | StaticCopy.
        /// </summary>
        private static SurfaceResult CheckSurface(TinSurface tin)
        {
            int count = CivilUtils.OperationsCount(tin) - 1;
            SurfaceResult returnResult = SurfaceResult.None;
            for (int i = count; i >= 0; i--)
            {
                SurfaceOperation operation = tin.Operations[i];

                if (operation is SurfaceOperationAddBreaklineFromFile or
                    SurfaceOperationAdd3DFaces or
                    SurfaceOperationAddImxFile or
                    SurfaceOperationAddDEMFile or
                    SurfaceOperationAddTinFile or
                    SurfaceOperationAddPointFile or
                    SurfaceOperationAddXmlFile or
                    SurfaceOperationAddDrawingObject or
                    SurfaceOperationMinimizeFlatAreas or
                    SurfaceOperationSimplify or
                    SurfaceOperationSmooth or
                    SurfaceOperationAddContour or
                    SurfaceOperationAddGridPoint or
                    SurfaceOperationAddTinMultipleVertices or
                    SurfaceOperationDeleteGridPoint or
                    SurfaceOperationAddLine or
                    SurfaceOperationAddTinVertex or
                    SurfaceOperationDeleteLine or
                    SurfaceOperationDeleteMultipleGridPoints or
                    SurfaceOperationDeleteMultipleLines or
                    SurfaceOperationDeleteMultipleTinVertices or
                    SurfaceOperationDeleteTinVertex or
                    SurfaceOperationModifyGridPointElevation or
                    SurfaceOperationModifyMultipleGridPointsElevation or
                    SurfaceOperationModifyMultipleTinVerticesElevation or
                    SurfaceOperationModifyTinVertexElevation or
                    SurfaceOperationMoveTinVertex)
                {
                    return SurfaceResult.StaticCopy;
                }
                else if (operation is SurfaceOperationPasteSurface)
                {
                    returnResult |= SurfaceResult.Automatic;
                }
                else if (operation is SurfaceOperationCreateByCropping)
                {
                    returnResult |= SurfaceResult.StaticCopy;
                }
                else if (operation is SurfaceOperationCreatedFromCorridor)
                {
                    returnResult |= SurfaceResult.Automatic;
                }
                else if (operation is SurfaceOperationAddPointGroup or
                    SurfaceOperationAddBoundary or
                    SurfaceOperationSwapEdge)
                {
                    returnResult |= SurfaceResult.Transform;
                }
                else if (operation is SurfaceOperationAddPointSurveyQuery or
                    SurfaceOperationAddSurveyQuery or
                    SurfaceOperationTransformBy or
                    SurfaceOperationRaise)
                {
                    returnResult |= SurfaceResult.StaticCopy;
                }
                else if (operation is SurfaceOperationAddBreakline)
                {
                    returnResult |= SurfaceResult.Transform;
                }
                else
                {
                    continue;
                }
            }

            // Reached only when no operation triggered the early return; a snapshot then adds
            // StaticCopy.
            if (tin.HasSnapshot)
            {
                returnResult |= SurfaceResult.StaticCopy;
            }

            return returnResult;
        }

        /// <summary>
        /// Grid surfaces are handed whole to CivilUtils.ApplyCSTransform3D and reported as moved,
        /// rotated and scaled.
        /// </summary>
        public static TransformType Transformation(this GridSurface gridSurface)
        {
            CivilUtils.ApplyCSTransform3D(gridSurface, false);

            return TransformType.Move | TransformType.Rotate | TransformType.Scale;
        }
    }

    /// <summary>
    /// Breakline settings captured by ReadTinSurface. The vertices are excluded from JSON and from
    /// Equals and GetHashCode, so two holders match on type, distances and weeding values alone.
    /// </summary>
    public class BreaklineHolder : IEquatable<BreaklineHolder>
    {
        [JsonIgnore]
        public Point3dCollection VertexCollection { get; set; }
        public SurfaceBreaklineType Type { get; set; }
        public double MidOrdinateDistance { get; set; }
        public double MaximumDistance { get; set; }
        public double WeedingDistance { get; set; }
        public double WeedingAngle { get; set; }

        public bool Equals(BreaklineHolder? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Type == other.Type &&
                MidOrdinateDistance.EqualsEx(other.MidOrdinateDistance) &&
                MaximumDistance.EqualsEx(other.MaximumDistance) &&
                WeedingDistance.EqualsEx(other.WeedingDistance) &&
                WeedingAngle.EqualsEx(other.WeedingAngle);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type, MidOrdinateDistance, MaximumDistance, WeedingDistance, WeedingAngle);
        }
    }

    /// <summary>
    /// Boundary settings captured by ReadTinSurface. As with breaklines, the vertices are left out
    /// of JSON and of equality, which compares name, type, mid-ordinate distance and the trim flag.
    /// </summary>
    public class BoundaryHolder : IEquatable<BoundaryHolder>
    {
        public string Name { get; set; }

        [JsonIgnore]
        public Point3dCollection VertexCollection { get; set; }
        public SurfaceBoundaryType Type { get; set; }
        public double MidOrdinateDistance { get; set; }
        public bool IsTrimmed { get; set; }

        public bool Equals(BoundaryHolder? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return (ReferenceEquals(Name, other.Name) || Name == other.Name) &&
                Type == other.Type &&
                MidOrdinateDistance.EqualsEx(other.MidOrdinateDistance) &&
                IsTrimmed == other.IsTrimmed;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Name, Type, MidOrdinateDistance, IsTrimmed);
        }
    }

    /// <summary>
    /// An edge to swap, stored by its two end points, which serialize through Point3dConverter.
    /// Equality is directional: an edge from A to B does not equal one from B to A.
    /// </summary>
    public class TempEdge : IEquatable<TempEdge>
    {
        [JsonConverter(typeof(Point3dConverter))]
        public Point3d StartPoint { get; set; }
        [JsonConverter(typeof(Point3dConverter))]
        public Point3d EndPoint { get; set; }

        public bool Equals(TempEdge? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return StartPoint.EqualsEx(other.StartPoint) && EndPoint.EqualsEx(other.EndPoint);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(StartPoint, EndPoint);
        }
    }

    /// <summary>
    /// The captured definition of one surface. Equals compares the name and then each list after
    /// sorting by hash code, so element order does not matter: [a, b] matches [b, a], while lists
    /// of different lengths never match.
    /// </summary>
    public class TinSurfaceInfo : IEquatable<TinSurfaceInfo>
    {
        public string name { get; set; }
        public List<TempEdge> edgeSwapList { get; set; }
        public List<BreaklineHolder> breaklineList { get; set; }
        public List<BoundaryHolder> boundaryList { get; set; }

        public bool Equals(TinSurfaceInfo? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (name == other.name)
            {
                if (edgeSwapList.OrderBy(p => p.GetHashCode()).SequenceEqual(other.edgeSwapList.OrderBy(p => p.GetHashCode())))
                {
                    if (breaklineList.OrderBy(p => p.GetHashCode()).SequenceEqual(other.breaklineList.OrderBy(p => p.GetHashCode())))
                    {
                        if (boundaryList.OrderBy(p => p.GetHashCode()).SequenceEqual(other.boundaryList.OrderBy(p => p.GetHashCode())))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
