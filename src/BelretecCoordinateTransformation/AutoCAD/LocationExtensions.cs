/*
 * Maps point, text, underlay, image, shape and symbol entities into the target coordinate system
 * and reports which changes were applied. Most overloads hand off to the Civil helpers
 * ApplyCSTransform3D or ApplyCSTransform2D and report move, rotate and scale. The OLE frame and
 * both symbol types get only a translation taken from one reference point and report Move.
 */
using BelretecCoordinateTransformation.Civil;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BelretecCoordinateTransformation.AutoCAD;

/// <summary>
/// Defines a set of useful extension methods for location transformation.
/// </summary>
public static class LocationExtensions
{
    /// <summary>
    /// Shifts the entity by the offset its extents' maximum corner gets from Transform; for
    /// example, a corner at (10,20,0) mapped to (15,18,0) shifts everything by (5,-2,0). Rotation
    /// and scale stay unchanged.
    /// </summary>
    private static void Move(Entity ent)
    {
        Extents3d box = ent.GeometricExtents;
        var pt = box.MaxPoint;
        var pt1 = pt.Transform();
        var mat = Matrix3d.Displacement(pt.GetVectorTo(pt1));
        ent.TransformBy(mat);
    }

    public static TransformType Transformation(this DBPoint pt)
    {
        pt.ApplyCSTransform3D();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }
    
    public static TransformType Transformation(this DBText tx)
    {
        tx.ApplyCSTransform3D();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }
    public static TransformType Transformation(this MText tx)
    {
        tx.ApplyCSTransform3D();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    
    public static TransformType Transformation(this UnderlayReference uRef)
    {
        uRef.ApplyCSTransform3D();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }
    
    /// <summary>
    /// Images and shapes go through the 2D variant, not the 3D one.
    /// </summary>
    public static TransformType Transformation(this Image image)
    {
        image.ApplyCSTransform2D();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }
    
    /// <summary>
    /// Repeats the Move helper's maximum-corner translation inline.
    /// </summary>
    public static TransformType Transformation(this Ole2Frame ole2)
    {
        Extents3d box = ole2.GeometricExtents;
        var pt = box.MaxPoint;
        var pt1 = pt.Transform();
        var mat = Matrix3d.Displacement(pt.GetVectorTo(pt1));
        ole2.TransformBy(mat);

        return TransformType.Move;
    }

    public static TransformType Transformation(this Shape shape)
    {
        shape.ApplyCSTransform2D();
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    public static TransformType Transformation(this DetailSymbol ds)
    {
        Move(ds);
        return TransformType.Move;
    }

    public static TransformType Transformation(this SectionSymbol sectionSymbol)
    {
        Move(sectionSymbol);
        return TransformType.Move;
    }
}
