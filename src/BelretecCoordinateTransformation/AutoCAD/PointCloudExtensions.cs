using Autodesk.AutoCAD.DatabaseServices;

namespace BelretecCoordinateTransformation.AutoCAD;

/// <summary>
/// Defines a set of useful extension methods for point cloud transformation
/// </summary>
public static class PointCloudExtensions
{
    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="PointCloud"/> instance.   
    /// </summary>
    /// <param name="pointCloud"><see cref="PointCloud"/> instance to transform.</param>
    public static TransformType Transformation(this PointCloud pointCloud)
    {
        // Reports TransformType.RigidBody, where the Aec overloads making the identical RigidBody
        // call report Move | Rotate | Scale.
        RigidBodyExtensions.RigidBody(pointCloud);
        return TransformType.RigidBody;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <see cref="PointCloudEx"/> instance.   
    /// </summary>
    /// <param name="pointCloud"><see cref="PointCloudEx"/> instance to transform.</param>
    public static TransformType Transformation(this PointCloudEx pointCloud)
    {
        RigidBodyExtensions.RigidBody(pointCloud);
        return TransformType.RigidBody;
    }

    /// <summary>
    /// Applies a coordinate transformation to the specified <b>PointCloud</b>(Civil) instance.
    /// </summary>
    /// <param name="pointCloud"><b>PointCloud</b> (Civil) instance to transform.</param>
    public static TransformType Transformation(this Autodesk.Civil.DatabaseServices.PointCloud pointCloud)
    {
        // The Civil PointCloud is fully qualified because the using directive already brings the
        // AutoCAD PointCloud into scope under the same name.
        RigidBodyExtensions.RigidBody(pointCloud);
        return TransformType.RigidBody;
    }
}
