using BelretecCoordinateTransformation.Civil;
using IxteNor;
using Autodesk.AutoCAD.DatabaseServices;
using AcRx = Autodesk.AutoCAD.Runtime;

namespace BelretecCoordinateTransformation.AutoCAD;

/// <summary>
/// Defines a set of useful extension methods for rigid body transformation .
/// </summary>
public static class RigidBodyExtensions
{
    /// <summary>
    /// Applies the shared 3D coordinate transform to any entity. Only AutoCAD runtime exceptions
    /// are caught and written to the log; any other exception reaches the caller. When one is
    /// caught, the wrappers below still return their flags.
    /// </summary>
    public static void RigidBody(this Entity ent)
    {
        try
        {
            ent.ApplyCSTransform3D();
        }
        catch (AcRx.Exception ex)
        {
            Utils.WriteLine(ex.Message);
        }
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Body"/> instance.   
    /// </summary>
    /// <param name="body"><see cref="Body"/> instance to transform.</param>
    public static TransformType Transformation(this Body body)
    {
        // Body, Face, Surface, the mesh types, LayoutTool, Arc, Ellipse, Spline, Trace, Hatch,
        // Section and Solid3d all go through RigidBody. None of them sets individual points.
        RigidBody(body);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Face"/> instance.   
    /// </summary>
    /// <param name="face"><see cref="Face"/> instance to transform.</param>
    public static TransformType Transformation(this Face face)
    {
        RigidBody(face);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Surface"/> instance.   
    /// </summary>
    /// <param name="surface"><see cref="Surface"/> instance to transform.</param>
    public static TransformType Transformation(this Surface surface)
    {
        RigidBody(surface);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="PolyFaceMesh"/> instance.   
    /// </summary>
    /// <param name="mesh"><see cref="PolyFaceMesh"/> instance to transform.</param>
    public static TransformType Transformation(this PolyFaceMesh mesh)
    {
        RigidBody(mesh);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="PolygonMesh"/> instance.   
    /// </summary>
    /// <param name="mesh"><see cref="PolygonMesh"/> instance to transform.</param>
    public static TransformType Transformation(this PolygonMesh mesh)
    {
        RigidBody(mesh);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="SubDMesh"/> instance.   
    /// </summary>
    /// <param name="surface"><see cref="SubDMesh"/> instance to transform.</param>
    public static TransformType Transformation(this SubDMesh surface)
    {
        RigidBody(surface);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified  LayoutTool instance.
    /// </summary>
    /// <param name="layout">LayoutTool instance to transform.</param>
    public static TransformType Transformation(this Autodesk.Aec.DatabaseServices.LayoutTool layout)
    {
        // LayoutTool is an AEC entity but takes the same path as the AutoCAD entities.
        RigidBody(layout);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }
    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Arc"/> instance.   
    /// </summary>
    /// <param name="arc"><see cref="Arc"/> instance to transform.</param>
    public static TransformType Transformation(this Arc arc)
    {
        RigidBody(arc);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Circle"/> instance.
    /// </summary>
    /// <param name="circle"><see cref="Circle"/> instance to transform.</param>
    public static TransformType Transformation(this Circle circle)
    {
        // Only the center is projected and the radius stays as drawn, so just a move is reported.
        circle.Center = circle.Center.Transform();
        return TransformType.Move;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Ellipse"/> instance.   
    /// </summary>
    /// <param name="ellipse"><see cref="Ellipse"/> instance to transform.</param>
    public static TransformType Transformation(this Ellipse ellipse)
    {
        RigidBody(ellipse);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Spline"/> instance.   
    /// </summary>
    /// <param name="sp"><see cref="Spline"/> instance to transform.</param>
    public static TransformType Transformation(this Spline sp)
    {
        RigidBody(sp);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Trace"/> instance.   
    /// </summary>
    /// <param name="trace"><see cref="Trace"/> instance to transform.</param>
    public static TransformType Transformation(this Trace trace)
    {
        RigidBody(trace);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Hatch"/> instance.   
    /// </summary>
    /// <param name="hatch"><see cref="Hatch"/> instance to transform.</param>
    public static TransformType Transformation(this Hatch hatch)
    {
        RigidBody(hatch);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Section"/> (AutoCAD) instance.
    /// </summary>
    /// <param name="section"><see cref="Section"/> (AutoCAD) instance to transform.</param>
    public static TransformType Transformation(this Section section)
    {
        RigidBody(section);
        // Section and Solid3d report RigidBody rather than the combined move, rotate and scale
        // flags returned by the other wrappers.
        return TransformType.RigidBody;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Solid3d"/> instance.
    /// </summary>
    /// <param name="solid3d"><see cref="Solid3d"/> instance to transform.</param>
    public static TransformType Transformation(this Solid3d solid3d)
    {
        RigidBody(solid3d);
        return TransformType.RigidBody;
    }
}
