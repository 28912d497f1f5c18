namespace BelretecCoordinateTransformation.Civil;

/// <summary>
/// Enumeration specifying the results and types of the transformation of civil surfaces.
/// </summary>
[Flags]
public enum SurfaceResult
{
    /// <summary>
    /// Zero means no flag is set. Under [Flags], HasFlag(None) is always true, so test for None by
    /// equality.
    /// </summary>
    None            = 0x0,
    /// <summary>
    /// Both the source surface and the transformed surface are civil surfaces.
    /// </summary>
    Automatic       = 0x1,
    /// <summary>
    /// The surface has been transformed.
    /// </summary>
    Transform       = 0x2,
    /// <summary>
    /// The source surface is civil surface, but after being transformed, it becomes a non-civil surface.
    /// </summary>
    StaticCopy      = 0x4,
    /// <summary>
    /// The surface has not been transformed.
    /// </summary>
    Skip            = 0x8,
}
