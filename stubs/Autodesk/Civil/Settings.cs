// Stand-in for the Autodesk host API (Autodesk.Civil.Settings): only the members this project calls.
namespace Autodesk.Civil.Settings
{
    public class SettingsRoot { public SettingsDrawing DrawingSettings { get; } = new(); }

    public class SettingsDrawing
    {
        public SettingsObjectLayers ObjectLayerSettings { get; } = new();
        public SettingsAbbreviation AbbreviationsSettings { get; } = new();
    }

    public class SettingsObjectLayers
    {
        private readonly Dictionary<SettingsObjectLayerType, SettingsObjectLayer> layers = [];
        /// <summary>
        /// An unset type gets a new setting on layer "0" with no modifier, and later calls return
        /// that same setting. Civil 3D returns the drawing's configured object layer setting.
        /// </summary>
        public SettingsObjectLayer GetObjectLayerSetting(SettingsObjectLayerType type) =>
            layers.TryGetValue(type, out var layer) ? layer : layers[type] = new SettingsObjectLayer();
    }

    public class SettingsObjectLayer
    {
        public ObjectLayerModifierType Modifier { get; set; }
        public string ModifierValue { get; set; } = "";
        public string LayerName { get; set; } = "0";
    }

    public enum ObjectLayerModifierType { None, Prefix, Suffix }

    public enum SettingsObjectLayerType { Alignment, ProfileView, Profile, SampleLine, AlignmentLabeling, ProfileLabeling }

    public class SettingsAbbreviation
    {
        public SettingsAbbreviationAlignment AlignmentGeoPointText { get; } = new();
        public SettingsAbbreviationProfile Profile { get; } = new();
    }

    // The abbreviation texts are the names of the types ("Horizontal" | "Terminate" gives "HorizontalTerminate").
    public class SettingsAbbreviationAlignment
    {
        public string GetAlignmentAbbreviation(AbbreviationAlignmentType type) => Enum.IsDefined(type) ? type.ToString()
            : $"{AbbreviationAlignmentType.Horizontal}{type & ~AbbreviationAlignmentType.Horizontal}";
    }

    public class SettingsAbbreviationProfile
    {
        public string GetProfileAbbreviation(AbbreviationProfileType type) => type.ToString();
    }

    [Flags]
    public enum AbbreviationAlignmentType
    {
        Horizontal = 0x400D000, End = 0x52, Return = 0x53, PCC = 0x54, Point = 0x7A, Terminate = 0x7B,
        HorizontalPCCPoint = 67162197, HorizontalPRC = 67162198, HorizontalPRCPoint = 67162199, HorizontalPRT = 67162200,
        HorizontalPRTPoint = 67162201, HorizontalSpiralTangent = 67162202, HorizontalSpiralTangentNoInflectionPoint = 67162203,
        HorizontalTangentSpiralNoInflectionPoint = 67162204
    }

    public enum AbbreviationProfileType { GradeBreak = 67173888 }
}
