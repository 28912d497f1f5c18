namespace BelretecCoordinateTransformation;

/// <summary>
/// Enumeration specifying whether the entity will be moved, rotated or scaled after transformation.
/// </summary>
/// <remarks>
/// This proiperty determines which properties of the <b>EntityTransform</b> reflecting the transformation are meaningful.
/// </remarks>
[Flags]
public enum TransformType
{
    /// <summary>
    /// The entity will be moved after transformation.
    /// </summary>
    Move            = 0x1,

    /// <summary>
    /// The entity will be rotated after transformation.
    /// </summary>
    Rotate          = 0x2,

    /// <summary>
    /// The entity will be scaled after transformation.
    /// </summary>
    Scale           = 0x4,
 
    /// <summary>
    /// The entities will be transformated manually (it does not transform now). 
    /// Please refer to <b>CivilUtils.ApplyCSTransform</b> method.
    /// </summary>
    Automatic       = 0x8,

    /// <summary>
    /// The transformation comand will ignore the entities. 
    /// </summary>
    Skipped         = 0x10,

    ///<summary>
    /// The entity will undergo a rigid transformation.
    /// </summary>  
    RigidBody       = 0x20,

    ///<summary>
    /// The entity coordinates are in the delayed mode.
    ///</summary>
    ///<remarks>
    ///It means the entities' coordinates are transformated when there are no operations on the entites 
    ///and the transformation command finish.
    ///</remarks>
    ///<seealso cref="Autodesk.Civil.DatabaseServices.CoordinateReference.EndModifyCoordinates()" />
    Delayed         = 0x40,

    ///<summary>
    /// The source entities will not be transformed, the transformated results will be output to the output directory.
    ///</summary>
    Copy            = 0x80,

    /// <summary>
    /// Each member, Continue included, is a single bit, so values combine with |, e.g. Move |
    /// Rotate is 0x3. None is 0x200, not zero, so HasFlag(None) is true only when that bit is set.
    /// </summary>
    Continue        = 0x100,

    /// <summary>
    /// Nothing will be changed due to the transformation.
    /// </summary>
    None            = 0x200,

    /// <summary>
    /// The entity type has no transformation yet.
    /// </summary>
    NotImplemented  = 0x400,
}
