/*
 * Reports a coordinate transformation as a waypoint event, but only when an assembly whose name
 * contains "aeccadpmgd" is loaded in the current domain. Track first calls VersionCheck, then
 * builds one AdpWaypoint carrying the transformation kind, the source and target systems, the
 * current transform settings and the per-class counts of results that were not automatic. The
 * waypoint is sent with reached() only after every attribute is added. Any exception is logged and
 * swallowed.
 */
using Autodesk.Civil.Internal;

using System;
using System.Linq;

namespace BelretecCoordinateTransformation
{
    public class AdpDataUtility
    {
        internal static void Track(TransformFlag flag, string sourceCS, string targetCS, TransformResultsCollection resultsCollection)
        {
            // Without the loaded assembly nothing is built or sent.
            if (!VersionCheck())
            {
                return;
            }
            try
            {

                var setting = Properties.Settings.Default;
                AdpWaypoint adpWaypoint = new AdpWaypoint("CIV3D.Transformation");
                // A flag outside the three handled cases leaves this empty, so the attribute is
                // still added with an empty value.
                var type = string.Empty;
                switch (flag)
                {
                    case TransformFlag.Projection:
                        {
                            type = "Coordinate";
                        }
                        break;
                    case TransformFlag.VerticalDatum:
                        {
                            type = "VerticalDatum";
                        }
                        break;
                    case TransformFlag.VerticalUnits:
                        {
                            type = "VerticalUnits";
                        }
                        break;
                }
                adpWaypoint.addAttribute("TransformationType", type);
                adpWaypoint.addAttribute("SourceCS", sourceCS);
                adpWaypoint.addAttribute("TargetCS", targetCS);
                // Each setting is recorded through its ToString() form.
                adpWaypoint.addAttribute("BindAndExplodeXrefs", setting.Transform_BindExplodeXrefs.ToString());
                adpWaypoint.addAttribute("UnlockLayers", setting.Transform_UnlockLayers.ToString());
                adpWaypoint.addAttribute("UnlockCogoPoints", setting.Transform_UnlockCogoPoints.ToString());
                adpWaypoint.addAttribute("CopySurveyData", setting.Transform_CopySurveyData.ToString());
                adpWaypoint.addAttribute("AdjustAlignmentGeometry", setting.Transform_AdjustAlignmentGeometry.ToString());
                adpWaypoint.addAttribute("KeepTransformedAlignment", setting.Transform_KeepTransformedAlignment.ToString());
                adpWaypoint.addAttribute("MaintainLocationOfAlignmentEventPoints", setting.Transform_LocationBaseEventPoints.ToString());
                foreach (var item in resultsCollection)
                {
                    // Automatic entries are left out; for a class "Surface" with Pass 3 and Fail 1
                    // this adds "TransformationResultsSurface" = "3:1".
                    if (!item.Automatic)
                    {
                        adpWaypoint.addAttribute($"TransformationResults{item.ClassName}", $"{item.Pass}:{item.Fail}");
                    }
                }
                // Sent last, so it carries every attribute added above.
                adpWaypoint.reached();
            }
            catch (Exception ex)
            {
                // Errors are written out and not rethrown, so a tracking failure never reaches the
                // caller.
                IxteNor.Utils.WriteLine(ex.Message);
            }
        }

        public static bool VersionCheck()
        {
            // Names are lowercased, so the match ignores case.
            var names = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.FullName.ToLower());
            return names.Any(name => name.Contains("aeccadpmgd"));
        }
    }
}
