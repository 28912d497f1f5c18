/*
 * Gives one static point of access to the transformation mode and to the user settings that
 * control a transform run. Several flags depend on the mode: event-point location and alignment
 * geometry adjustment apply only to a projection transform, and keeping the transformed alignment
 * also requires geometry adjustment to be on.
 */
namespace BelretecCoordinateTransformation;

public static class CTSettings
{
    /// <summary>
    /// Every mode other than Projection counts as vertical.
    /// </summary>
    public static bool IsVerticalTransform => TransformFlag != TransformFlag.Projection;
    public static TransformFlag TransformFlag { get; set; }

    public static bool Transform_UnlockLayers => BelretecCoordinateTransformation.Properties.Settings.Default.Transform_UnlockLayers;

    public static bool Transform_BindXrefs => BelretecCoordinateTransformation.Properties.Settings.Default.Transform_BindExplodeXrefs;

    /// <summary>
    /// Forced to false for vertical transforms, whatever the stored setting says.
    /// </summary>
    public static bool Transform_LocationBaseEventPoints => !IsVerticalTransform && BelretecCoordinateTransformation.Properties.Settings.Default.Transform_LocationBaseEventPoints;

    public static bool Transform_UnlockCogoPoints => BelretecCoordinateTransformation.Properties.Settings.Default.Transform_UnlockCogoPoints;

    public static bool Transform_CopySurveyData => BelretecCoordinateTransformation.Properties.Settings.Default.Transform_CopySurveyData;

    public static int Transform_VerticalInterpolation => BelretecCoordinateTransformation.Properties.Settings.Default.Transform_VerticalInterpolation;

    public static bool Transform_AdjustAlignmentGeometry => !IsVerticalTransform && BelretecCoordinateTransformation.Properties.Settings.Default.Transform_AdjustAlignmentGeometry;

    /// <summary>
    /// This is true only when the transform is a projection, geometry adjustment is enabled, and
    /// the keep setting is enabled.
    /// </summary>
    public static bool Transform_KeepTransformedAlignment => Transform_AdjustAlignmentGeometry && BelretecCoordinateTransformation.Properties.Settings.Default.Transform_KeepTransformedAlignment;
}
