using BelretecCoordinateTransformation.Civil;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Reflection;

namespace BelretecCoordinateTransformation.AutoCAD;

/// <summary>
/// Defines a set of useful extension methods for dimension transformation.
/// </summary>
public static class DimensionExtension
{
    /// <summary>
    /// Each writable Point3d property is projected on its own, so every anchor and text point
    /// follows the projection point by point. Read-only properties and other types, such as vectors
    /// and doubles, are left as they are.
    /// </summary>
    static void DimensionTransform(Entity entity)
    {
        foreach (PropertyInfo propertyInfo in entity.GetType().GetProperties())
        {
            if (propertyInfo.PropertyType == typeof(Point3d) && propertyInfo.CanWrite)
            {
                Point3d value = (Point3d)propertyInfo.GetValue(entity);
                propertyInfo.SetValue(entity, value.Transform());
            }
        }    
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Dimension"/> instance.
    /// </summary>
    /// <param name="dim">The <see cref="Dimension"/> instance to transform.</param>
    public static TransformType Transformation(this Dimension dim)
    {
        // The whole dimension goes through the shared 3D transform instead of the per-point
        // reflection used for FeatureControlFrame.
        CivilUtils.ApplyCSTransform3D(dim);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="FeatureControlFrame"/> instance.   
    /// </summary>
    /// <param name="featureControlFrame">The <see cref="FeatureControlFrame"/> instance to transform.</param>
    public static TransformType Transformation(this FeatureControlFrame featureControlFrame)
    {
        DimensionTransform(featureControlFrame);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Leader"/> instance.   
    /// </summary>
    /// <param name="leader">The <see cref="Leader"/> instance to transform.</param>
    public static TransformType Transformation(this Leader leader)
    {
        // Only the start point is projected, and that offset is applied to the whole leader, so
        // its size and direction stay as drawn. Example: start (10,20) mapped to (110,220) shifts
        // every vertex by (100,200).
        Point3d ptStart = leader.StartPoint;
        Point3d ptTransformed = ptStart.Transform();
        var mat = Matrix3d.Displacement(ptStart.GetVectorTo(ptTransformed));
        leader.TransformBy(mat);

        return TransformType.Move;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="MLeader"/> instance.   
    /// </summary>
    /// <param name="leader"><see cref="MLeader"/> instance to transform.</param>
    public static TransformType Transformation(this MLeader leader)
    {
        // The text location gives the shift for the whole MLeader. Leader line first vertices are
        // then projected individually below.
        Point3d ptStart = leader.TextLocation;
        Point3d ptTransformed = ptStart.Transform();
        var mat = Matrix3d.Displacement(ptStart.GetVectorTo(ptTransformed));
        leader.TransformBy(mat);

        for (int i = 0; i < leader.LeaderLineCount; ++i)
        {
            // After the shift each first vertex sits at its original position plus the offset. The
            // inverse recovers the original point, so it is projected exactly instead of merely
            // shifted.
            Point3d start = leader.GetFirstVertex(i);
            Point3d pt = start.TransformBy(mat.Inverse());
            leader.SetFirstVertex(i, pt.Transform());
        }

        return TransformType.Move;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Solid"/> instance.   
    /// </summary>
    /// <param name="solid"><see cref="Solid"/> instance to transform.</param>
    public static TransformType Transformation(this Solid solid)
    {
        // Corner indices 0 to 3 are projected one by one. GetPointAt and SetPointAt take a short
        // index.
        for (short i = 0; i < 4; ++i)
        {
            solid.SetPointAt(i, solid.GetPointAt(i).Transform());
        }

        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }
}
