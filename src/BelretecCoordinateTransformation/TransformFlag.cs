namespace BelretecCoordinateTransformation;

/// <summary>
/// Enumeration specifying whether something will be transformatted.
/// </summary>
[Flags]
public enum TransformFlag
{
    /// <summary>
    /// Specifies whether the projection will be transformed.
    /// </summary>
    Projection = 0x1,

    /// <summary>
    /// Specifies whether the vertical datum will be transformed.
    /// </summary>
    VerticalDatum = 0x2,

    /// <summary>
    /// Specifies whether the vertical units will be transformed.
    /// </summary>
    VerticalUnits = 0x4,
}
