using BelretecCoordinateTransformation.AutoCAD;
using BelretecCoordinateTransformation.Civil;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BelretecCoordinateTransformation.AutoCAD;

/// <summary>
/// Defines a set of useful extension methods for transformation of <see cref="Curve"/> instances.
/// </summary>
public static class LinearExtensions
{
    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Line"/> instance.   
    /// </summary>
    /// <param name="l"><b>Line</b> instance to transform.</param>
    public static TransformType Transformation(this Line l)
    {
        // Projecting both ends independently carries the local rotation and scale into the line's
        // length and bearing.
        l.StartPoint = l.StartPoint.Transform();
        l.EndPoint = l.EndPoint.Transform();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Polyline"/> instance.
    /// </summary>
    /// <param name="pl"><see cref="Polyline"/> instance to transform.</param>
    public static TransformType Transformation(this Polyline pl)
    {
        pl.ApplyCSTransform3D();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Polyline2d"/> instance.   
    /// </summary>
    /// <param name="pl"><see cref="Polyline2d"/> instance to transform.</param>
    public static TransformType Transformation(this Polyline2d pl)
    {
        // Vertices are separate database objects and must be opened for write through a
        // transaction. Entries that are not Vertex2d are skipped.
        using var trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartOpenCloseTransaction();
        foreach (ObjectId id in pl)
        {
            Vertex2d vert = trans.GetObject(id, OpenMode.ForWrite) as Vertex2d;
            if (vert != null)
            {
                vert.Position = vert.Position.Transform();
            }
        }

        // Disposing without Commit would discard the vertex edits.
        trans.Commit();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Mline"/> instance.   
    /// </summary>
    /// <param name="ml"><see cref="Mline"/> instance to transform.</param>
    public static TransformType Transformation(this Mline ml)
    {
        // Vertices are moved in place by index, so their count and order never change.
        for (int i = 0; i < ml.NumberOfVertices; ++i)
        {
            Point3d pt = ml.VertexAt(i);
            ml.MoveVertexAt(i, pt.Transform());
        }

        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Polyline3d"/> instance.
    /// </summary>
    /// <param name="pl"><see cref="Polyline3d"/> instance to transform.</param>
    public static TransformType Transformation(this Polyline3d pl)
    {
        using var trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartOpenCloseTransaction();
        foreach (ObjectId id in pl)
        {
            PolylineVertex3d vert = trans.GetObject(id, OpenMode.ForWrite) as PolylineVertex3d;
            if (vert != null)
            {
                vert.Position = vert.Position.Transform();
            }
        }

        trans.Commit();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Ray"/> instance.   
    /// </summary>
    /// <param name="ray"><see cref="Ray"/> instance to transform.</param>
    public static TransformType Transformation(this Ray ray)
    {
        // Both points are projected before BasePoint is assigned, because SecondPoint is derived
        // from the current base point and direction.
        Point3d bPt = ray.BasePoint.Transform();
        Point3d throughPt = ray.SecondPoint.Transform();  

        ray.BasePoint = bPt;
        // Taking the direction from the two projected points turns the ray with the local grid
        // rotation.
        ray.UnitDir = bPt.GetVectorTo(throughPt);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Xline"/> instance.
    /// </summary>
    /// <param name="xl"><see cref="Xline"/> instance to transform.</param>
    public static TransformType Transformation(this Xline xl)
    {
        // Same order as for Ray: both points are read and projected before BasePoint changes the
        // derived SecondPoint.
        Point3d bPt = xl.BasePoint.Transform();
        Point3d throughPt = xl.SecondPoint.Transform();
        
        xl.BasePoint = bPt;
        xl.UnitDir = bPt.GetVectorTo(throughPt);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    public static TransformType Transformation(this Region region)
    {
        region.ApplyCSTransform3D();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    public static TransformType Transformation(this MPolygon mPolygon)
    {
        // Loops are copied into a new list first because the originals are removed before
        // reinsertion.
        var newLoops = new List<MPolygonLoop>();
        for (int i = 0; i < mPolygon.NumMPolygonLoops; ++i)
        {
            var loop = mPolygon.GetMPolygonLoopAt(i);
            var newLoop = new MPolygonLoop();
            for (int j = 0; j < loop.Count; ++j)
            {
                var vertex = loop[j];
                // The bulge is copied unchanged, so each arc segment keeps its included angle
                // while its end points move.
                var transformedVertex = new BulgeVertex(vertex.Vertex.Transform(), vertex.Bulge);
                newLoop.Add(transformedVertex);
            }
            newLoops.Add(newLoop);
        }
        // Removal runs from the last index down so the remaining indices stay valid during the
        // loop.
        for (int i = mPolygon.NumMPolygonLoops - 1; i >= 0; --i)
        {
            mPolygon.RemoveMPolygonLoopAt(i);
        }
        for (int i = 0; i < newLoops.Count; ++i)
        {
            // Loops are reinserted in their original order, so loop i keeps index i.
            mPolygon.InsertMPolygonLoopAt(i, newLoops[i], false, 0.01);
        }
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }
}
