using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BelretecCoordinateTransformation.AutoCAD;

/// <summary>
/// Defines a set of useful extension methods for move and rotate transformation.
/// </summary>
public static class MoveRotateExtensions
{
    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Light"/> instance.   
    /// </summary>
    /// <param name="light"><see cref="Light"/> instance to transform.</param>
    public static TransformType Transformation(this Light light)
    {
        Point3d p1 = light.Position;
        return MoveAndRotate(light, p1);
    }

    /// <summary>
    /// Moves the entity by the projected shift at p1, then turns it about the new position by the
    /// angle on the XY plane of a projected 100-unit east offset. Scale is not applied. Example: if
    /// that offset projects to a vector at 30 degrees from the X axis, the entity turns 30 degrees.
    /// </summary>
    private static TransformType MoveAndRotate(Entity entity, Point3d p1)
    {
        Point3d p1Transformed = p1.Transform();
        Point3d p2 = p1 + new Vector3d(100, 0, 0);
        p2 = p2.Transform();

        Matrix3d mat4Mv = Matrix3d.Displacement(p1.GetVectorTo(p1Transformed));

        double angle = p1Transformed.GetVectorTo(p2).AngleOnPlane(new Plane(Point3d.Origin, Vector3d.ZAxis));
        Matrix3d mat4Rotate = Matrix3d.Rotation(angle, Vector3d.ZAxis, p1Transformed);

        // The rotation pivot is the projected point, so the move must come first.
        entity.TransformBy(mat4Mv);
        entity.TransformBy(mat4Rotate);

        return TransformType.Move | TransformType.Rotate;
    }
}
