/*
 * Holds a set of on/off transformation options plus a vertical interpolation mode, and moves them
 * between the persisted application settings, an underscore-joined token string and command-line
 * answers. ReadSettingsString is the single parser: GetSettingByPrompt builds a token string from
 * the user's answers and hands it to it. BuildString and ToJsonFileName turn the current state
 * back into a name. Subclasses change that name by blanking some tokens or adding a leading
 * MoreInfo segment. TimeLogger times a using-scope and writes start and end lines, echoing them to
 * the command line when QAFLAGS is at least 100.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using IxteNor;
using static IxteNor.GeoidElevationTool;
using static BelretecCoordinateTransformation.Properties.Settings;
using Autodesk.AutoCAD.Colors;
using BelretecCoordinateTransformation.Properties;
using System.Runtime.InteropServices;

namespace BelretecCoordinateTransformation
{
    public class CSToolSettings
    {
        bool UnlockLayers = false;
        bool BindXrefs = false;
        bool LocationBaseEventPoints = false;
        bool UnlockCogoPoints = false;
        bool CopySurveyData = false;
        /// <summary>
        /// ReadSettingsString never sets this and BuildString never emits it, so it only travels
        /// through ReadSettings and SetToApplicationSettings.
        /// </summary>
        GeoidElevationTool.VerticalDatumInterpolation VerticalInterpolation = VerticalDatumInterpolation.Bilinear;
        bool AdjustAlignmentGeometry = false;
        bool KeepTransformedAlignment = false;

        /// <summary>
        /// Each token is used three ways: as a parse key in ReadSettingsString, as output of the
        /// matching Str property and as the prompt text in GetSettingByPrompt, so renaming one
        /// changes all three together.
        /// </summary>
        private const string _UnlockLayers = "Layers";
        private const string _BindXrefs = "Xref";
        private const string _UnlockCogoPoints = "Cogo";
        private const string _CopySurveyData = "Survey";
        private const string _AdjustAlignmentGeometry = "Sweeten";
        private const string _KeepTransformedAlignment = "Keep";
        private const string _LocationBaseEventPoints = "Location";

        /// <summary>
        /// Only assigns the Settings.Default properties; no Save call is made here.
        /// </summary>
        public void SetToApplicationSettings()
        {
            var settings = Settings.Default;
            settings.Transform_UnlockLayers = UnlockLayers;
            settings.Transform_BindExplodeXrefs = BindXrefs;
            settings.Transform_LocationBaseEventPoints = LocationBaseEventPoints;
            settings.Transform_UnlockCogoPoints = UnlockCogoPoints;
            settings.Transform_CopySurveyData = CopySurveyData;
            // Stored as its integer value and cast back in ReadSettings, so the enum's numeric
            // values must stay stable for saved settings to round-trip.
            settings.Transform_VerticalInterpolation = (int)VerticalInterpolation;
            settings.Transform_AdjustAlignmentGeometry = AdjustAlignmentGeometry;
            settings.Transform_KeepTransformedAlignment = KeepTransformedAlignment;
        }

        /// <summary>
        /// Called before parsing so any option missing from the string ends up false instead of
        /// keeping an earlier value; the interpolation mode also goes back to Bilinear.
        /// </summary>
        private void ResetAllOptionToFalse()
        {
            UnlockLayers = false;
            BindXrefs = false;
            LocationBaseEventPoints = false;
            UnlockCogoPoints = false;
            CopySurveyData = false;
            VerticalInterpolation = GeoidElevationTool.VerticalDatumInterpolation.Bilinear;
            AdjustAlignmentGeometry = false;
            KeepTransformedAlignment = false;
        }

        public void ReadSettings()
        {
            var settings = Settings.Default;
            UnlockLayers = settings.Transform_UnlockLayers;
            BindXrefs = settings.Transform_BindExplodeXrefs;
            LocationBaseEventPoints = settings.Transform_LocationBaseEventPoints;
            UnlockCogoPoints = settings.Transform_UnlockCogoPoints;
            CopySurveyData = settings.Transform_CopySurveyData;
            VerticalInterpolation = (GeoidElevationTool.VerticalDatumInterpolation)settings.Transform_VerticalInterpolation;
            AdjustAlignmentGeometry = settings.Transform_AdjustAlignmentGeometry;
            KeepTransformedAlignment = settings.Transform_KeepTransformedAlignment;
        }

        /// <summary>
        /// Tokens must match exactly and case-sensitively; unknown tokens are ignored and
        /// RemoveEmptyEntries drops empty pieces. For example, "__Xref_Cogo_foo" sets BindXrefs and
        /// UnlockCogoPoints and leaves all else false. settingsString must not be null.
        /// </summary>
        public void ReadSettingsString(string settingsString)
        {
            ResetAllOptionToFalse();
            var parts = settingsString.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                switch (part)
                {
                    case _UnlockLayers:
                        UnlockLayers = true;
                        break;
                    case _BindXrefs:
                        BindXrefs = true;
                        break;
                    case _UnlockCogoPoints:
                        UnlockCogoPoints = true;
                        break;
                    case _CopySurveyData:
                        CopySurveyData = true;
                        break;
                    case _AdjustAlignmentGeometry:
                        AdjustAlignmentGeometry = true;
                        break;
                    case _KeepTransformedAlignment:
                        KeepTransformedAlignment = true;
                        break;
                    case _LocationBaseEventPoints:
                        LocationBaseEventPoints = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each Str property yields either its token or an empty string; the empty ones leave runs
        /// of underscores that BuildString collapses.
        /// </summary>
        string UnlockLayersStr
        {
            get
            {
                if (UnlockLayers == false) return string.Empty;
                else return _UnlockLayers;
            }
        }

        string BindXrefsStr
        {
            get
            {
                if (BindXrefs == false) return string.Empty;
                else return _BindXrefs;
            }
        }

        string UnlockCogoPointsStr
        {
            get
            {
                if (UnlockCogoPoints == false) return string.Empty;
                else return _UnlockCogoPoints;
            }
        }

        string CopySurveyDataStr
        {
            get
            {
                if (CopySurveyData == false) return string.Empty;
                else return _CopySurveyData;
            }
        }

        /// <summary>
        /// Virtual so the vertical subclasses can blank this token out of the built name.
        /// </summary>
        public virtual string AdjustAlignmentGeometryStr
        {
            get
            {
                if (AdjustAlignmentGeometry == false) return string.Empty;
                else return _AdjustAlignmentGeometry;
            }
        }

        /// <summary>
        /// Optional leading segment of the built name; empty here, filled in by the vertical units
        /// and datum subclasses.
        /// </summary>
        public virtual string MoreInfo => string.Empty;

        public virtual string KeepTransformedAlignmentStr
        {
            get
            {
                // The Keep token is emitted only when AdjustAlignmentGeometry is also on, so
                // parsing "Keep" alone sets the field but BuildString then returns "".
                if (AdjustAlignmentGeometry == false) return string.Empty;
                else if (KeepTransformedAlignment == false) return string.Empty;
                else return _KeepTransformedAlignment;
            }
        }

        public virtual string LocationBaseEventPointsStr
        {
            get
            {
                if (LocationBaseEventPoints == false) return string.Empty;
                else return _LocationBaseEventPoints;
            }
        }

        public string BuildString()
        {
            // With UnlockLayers and CopySurveyData on and MoreInfo empty, this gives
            // "_Layers___Survey____", and the next line reduces it to "Layers_Survey"; with
            // everything off the result is "".
            var ss = string.Format($"{MoreInfo}_{UnlockLayersStr}_{BindXrefsStr}_{UnlockCogoPointsStr}_{CopySurveyDataStr}_{AdjustAlignmentGeometryStr}_{KeepTransformedAlignmentStr}_{LocationBaseEventPointsStr}");
            var retSS = Regex.Replace(ss, "_{2,}", "_").Trim('_');  //Trim the head and tail by '_' since maybe all transformation 
            return retSS;
        }

        /// <summary>
        /// Asks about every option in a fixed order, including Keep even when Sweeten is declined.
        /// A cancelled prompt yields an empty piece that the parser drops, so that option is off.
        /// Any answer other than the accepted forms is passed through as typed, and it matters only
        /// if it equals some token, e.g. typing "Cogo" at the Xref prompt enables UnlockCogoPoints.
        /// </summary>
        public void GetSettingByPrompt()
        {
            var prompt = GetPromptString(_UnlockLayers) + "_";
            prompt += GetPromptString(_BindXrefs) + "_";
            prompt += GetPromptString(_UnlockCogoPoints) + "_";
            prompt += GetPromptString(_CopySurveyData) + "_";
            prompt += GetPromptString(_AdjustAlignmentGeometry) + "_";
            prompt += GetPromptString(_KeepTransformedAlignment) + "_";
            prompt += GetPromptString(_LocationBaseEventPoints);
            ReadSettingsString(prompt);
        }

        /// <summary>
        /// Requires an active document. The prompt reads like "Layers(Layers):". Pressing Enter or
        /// answering "Y", "Yes" or "YES" returns the token, so yes is the default. Lowercase "y" is
        /// returned unchanged and matches no token. A non-OK status returns an empty string.
        /// </summary>
        public static string GetPromptString(string promptMsg)
        {
            var retString = string.Empty;
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            PromptResult pr = ed.GetString(new PromptStringOptions(promptMsg + "(" + promptMsg + "):"));
            if (pr.Status != PromptStatus.OK) return retString;
            retString = pr.StringResult;
            if (string.IsNullOrEmpty(retString)) retString = promptMsg;
            if ((retString == "Y") || (retString == "Yes") || (retString == "YES")) retString = promptMsg;
            return retString;
        }

        /// <summary>
        /// For example "__Layers_Survey.json"; with no options set the name is "__.json".
        /// </summary>
        public string ToJsonFileName => "__" + BuildString() + ".json"; //We should prefix "__" since each transform test option should start with this string
    }

    /// <summary>
    /// Drops the Sweeten, Keep and Location tokens from the built name, though ReadSettingsString
    /// still sets those fields.
    /// </summary>
    public class CSToolSettingsVertical : CSToolSettings
    {
        public override string AdjustAlignmentGeometryStr => string.Empty;

        public override string KeepTransformedAlignmentStr => string.Empty;

        public override string LocationBaseEventPointsStr => string.Empty;
    }

    public class CSToolSettingsVerticalUnits : CSToolSettingsVertical
    {
        public override string MoreInfo
        {
            get
            {
                var selectedStrFromOption = string.Empty;
                // Reads the shared CoordinateTransformation settings, not this instance's fields.
                // With the flag set and UnlockLayers on, BuildString gives
                // "VerticalUnits_USFoot2IFoot_Layers".
                if (CoordinateTransformation.Settings.Transform_USFootToInternationalFoot)
                    selectedStrFromOption = "USFoot2IFoot";
                else
                    selectedStrFromOption = "IFoot2USFoot";
                return "VerticalUnits_" + selectedStrFromOption;
            }
        }
    }

    public class CSToolSettingsVerticalDatum : CSToolSettingsVertical
    {
        public override string MoreInfo
        {
            get
            {
                if (CoordinateTransformation.SourceElevationModel != null && CoordinateTransformation.TargetElevationModel != null)
                {
                    // Uses the shared settings value rather than this instance's
                    // VerticalInterpolation; any stored value other than Bilinear's is labelled
                    // "Inverse".
                    var interpolation = CoordinateTransformation.Settings.Transform_VerticalInterpolation == (int)GeoidElevationTool.VerticalDatumInterpolation.Bilinear ? "Bilinear" : "Inverse";
                    return $"VerticalDatum_{CoordinateTransformation.SourceElevationModel.Name}_{CoordinateTransformation.TargetElevationModel.Name}_{interpolation}";
                }
                else
                {
                    // When either model is missing the name falls back to the bare "VerticalDatum"
                    // prefix after logging.
                    IxteNor.Utils.WriteErrorLine("Get MoreInfo of CSToolSettingsVerticalDatum - SourceElevationModel or TargetElevationModel is null");
                    return "VerticalDatum";
                }
            }
        }

    }

    /// <summary>
    /// Meant for a using block: the constructor logs the start and Dispose logs the elapsed
    /// milliseconds.
    /// </summary>
    public class TimeLogger : IDisposable
    {
        private Stopwatch _stopwatch;
        private string _methodName;

        public TimeLogger(string methodName)
        {
            _methodName = methodName;
            IxteNor.Utils.WriteLine("------ TimeLogger " + _methodName + " starts. ------ " + Environment.NewLine);
            if (AllowPrintCmdLine()) CSTestUtils.WriteLineMessage("------ " + _methodName + " starts.");
            // Started after the start messages are written, so their cost is excluded from the
            // timing.
            _stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Read on every call, so a QAFLAGS change between start and end can echo only one of the
        /// two lines.
        /// </summary>
        private bool AllowPrintCmdLine() => Convert.ToInt16(Application.GetSystemVariable("QAFLAGS")) >= 100;

        public void Dispose()
        {
            _stopwatch.Stop();
            IxteNor.Utils.WriteLine($"------ TimeLogger {_methodName} ends and costs {_stopwatch.ElapsedMilliseconds} milliseconds. ------ {Environment.NewLine}");
            if (AllowPrintCmdLine()) CSTestUtils.WriteLineMessage($"------ {_methodName} ends and costs {_stopwatch.ElapsedMilliseconds} milliseconds.");
        }
    }

}
