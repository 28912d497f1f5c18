/*
 * User-scoped transformation options, each stored under a key equal to its property name.
 * ApplicationSettingsBase gives the attribute default until a value is set. Setters change only
 * the values held by this instance; writing them to the user's configuration file takes a Save
 * call. SettingsWindow reads and writes most of these options, and VerticalUnitsWindow uses the
 * foot-conversion one.
 */
namespace BelretecCoordinateTransformation.Properties
{
    public sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes through Default are
        /// thread-safe; every caller shares this one object, so a value set in one dialog is seen
        /// by the next.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool Transform_UnlockLayers
        {
            // The key string must match the property name exactly; the cast unboxes the stored
            // object, so the stored value must really be a bool.
            get { return (bool)this["Transform_UnlockLayers"]; }
            set { this["Transform_UnlockLayers"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool Transform_BindExplodeXrefs
        {
            get { return (bool)this["Transform_BindExplodeXrefs"]; }
            set { this["Transform_BindExplodeXrefs"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool Transform_LocationBaseEventPoints
        {
            get { return (bool)this["Transform_LocationBaseEventPoints"]; }
            set { this["Transform_LocationBaseEventPoints"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool Transform_UnlockCogoPoints
        {
            get { return (bool)this["Transform_UnlockCogoPoints"]; }
            set { this["Transform_UnlockCogoPoints"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool Transform_CopySurveyData
        {
            get { return (bool)this["Transform_CopySurveyData"]; }
            set { this["Transform_CopySurveyData"] = value; }
        }

        /// <summary>
        /// 0 is VerticalDatumInterpolation.Bilinear and 1 is Inverse, so by default grids are
        /// interpolated bilinearly.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("0")]
        public int Transform_VerticalInterpolation
        {
            get { return (int)this["Transform_VerticalInterpolation"]; }
            set { this["Transform_VerticalInterpolation"] = value; }
        }

        /// <summary>
        /// Unlike the other bool options, this one defaults to True, so alignment geometry is
        /// adjusted unless the user turns it off.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool Transform_AdjustAlignmentGeometry
        {
            get { return (bool)this["Transform_AdjustAlignmentGeometry"]; }
            set { this["Transform_AdjustAlignmentGeometry"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool Transform_KeepTransformedAlignment
        {
            get { return (bool)this["Transform_KeepTransformedAlignment"]; }
            set { this["Transform_KeepTransformedAlignment"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool Transform_USFootToInternationalFoot
        {
            get { return (bool)this["Transform_USFootToInternationalFoot"]; }
            set { this["Transform_USFootToInternationalFoot"] = value; }
        }
    }
}
