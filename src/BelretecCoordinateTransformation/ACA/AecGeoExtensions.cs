using BelretecCoordinateTransformation.AutoCAD;
using Autodesk.Aec.DatabaseServices;

namespace BelretecCoordinateTransformation.ACA;

/// <summary>
/// Defines a set of useful extension methods for Aec Geo instance transformation
/// </summary>
public static class AecGeoExtensions
{
    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="BlockReference"/> instance.   
    /// </summary>
    /// <param name="blockReference"><see cref="BlockReference"/> instance to transform.</param>
    public static TransformType Transformation(this BlockReference blockReference)
    {
        // The returned flags are a constant, not derived from what RigidBody did, so callers
        // always see Move, Rotate and Scale for this type.
        RigidBodyExtensions.RigidBody(blockReference);
        // These overloads report Move | Rotate | Scale, while the point cloud overloads that make
        // the same RigidBody call report TransformType.RigidBody. Callers branching on the result
        // must handle both forms.
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="ClipVolumeResult"/> instance.   
    /// </summary>
    /// <param name="clipVolumeResult"><see cref="ClipVolumeResult"/> instance to transform.</param>
    public static TransformType Transformation(this ClipVolumeResult clipVolumeResult)
    {
        // Every Aec overload here makes the same RigidBody call and returns the same three flags.
        // Keeping them in step keeps the reported result consistent across Aec types.
        RigidBodyExtensions.RigidBody(clipVolumeResult);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="DisplayTheme"/> instance.   
    /// </summary>
    /// <param name="displayTheme"><see cref="DisplayTheme"/> instance to transform.</param>
    public static TransformType Transformation(this DisplayTheme displayTheme)
    { 
        RigidBodyExtensions.RigidBody(displayTheme);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }
    
    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="EditInPlaceProfile"/> instance.  
    /// </summary>
    /// <param name="editInPlaceProfile"><see cref="EditInPlaceProfile"/> instance to transform.</param>
    public static TransformType Transformation(this EditInPlaceProfile editInPlaceProfile)
    {
        RigidBodyExtensions.RigidBody(editInPlaceProfile);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="MassElement"/> instance.
    /// </summary>
    /// <param name="massElement"><see cref="MassElement"/> instance to transform.</param>
    public static TransformType Transformation(this MassElement massElement)
    {
        RigidBodyExtensions.RigidBody(massElement);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="MassGroup"/> instance.   
    /// </summary>
    /// <param name="massGroup"><see cref="MassGroup"/> instance to transform.</param>
    public static TransformType Transformation(this MassGroup massGroup)
    {
        RigidBodyExtensions.RigidBody(massGroup);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="Section2d"/> instance.   
    /// </summary>
    /// <param name="section2d"><see cref="Section2d"/> instance to transform.</param>
    public static TransformType Transformation(this Section2d section2d)
    {
        RigidBodyExtensions.RigidBody(section2d);
        return TransformType.Move | TransformType.Rotate | TransformType.Scale;
    }
}
