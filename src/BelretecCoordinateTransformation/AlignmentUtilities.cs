using System.Reflection;
using IxteNor;
using BelretecCoordinateTransformation.Civil;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace BelretecCoordinateTransformation;

/// <summary>
/// All members are static. The only state is the cached test-host flag and the cached
/// CopyToSameSite lookup, and their lazy initialization has no locking.
/// </summary>
public class AlignmentUtilities
{
    /// <summary>
    /// Routes through Utils.WriteLine, so it writes to the same output as the direct
    /// Utils.WriteLine calls elsewhere in this class.
    /// </summary>
    internal static void WriteLog(string str)
    {
        Utils.WriteLine(str);
    }

    /// <summary>
    /// Tri-state cache: null until the first GetDateString call decides it, then fixed for the rest
    /// of the process. A test assembly loaded after that first call does not change the answer.
    /// </summary>
    private static bool? IsUnitTestEnvironment = null;

    /// <summary>
    /// Returns the current local date as eight digits in yyyyMMdd form. When running as a unit test
    /// inside the console host it uses a fixed date instead, so the string is identical on every
    /// run.
    /// </summary>
    internal static string GetDateString()
    {
        if (!IsUnitTestEnvironment.HasValue)
        {
            // Environment.ProcessPath can be null, and the null-conditional chain carries that
            // through. Lower-casing makes the suffix match case-insensitive, so a path ending in
            // AcCoreConsole.EXE still matches.
            var processPath = Environment.ProcessPath?.ToLower();
            // Comparing the nullable result with true maps a null path to false instead of
            // throwing.
            var isAccoreConsole = processPath?.EndsWith("accoreconsole.exe") == true;
            // Both conditions must hold. The console host alone, or the test assembly loaded in
            // some other host, leaves the flag false.
            IsUnitTestEnvironment = isAccoreConsole && IsAssemblyLoaded("BelretecCoordinateTransformationTest");
            // Logged once, at the moment the cache is filled.
            Utils.WriteLine($"IsUnitTestEnvironment={IsUnitTestEnvironment.Value}");
        }

        // DateTime.Now is local time, so the string follows the machine's time zone.
        var date = DateTime.Now;
        if (IsUnitTestEnvironment.Value)
        {
            date = new DateTime(1970, 1, 1);
        }

        // yyyy pads to four digits and MM and dd to two, so the result is always eight digits.
        return date.ToString("yyyyMMdd");
    }

    /// <summary>
    /// Matches only simple assembly names, ignoring case, among assemblies already loaded into the
    /// current AppDomain. It never loads anything, so an assembly that is referenced but not yet
    /// loaded reports false.
    /// </summary>
    public static bool IsAssemblyLoaded(string assemblyName)
    {
        return AppDomain.CurrentDomain.GetAssemblies()
            .Any(a => a.GetName().Name.Equals(assemblyName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Builds a snapshot of one alignment entity in three parts: stations for curve entities;
    /// listArcRadiusAndSpiralLen, with radii and spiral lengths in a fixed per-type order; and
    /// NameA/B/C with PointA/B/C for the points its constraints hold. Unrecognized Constraint1 or
    /// Constraint2 values and unknown entity types throw ArgumentOutOfRangeException. Four
    /// composite types are only logged and returned without values or points.
    /// </summary>
    public static AlignmentEntityInfo GetAlignmentEntityInfo(AlignmentEntity ent, int index)
    {
        // Constraint1 drives both the label built below and the Line case.
        var cons1 = ent.Constraint1;
        var alEntInfo = new AlignmentEntityInfo { Index = index, Type = ent.EntityType };
        // Type.ToString() yields the namespace-qualified name; splitting on dots and taking the
        // last piece keeps the simple class name. Example: an AlignmentArc whose Constraint1 is
        // BothHold gets SubEntName "BothHold AlignmentArc".
        var typeNameParts = ent.GetType().ToString()!.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
        alEntInfo.SubEntName = cons1 + " " + typeNameParts[typeNameParts.Length - 1];
        // Only AlignmentCurve instances get stations. For any other entity, StartStation and
        // EndStation keep whatever AlignmentEntityInfo initializes them to.
        if (ent is AlignmentCurve alignCurveStationRange)
        {
            // Each station getter has its own try, so a throwing StartStation still lets
            // EndStation be read. A failed read leaves the field at its initial value and logs
            // nothing.
            try
            {
                alEntInfo.StartStation = alignCurveStationRange.StartStation;
            }
            catch
            {
            }

            try
            {
                alEntInfo.EndStation = alignCurveStationRange.EndStation;
            }
            catch
            {
            }
        }

        // Each branch re-checks the runtime class with a pattern match. If EntityType and the
        // actual class disagree, that branch records nothing and falls through to break.
        switch (ent.EntityType)
        {
            case AlignmentEntityType.Line:
                if (ent is AlignmentLine alLine)
                {
                    // For lines the held points follow Constraint1. PassThruNone records none,
                    // PI1Hold records the first pass-through point, PI2Hold the second, and
                    // BothHold both; any other value throws.
                    switch (cons1)
                    {
                        case AlignmentEntityConstraintType.PassThruNone:
                            break;
                        // The stored names double as property names: SetConstraints later looks
                        // them up on the entity's class and silently skips a name that has no
                        // matching property.
                        case AlignmentEntityConstraintType.BothHold:
                            alEntInfo.NameA = "PassThroughPoint1";
                            alEntInfo.PointA = alLine.PassThroughPoint1();
                            alEntInfo.NameB = "PassThroughPoint2";
                            alEntInfo.PointB = alLine.PassThroughPoint2();
                            break;
                        case AlignmentEntityConstraintType.PI1Hold:
                            alEntInfo.NameA = "PassThroughPoint1";
                            alEntInfo.PointA = alLine.PassThroughPoint1();
                            break;
                        case AlignmentEntityConstraintType.PI2Hold:
                            alEntInfo.NameA = "PassThroughPoint2";
                            alEntInfo.PointA = alLine.PassThroughPoint2();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                break;
            case AlignmentEntityType.Arc:
                if (ent is AlignmentArc alArc)
                {
                    // The radius becomes element 0 of the list, which is exactly the element the
                    // Arc branch of SetFloatOrFreeArcRadiusAndSpiralLen reads back.
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alArc.Radius);
                    // Arc points follow Constraint2, not Constraint1. The first three cases record
                    // no point, CenterHold records the center and first pass-through point, and
                    // RadiusHold records only the center. The sweep cases record one pass-through
                    // point, PI3Hold records all three, and other values throw.
                    switch (alArc.Constraint2)
                    {
                        case AlignmentArcConstraintType.CenterRadiusHold:
                            break;
                        case AlignmentArcConstraintType.CenterSweepHold:
                            break;
                        case AlignmentArcConstraintType.PI3RadiusEndsHold:
                            break;
                        case AlignmentArcConstraintType.CenterHold:
                            alEntInfo.NameA = "CenterPoint";
                            alEntInfo.PointA = alArc.CenterPoint;
                            alEntInfo.NameB = "PassThroughPoint1";
                            alEntInfo.PointB = alArc.PassThroughPoint1();
                            break;
                        case AlignmentArcConstraintType.RadiusHold:
                            alEntInfo.NameA = "CenterPoint";
                            alEntInfo.PointA = alArc.CenterPoint;
                            break;
                        case AlignmentArcConstraintType.SweepEndsHold:
                            // The name is assigned before the point is read. If
                            // PassThroughPoint1() throws, the name stays set while PointA keeps
                            // its earlier value; the exception is only logged and the method
                            // carries on.
                            try
                            {
                                alEntInfo.NameA = "PassThroughPoint1";
                                alEntInfo.PointA = alArc.PassThroughPoint1();
                            }
                            catch (Exception ex)
                            {
                                // The log line is the Constraint2 name followed directly by the
                                // exception message, with no separator.
                                Utils.WriteLine($"{alArc.Constraint2}{ex.Message}");
                            }

                            break;
                        case AlignmentArcConstraintType.SweepEnd1Hold:
                        case AlignmentArcConstraintType.SweepEnd2Hold:
                        case AlignmentArcConstraintType.SweepHold:
                            // Same guarded pattern as the case above, but these three constraints
                            // record the third pass-through point.
                            try
                            {
                                alEntInfo.NameA = "PassThroughPoint3";
                                alEntInfo.PointA = alArc.PassThroughPoint3();
                            }
                            catch (Exception ex)
                            {
                                Utils.WriteLine($"{alArc.Constraint2}{ex.Message}");
                            }

                            break;
                        // Unlike the sweep cases, these three calls are not guarded, so an
                        // exception here propagates out of GetAlignmentEntityInfo.
                        case AlignmentArcConstraintType.PI3Hold:
                            alEntInfo.NameA = "PassThroughPoint1";
                            alEntInfo.NameB = "PassThroughPoint2";
                            alEntInfo.NameC = "PassThroughPoint3";
                            alEntInfo.PointA = alArc.PassThroughPoint1();
                            alEntInfo.PointB = alArc.PassThroughPoint2();
                            alEntInfo.PointC = alArc.PassThroughPoint3();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                break;
            case AlignmentEntityType.Spiral:
                if (ent is AlignmentSpiral alSpiral)
                {
                    // A single spiral contributes only its length, at index 0.
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alSpiral.Length);
                }

                break;
            case AlignmentEntityType.SpiralCurveSpiral:
            case AlignmentEntityType.SpiralCurve:
            case AlignmentEntityType.CurveSpiral:
                // One AlignmentSCS class backs all three entity types, and EntityType decides
                // which values are listed. SpiralCurveSpiral gives [SpiralIn length, Arc radius,
                // SpiralOut length], SpiralCurve the first two and CurveSpiral the last two; the
                // writer reads them back by these same positions.
                if (ent is AlignmentSCS alignmentSCS)
                {
                    if (ent.EntityType == AlignmentEntityType.SpiralCurveSpiral)
                    {
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCS.SpiralIn.Length);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCS.Arc.Radius);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCS.SpiralOut.Length);
                    }
                    else if (ent.EntityType == AlignmentEntityType.SpiralCurve)
                    {
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCS.SpiralIn.Length);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCS.Arc.Radius);
                    }
                    else if (ent.EntityType == AlignmentEntityType.CurveSpiral)
                    {
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCS.Arc.Radius);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCS.SpiralOut.Length);
                    }

                    // Only the pass-through and endpoints-PI-arc constraints record a point,
                    // stored as the dotted path Arc.PassThroughPoint3 that SetSingleConstraint
                    // resolves by first reading the Arc property. The other listed values record
                    // nothing, and unlisted ones throw.
                    switch (alignmentSCS.Constraint2)
                    {
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2HoldArcRadiusHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2HoldArcStartHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2HoldArcSweepHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2HoldArcEndHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2HoldTangentsHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2HoldPIArcHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2EndpointsRadiusHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2EndpointsArcStartHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2EndpointsArcSweepHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2EndpointsArcEndHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2EndpointsTangentsHold:
                            break;
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2HoldPassThroughHold:
                        case AlignmentSCSConstraintType.Spiral1HoldSpiral2EndpointsPIArcHold:
                            alEntInfo.NameA = "Arc.PassThroughPoint3";
                            alEntInfo.PointA = alignmentSCS.Arc.PassThroughPoint3();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                break;
            case AlignmentEntityType.SpiralLineSpiral:
            case AlignmentEntityType.SpiralLine:
            case AlignmentEntityType.LineSpiral:
                // STS types list only spiral lengths, never the tangent. SpiralLine gives
                // [SpiralIn], LineSpiral gives [SpiralOut], and SpiralLineSpiral gives [SpiralIn,
                // SpiralOut].
                if (ent is AlignmentSTS alignmentSTS)
                {
                    if (ent.EntityType == AlignmentEntityType.SpiralLine)
                    {
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSTS.SpiralIn.Length);
                    }
                    else if (ent.EntityType == AlignmentEntityType.LineSpiral)
                    {
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSTS.SpiralOut.Length);
                    }
                    else if (ent.EntityType == AlignmentEntityType.SpiralLineSpiral)
                    {
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSTS.SpiralIn.Length);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSTS.SpiralOut.Length);
                    }

                    switch (alignmentSTS.Constraint2)
                    {
                        case AlignmentSTSConstraintType.BeginHoldEndHold:
                        case AlignmentSTSConstraintType.BeginPIHoldEndHold:
                        case AlignmentSTSConstraintType.BeginPI1HoldEndHold:
                            break;
                        case AlignmentSTSConstraintType.BeginHoldEndPI2Hold:
                            break;
                        case AlignmentSTSConstraintType.BeginHoldEndPIHold:
                            break;
                        case AlignmentSTSConstraintType.BeginPI1HoldEndPIHold:
                        case AlignmentSTSConstraintType.BeginHoldEndPI1Hold:
                            // A point is recorded only for the two one-sided types, each taking a
                            // different end of the tangent. SpiralLineSpiral records no point
                            // under these constraints.
                            if (ent.EntityType == AlignmentEntityType.LineSpiral)
                            {
                                alEntInfo.NameA = "Tangent.PassThroughPoint1";
                                alEntInfo.PointA = alignmentSTS.Tangent.PassThroughPoint1();
                            }
                            else if (ent.EntityType == AlignmentEntityType.SpiralLine)
                            {
                                alEntInfo.NameA = "Tangent.PassThroughPoint2";
                                alEntInfo.PointA = alignmentSTS.Tangent.PassThroughPoint2();
                            }

                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                break;
            case AlignmentEntityType.SpiralSpiralCurveSpiralSpiral:
            case AlignmentEntityType.SpiralSpiralCurve:
            case AlignmentEntityType.CurveSpiralSpiral:
                // Same positional scheme: the full type gives five values [Spiral1, Spiral2, Arc
                // radius, Spiral3, Spiral4]. SpiralSpiralCurve gives the first three and
                // CurveSpiralSpiral the last three.
                if (ent is AlignmentSSCSS alignmentSSCSS)
                {
                    if (ent.EntityType == AlignmentEntityType.SpiralSpiralCurveSpiralSpiral)
                    {
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Spiral1.Length);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Spiral2.Length);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Arc.Radius);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Spiral3.Length);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Spiral4.Length);
                    }
                    else if (ent.EntityType == AlignmentEntityType.SpiralSpiralCurve)
                    {
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Spiral1.Length);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Spiral2.Length);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Arc.Radius);
                    }
                    else if (ent.EntityType == AlignmentEntityType.CurveSpiralSpiral)
                    {
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Arc.Radius);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Spiral3.Length);
                        alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSSCSS.Spiral4.Length);
                    }

                    switch (alignmentSSCSS.Constraint2)
                    {
                        case AlignmentSSCSSConstraintType.ArcHoldSpiralsHold:
                            break;
                        case AlignmentSSCSSConstraintType.ArcStartPI2Hold:
                            // ArcStartPI2Hold takes the arc's first pass-through point for
                            // CurveSpiralSpiral and its second for SpiralSpiralCurve. The
                            // five-part type records no point.
                            if (ent.EntityType == AlignmentEntityType.CurveSpiralSpiral)
                            {
                                alEntInfo.NameA = "Arc.PassThroughPoint1";
                                alEntInfo.PointA = alignmentSSCSS.Arc.PassThroughPoint1();
                            }
                            else if (ent.EntityType == AlignmentEntityType.SpiralSpiralCurve)
                            {
                                alEntInfo.NameA = "Arc.PassThroughPoint2";
                                alEntInfo.PointA = alignmentSSCSS.Arc.PassThroughPoint2();
                            }

                            break;
                        // Both points are dotted Arc paths. SetConstraints follows a dotted path
                        // only for NameA and looks up NameB as a plain property name.
                        case AlignmentSSCSSConstraintType.ArcStartPI1ArcEndPI2:
                            alEntInfo.NameA = "Arc.PassThroughPoint1";
                            alEntInfo.PointA = alignmentSSCSS.Arc.PassThroughPoint1();
                            alEntInfo.NameB = "Arc.PassThroughPoint2";
                            alEntInfo.PointB = alignmentSSCSS.Arc.PassThroughPoint2();
                            break;
                        case AlignmentSSCSSConstraintType.ArcStartPI1Hold:
                            alEntInfo.NameA = "Arc.PassThroughPoint1";
                            alEntInfo.PointA = alignmentSSCSS.Arc.PassThroughPoint1();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                break;
            case AlignmentEntityType.SpiralCurveSpiralCurveSpiral:
                if (ent is AlignmentSCSCS alignmentSCSCS)
                {
                    // Five values in alternating order: Spiral1 length, Arc1 radius, Spiral2
                    // length, Arc2 radius, Spiral3 length.
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSCS.Spiral1.Length);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSCS.Arc1.Radius);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSCS.Spiral2.Length);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSCS.Arc2.Radius);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSCS.Spiral3.Length);

                    // Of the many constraint combinations, only two pairs record a point: one pair
                    // records Arc1's first pass-through point, the other Arc2's. Every other
                    // listed value records nothing, and unlisted values throw.
                    switch (alignmentSCSCS.Constraint2)
                    {
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2HoldSpiral3Hold:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2HoldSpiral3Hold2:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1RadiiArcs2HoldSpiral2HoldArcs2HoldSpiral3Hold:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2RadiiSpiral3Hold:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1GreaterThenArcs2HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3Hold:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1GreaterThenArcs2HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3Hold2:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1RadiiArcs2HoldSpiral2HoldArcs2RadiiSpiral3Hold:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2GreaterThenArcs1HoldSpiral3HoldArcs1LessThenArcs2:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1RadiiArcs2HoldSpiral2HoldArcs2GreaterThenArcs1HoldSpiral3HoldArcs1LessThenArcs2:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2RadiiSpiral3HoldArcs1LessThenArcs2:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2Spiral4Hold:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1RadiiArcs2HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2Spiral4Hold:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1RadiiArcs2Spiral4Hold:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1RadiiArcs2HoldSpiral4Hold:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2RadiiSpiral3HoldArcs1GreaterThenArcs2:
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2Spiral4Hold2:
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2GreaterThenArcs1HoldSpiral3HoldArcs1LessThenArcs2Spiral4Hold:
                            alEntInfo.NameA = "Arc1.PassThroughPoint1";
                            alEntInfo.PointA = alignmentSCSCS.Arc1.PassThroughPoint1();
                            break;
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1HoldSpiral2HoldArcs2GreaterThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2:
                        case AlignmentSCSCSConstraintType.Spiral1HoldArcs1RadiiArcs2HoldSpiral2HoldArcs2GreaterThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2:
                            alEntInfo.NameA = "Arc2.PassThroughPoint1";
                            alEntInfo.PointA = alignmentSCSCS.Arc2.PassThroughPoint1();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                break;
            case AlignmentEntityType.SpiralCurveSpiralSpiralCurveSpiral:
                if (ent is AlignmentSCSSCS alignmentSCSSCS)
                {
                    // Six values: Spiral1, Arc1 radius, Spiral2, Spiral3, Arc2 radius, Spiral4. No
                    // constraint is inspected and no point is recorded for this type.
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSSCS.Spiral1.Length);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSSCS.Arc1.Radius);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSSCS.Spiral2.Length);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSSCS.Spiral3.Length);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSSCS.Arc2.Radius);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentSCSSCS.Spiral4.Length);
                }

                break;
            case AlignmentEntityType.CurveLineCurve:
                if (ent is AlignmentCTC alignmentCTC)
                {
                    // Only the two arc radii are listed; the connecting line contributes nothing.
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentCTC.Arc1.Radius);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentCTC.Arc2.Radius);
                }

                break;
            case AlignmentEntityType.CurveReverseCurve:
                if (ent is AlignmentCRC alignmentCRC)
                {
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentCRC.Arc1.Radius);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentCRC.Arc2.Radius);
                }

                break;
            case AlignmentEntityType.CurveCurveReverseCurve:
                if (ent is AlignmentCCRC alignmentCCRC)
                {
                    // Three radii, in the order Arc1, Arc2, Arc3.
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentCCRC.Arc1.Radius);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentCCRC.Arc2.Radius);
                    alEntInfo.listArcRadiusAndSpiralLen.Add(alignmentCCRC.Arc3.Radius);
                }

                break;
            // These types are logged with their runtime class and returned with no values added
            // and no points set. The writer also logs and drops them, so neither method changes
            // them.
            case AlignmentEntityType.MultipleSegments:
            case AlignmentEntityType.SpiralSpiral:
            case AlignmentEntityType.CurveCurve:
            case AlignmentEntityType.CurveCurveCurve:
                Utils.WriteLine($"GetAlignmentEntityInfo missing handling element {ent.GetType()} {ent.EntityType}\n");
                break;
            // Any EntityType not named above is logged and then rejected with an exception, so the
            // caller gets no snapshot for it.
            default:
                Utils.WriteLine($"GetAlignmentEntityInfo missing handling element {ent.GetType()} {ent.EntityType}\n");
                throw new ArgumentOutOfRangeException();
        }

        return alEntInfo;
    }

    /// <summary>
    /// Writes one double on one sub-entity of a composite entity through reflection.
    /// getArcOrSpiralProperty reads the sub-entity, such as SpiralIn, from
    /// alignment.Entities[alignmentEntityIndex], and getDoubleProperty reads or writes its Length
    /// or Radius. Returns true only when the value read back equals the target; false covers no
    /// change needed, a write that did not stick, and any exception, including a null PropertyInfo
    /// or an unboxed null. Callers in this class ignore the return and rely on setOK.
    /// </summary>
    public static bool SetAlignmentArcRadiusOrSpiralLen(Alignment alignment, int alignmentEntityIndex,
        PropertyInfo getArcOrSpiralProperty, PropertyInfo getDoubleProperty,
        double targetDoubleValue, string? alignEntSegmentTypeName, AlignmentEntityAdjustParameter alignmentAdjustParameter)
    {
        try
        {
            var alignMentEnt = alignment.Entities[alignmentEntityIndex];

            var objAlignEnt = getArcOrSpiralProperty.GetValue(alignMentEnt);
            // The unboxing cast requires the property to hold a double; any other type throws
            // InvalidCastException, which the catch below handles.
            var alignReadValue = (double)getDoubleProperty.GetValue(objAlignEnt)!;

            // Equal values add no record and return false, so false alone does not mean the write
            // failed.
            if (alignReadValue.NotEqual(targetDoubleValue))
            {
                var alignmentEntitySegmentSetValue = new AlignmentEntitySegmentSetValue();
                // The record is added with setOK false before the write. A write that throws
                // therefore still leaves an entry showing the attempted change as failed.
                alignmentAdjustParameter.alignmentEntitySegmentSetValues.Add(alignmentEntitySegmentSetValue);
                alignmentEntitySegmentSetValue.segmentType = alignEntSegmentTypeName;
                alignmentEntitySegmentSetValue.orgValue = alignReadValue;
                alignmentEntitySegmentSetValue.newValue = targetDoubleValue;
                alignmentEntitySegmentSetValue.setOK = false;
                getDoubleProperty.SetValue(objAlignEnt, targetDoubleValue);
                // The check looks the entity up in the alignment's collection again instead of
                // reusing objAlignEnt, so it sees the value as the alignment reports it. Example:
                // asking for 50 and reading back 60 leaves setOK false and returns false.
                var entityAfterSet = alignment.Entities[alignmentEntityIndex];

                var subEntityAfterSet = getArcOrSpiralProperty.GetValue(entityAfterSet);
                var valueAfterSet = (double)getDoubleProperty.GetValue(subEntityAfterSet)!;
                if (!valueAfterSet.NotEqual(targetDoubleValue))
                {
                    alignmentEntitySegmentSetValue.setOK = true;
                    // This is the only path that reports success.
                    return true;
                }
                return false;
            }
        }
        catch (Exception exeption)
        {
            Utils.WriteLine("SetAlignmentArcRadiusOrSpiralLen " + exeption.Message);
            return false;
        }
        return false;
    }

    /// <summary>
    /// Writes the radii and spiral lengths from GetAlignmentEntityInfo back onto the entity at
    /// alignmentEntityIndex, reading entInfo.listArcRadiusAndSpiralLen strictly by position, so
    /// entInfo must describe an entity of the same EntityType. Example: for CurveSpiral, index 0
    /// becomes Arc Radius and index 1 SpiralOut Length. A shorter list throws when indexed, and
    /// nothing here catches it. One AlignmentEntityAdjustParameter per entity is appended to
    /// alignmentAdjustParameters.
    /// </summary>
    public static void SetFloatOrFreeArcRadiusAndSpiralLen(Alignment alignment, int alignmentEntityIndex,
        AlignmentEntityInfo entInfo, List<AlignmentEntityAdjustParameter> alignmentAdjustParameters)
    {
        var alignMentEnt = alignment.Entities[alignmentEntityIndex];
        var c1 = alignMentEnt.Constraint1;
        // 以下这些曲线应该暂时不做修改
        if (c1 == AlignmentEntityConstraintType.BothHold)
        {
            // Returning before the parameter is created means BothHold entities leave no entry in
            // alignmentAdjustParameters, whatever their type.
            return;
        }

        // Starts true and is cleared only for Line and the unhandled types. Every other entity
        // keeps its parameter even when no value differed and its list of set values stays empty.
        var keepAdjustParameter = true;
        var alignmentAdjustParameter = new AlignmentEntityAdjustParameter();
        // Added to the caller's list at once and removed at the end if not kept. The default
        // branch throws before that removal, so an unknown type leaves its parameter in the list.
        alignmentAdjustParameters.Add(alignmentAdjustParameter);
        alignmentAdjustParameter.constraintType = c1;
        alignmentAdjustParameter.alignmentEntityType = alignMentEnt.EntityType;
        // Same guarded station reads as in GetAlignmentEntityInfo; a throwing getter leaves the
        // parameter's station at its initial value.
        if (alignMentEnt is AlignmentCurve alCurve)
        {
            try
            {
                alignmentAdjustParameter.StartStation = alCurve.StartStation;
            }
            catch
            {
            }

            try
            {
                alignmentAdjustParameter.EndStation = alCurve.EndStation;
            }
            catch
            {
            }
        }

        switch (alignMentEnt.EntityType)
        {
            // Lines carry no radius or length, so nothing is written and the parameter is
            // discarded.
            case AlignmentEntityType.Line:
                if (alignMentEnt is AlignmentLine alLine)
                {
                    keepAdjustParameter = false;
                }

                break;
            case AlignmentEntityType.Arc:
                if (alignMentEnt is AlignmentArc alignmentEnt)
                {
                    var radius = alignmentEnt.Radius;
                    // Reads element 0, so an empty list throws here.
                    var newradius = entInfo.listArcRadiusAndSpiralLen[0];
                    if (radius.NotEqual(newradius))
                    {
                        var alignmentEntitySegmentSetValue = new AlignmentEntitySegmentSetValue();
                        alignmentAdjustParameter.alignmentEntitySegmentSetValues.Add(alignmentEntitySegmentSetValue);
                        alignmentEntitySegmentSetValue.segmentType = "Arc Radius";
                        alignmentEntitySegmentSetValue.orgValue = radius;
                        alignmentEntitySegmentSetValue.newValue = newradius;
                        // setOK starts true here and turns false if the read-back differs or the
                        // setter throws. The helper works the other way round, starting false and
                        // turning true on success; both end with the same meaning.
                        alignmentEntitySegmentSetValue.setOK = true;
                        try
                        {
                            // A simple arc exposes Radius directly, so no reflection is needed.
                            // The result is checked by reading the same property back.
                            alignmentEnt.Radius = newradius;
                            if (alignmentEnt.Radius.NotEqual(newradius))
                            {
                                alignmentEntitySegmentSetValue.setOK = false;
                            }
                        }
                        catch
                        {
                            alignmentEntitySegmentSetValue.setOK = false;
                        }
                    }
                }

                break;
            case AlignmentEntityType.Spiral:
                if (alignMentEnt is AlignmentSpiral alignmentSpiral)
                {
                    var spiralLength = alignmentSpiral.Length;
                    var newspiralLength = entInfo.listArcRadiusAndSpiralLen[0];
                    if (spiralLength.NotEqual(newspiralLength))
                    {
                        var alignmentEntitySegmentSetValue = new AlignmentEntitySegmentSetValue();
                        alignmentAdjustParameter.alignmentEntitySegmentSetValues.Add(alignmentEntitySegmentSetValue);
                        alignmentEntitySegmentSetValue.segmentType = "Spiral Length";
                        alignmentEntitySegmentSetValue.orgValue = spiralLength;
                        alignmentEntitySegmentSetValue.newValue = newspiralLength;
                        alignmentEntitySegmentSetValue.setOK = true;

                        try
                        {
                            // Same pattern as the arc: write, read back, and set setOK false on a
                            // mismatch or an exception.
                            alignmentSpiral.Length = newspiralLength;
                            if (alignmentSpiral.Length.NotEqual(newspiralLength))
                            {
                                alignmentEntitySegmentSetValue.setOK = false;
                            }
                        }
                        catch
                        {
                            alignmentEntitySegmentSetValue.setOK = false;
                        }
                    }
                }

                break;
            case AlignmentEntityType.SpiralCurveSpiral:
                // The is-check guards only the runtime class. If it fails, nothing is written but
                // the parameter is still kept.
                if (alignMentEnt is AlignmentSCS)
                {
                    // listTmpIndex walks the list in the order GetAlignmentEntityInfo filled it: 0
                    // SpiralIn length, 1 Arc radius, 2 SpiralOut length.
                    var listTmpIndex = 0;
                    // Each call looks the entity up again in alignment.Entities, so each write
                    // starts from the entity's state after the previous one. The returned flag is
                    // not used; the outcome is kept in the record's setOK.
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCS).GetProperty(nameof(AlignmentSCS.SpiralIn)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"SpiralIn Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCS).GetProperty(nameof(AlignmentSCS.Arc)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCS).GetProperty(nameof(AlignmentSCS.SpiralOut)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"SpiralOut Length",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.SpiralCurve:
                if (alignMentEnt is AlignmentSCS)
                {
                    // SpiralCurve holds two values, the SpiralIn length and then the Arc radius.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCS).GetProperty(nameof(AlignmentSCS.SpiralIn)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"SpiralIn Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCS).GetProperty(nameof(AlignmentSCS.Arc)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc Radius",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.CurveSpiral:
                if (alignMentEnt is AlignmentSCS)
                {
                    // For CurveSpiral the arc comes first: index 0 is the radius and index 1 the
                    // SpiralOut length.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCS).GetProperty(nameof(AlignmentSCS.Arc)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCS).GetProperty(nameof(AlignmentSCS.SpiralOut)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"SpiralOut Length",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.SpiralLine:
                if (alignMentEnt is AlignmentSTS)
                {
                    // SpiralLine has one value, the SpiralIn length; the tangent is never written.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSTS).GetProperty(nameof(AlignmentSTS.SpiralIn)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"SpiralIn Length",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.LineSpiral:
                if (alignMentEnt is AlignmentSTS)
                {
                    // LineSpiral's single value is the SpiralOut length, still at index 0.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSTS).GetProperty(nameof(AlignmentSTS.SpiralOut)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"SpiralOut Length",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.SpiralLineSpiral:
                if (alignMentEnt is AlignmentSTS)
                {
                    // Two values: SpiralIn length, then SpiralOut length.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSTS).GetProperty(nameof(AlignmentSTS.SpiralIn)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"SpiralIn Length",alignmentAdjustParameter);
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSTS).GetProperty(nameof(AlignmentSTS.SpiralOut)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"SpiralOut Length",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.SpiralSpiralCurveSpiralSpiral:
                if (alignMentEnt is AlignmentSSCSS)
                {
                    // Five values: 0 Spiral1, 1 Spiral2, 2 Arc radius, 3 Spiral3, 4 Spiral4.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Spiral1)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral1 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Spiral2)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral2 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Arc)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Spiral3)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral3 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Spiral4)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral4 Length",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.SpiralSpiralCurve:
                if (alignMentEnt is AlignmentSSCSS)
                {
                    // Three values: Spiral1, Spiral2, Arc radius.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Spiral1)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral1 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Spiral2)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral2 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Arc)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc Radius",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.CurveSpiralSpiral:
                if (alignMentEnt is AlignmentSSCSS)
                {
                    // The arc radius comes first, then Spiral3 and Spiral4, matching the
                    // CurveSpiralSpiral snapshot.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Arc)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Spiral3)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral3 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSSCSS).GetProperty(nameof(AlignmentSSCSS.Spiral4)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral4 Length",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.SpiralCurveSpiralCurveSpiral:
                if (alignMentEnt is AlignmentSCSCS)
                {
                    // Five values alternating spiral and arc: Spiral1, Arc1, Spiral2, Arc2,
                    // Spiral3.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSCS).GetProperty(nameof(AlignmentSCSCS.Spiral1)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral1 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSCS).GetProperty(nameof(AlignmentSCSCS.Arc1)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc1 Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSCS).GetProperty(nameof(AlignmentSCSCS.Spiral2)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral2 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSCS).GetProperty(nameof(AlignmentSCSCS.Arc2)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc2 Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSCS).GetProperty(nameof(AlignmentSCSCS.Spiral3)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral3 Length",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.SpiralCurveSpiralSpiralCurveSpiral:
                if (alignMentEnt is AlignmentSCSSCS)
                {
                    // Six values: Spiral1, Arc1, Spiral2, Spiral3, Arc2, Spiral4.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSSCS).GetProperty(nameof(AlignmentSCSSCS.Spiral1)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral1 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSSCS).GetProperty(nameof(AlignmentSCSSCS.Arc1)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc1 Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSSCS).GetProperty(nameof(AlignmentSCSSCS.Spiral2)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral2 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSSCS).GetProperty(nameof(AlignmentSCSSCS.Spiral3)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral3 Length",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSSCS).GetProperty(nameof(AlignmentSCSSCS.Arc2)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc2 Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentSCSSCS).GetProperty(nameof(AlignmentSCSSCS.Spiral4)),
                        typeof(AlignmentSubEntitySpiral).GetProperty(nameof(AlignmentSubEntitySpiral.Length)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Spiral4 Length",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.CurveLineCurve:
                if (alignMentEnt is AlignmentCTC)
                {
                    // Two radii, Arc1 then Arc2; the tangent between them is not touched.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentCTC).GetProperty(nameof(AlignmentCTC.Arc1)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc1 Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentCTC).GetProperty(nameof(AlignmentCTC.Arc2)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc2 Radius",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.CurveReverseCurve:
                if (alignMentEnt is AlignmentCRC)
                {
                    // Same two-radius layout, for a curve followed by a reverse curve.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentCRC).GetProperty(nameof(AlignmentCRC.Arc1)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc1 Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentCRC).GetProperty(nameof(AlignmentCRC.Arc2)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc2 Radius",alignmentAdjustParameter);
                }

                break;
            case AlignmentEntityType.CurveCurveReverseCurve:
                if (alignMentEnt is AlignmentCCRC)
                {
                    // Three radii, in the order Arc1, Arc2, Arc3.
                    var listTmpIndex = 0;
                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentCCRC).GetProperty(nameof(AlignmentCCRC.Arc1)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc1 Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentCCRC).GetProperty(nameof(AlignmentCCRC.Arc2)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc2 Radius",alignmentAdjustParameter);

                    SetAlignmentArcRadiusOrSpiralLen(alignment, alignmentEntityIndex,
                        typeof(AlignmentCCRC).GetProperty(nameof(AlignmentCCRC.Arc3)),
                        typeof(AlignmentSubEntityArc).GetProperty(nameof(AlignmentSubEntityArc.Radius)),
                        entInfo.listArcRadiusAndSpiralLen[listTmpIndex++],"Arc3 Radius",alignmentAdjustParameter);
                }

                break;
            // Logged and dropped. GetAlignmentEntityInfo adds no values for these types, so there
            // is nothing to write back.
            case AlignmentEntityType.MultipleSegments:
            case AlignmentEntityType.SpiralSpiral:
            case AlignmentEntityType.CurveCurve:
            case AlignmentEntityType.CurveCurveCurve:
                Utils.WriteLine($"SetAlignmentArcRadiusOrSpiralLen missing handling element {alignMentEnt.GetType()} {alignMentEnt.EntityType}\n");
                keepAdjustParameter = false;
                break;
            default:
                Utils.WriteLine($"SetAlignmentArcRadiusOrSpiralLen missing handling element {alignMentEnt.GetType()} {alignMentEnt.EntityType}\n");
                keepAdjustParameter = false;
                throw new ArgumentOutOfRangeException();
        }

        // Only removes; entries for written entities stay even when none of their values changed.
        if (!keepAdjustParameter)
        {
            alignmentAdjustParameters.Remove(alignmentAdjustParameter);
        }
    }


    /// <summary>
    /// Writes the recorded constraint points back onto an entity, passing each through Transform()
    /// first. NameA goes through SetSingleConstraint and may be a dotted path such as
    /// Arc.PassThroughPoint3, while NameB and NameC are looked up only as direct property names on
    /// the entity's class. An empty name skips that point, and a name matching no public property
    /// is skipped without a message.
    /// </summary>
    public static void SetConstraints(AlignmentEntity aEnt, AlignmentEntityInfo aei)
    {
        // Uses the runtime class, so properties declared on concrete classes such as AlignmentArc
        // are found, not only those of AlignmentEntity.
        var type = aEnt.GetType();
        SetSingleConstraint(aEnt, aei.NameA, aei.PointA);
        if (aei.NameB != string.Empty)
        {
            var constraints = type.GetProperty(aei.NameB);
            var pointB = aei.PointB.Transform();
            if (constraints != null)
            {
                // PropertyInfo.SetValue throws if the property has no setter or cannot take the
                // transformed point; nothing here catches that.
                constraints.SetValue(aEnt, pointB);
            }
        }

        // NameC is set only by the arc PI3Hold branch of GetAlignmentEntityInfo.
        if (aei.NameC == string.Empty)
        {
            return;
        }

        {
            var constraints = type.GetProperty(aei.NameC);
            var pointC = aei.PointC.Transform();
            if (constraints == null)
            {
                return;
            }

            constraints.SetValue(aEnt, pointC);
        }
    }

    /// <summary>
    /// Sets one point-valued property by name, following at most one dot. A plain name is set on
    /// aEnt itself; a dotted name reads the first segment as a property of aEnt and recurses with
    /// the second segment on the returned object. Example: "Tangent.PassThroughPoint2" reads
    /// aEnt.Tangent, then sets PassThroughPoint2 on it to the transformed point. Segments after the
    /// second are ignored.
    /// </summary>
    public static void SetSingleConstraint(object aEnt, string constraintName, Point2d point)
    {
        var type = aEnt.GetType();
        // An empty name means the snapshot held no point for this slot.
        if (constraintName == string.Empty)
        {
            return;
        }

        if (!constraintName.Contains("."))
        {
            var constraints = type.GetProperty(constraintName);
            // The point is transformed only at this level, and the recursive call passes the
            // untransformed point down, so each point is transformed exactly once.
            var newPoint = point.Transform();
            if (constraints == null)
            {
                return;
            }

            constraints.SetValue(aEnt, newPoint);
        }
        else
        {
            var arrValue = constraintName.Split(new[] { '.' });
            var constraint = type.GetProperty(arrValue[0]);
            if (constraint == null)
            {
                return;
            }

            var newEnt = constraint.GetValue(aEnt);

            SetSingleConstraint(newEnt!, arrValue[1], point);
        }
    }


    /// <summary>
    /// Transforms the elevations of every non-EG profile of the alignment and leaves stations
    /// alone. For each PVI it finds the plan position at the PVI's station on the centerline,
    /// builds a 3D point with the PVI elevation, passes it through Transform(), and keeps only the
    /// resulting Z. Profiles are opened for write in the caller's transaction, so the changes
    /// persist only if the caller commits it. Nothing runs when the view's style cannot be opened
    /// as a ProfileViewStyle.
    /// </summary>
    public static void TransformProfiles(Alignment align, ProfileView profileView, double simpleScale,
        Autodesk.AutoCAD.DatabaseServices.Transaction tr)
    {
        if (tr.GetObject(profileView.StyleId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is not
            ProfileViewStyle profilevStyle)
        {
            return;
        }

        var ve = profilevStyle.GraphStyle.VerticalExaggeration;
        // Each profile id of the alignment is opened for write inside tr.
        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId profId in align.GetProfileIds())
        {
            // Ids that do not open as a Profile are skipped.
            if (tr.GetObject(profId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) is not Profile prof)
            {
                continue;
            }

            // Existing-ground (EG) profiles are skipped and left unmodified.
            if (prof.ProfileType == ProfileType.EG)
            {
                continue;
            }

            // The outer try covers one profile, so a failure there is logged and the loop moves on
            // to the next profile.
            try
            {
                double x = 0;
                double y = 0;
                align.PointLocationNoException(prof.StartingStation, 0, ref x, ref y);
                var pt = new Point3d(x, y, prof.PVIs[0].Elevation).Transform();

                var localElev = pt.Z;
                var elevOld = prof.PVIs[0].Elevation;

                // The loop changes each PVI's Elevation but never adds or removes PVIs.
                foreach (Autodesk.Civil.DatabaseServices.ProfilePVI pvi in prof.PVIs)
                {
                    // The inner try isolates PVIs: a failing lookup or transform is logged and the
                    // remaining PVIs of the same profile are still processed. A profile can
                    // therefore end up partly transformed.
                    try
                    {
                        x = 0;
                        y = 0;
                        // Offset 0 places the point on the alignment itself, so the transform is
                        // sampled along the centerline. Example: a PVI at station 120 with
                        // elevation 35 becomes the point (x, y, 35) at station 120, and the
                        // transformed Z becomes its new elevation.
                        align.PointLocationNoException(pvi.RawStation, 0, ref x, ref y);
                        var pworld = new Point3d(x, y, pvi.Elevation).Transform();

                        // Only Z is kept: a PVI is positioned by station, so the transformed x and
                        // y have nowhere to go.
                        pvi.Elevation = pworld.Z;
                    }
                    catch (Exception exception)
                    {
                        Utils.WriteLine(exception.Message);
                    }
                }
            }

            catch (Exception exception)
            {
                Utils.WriteLine(exception.Message);
            }
        }
    }


    /// <summary>
    /// Copies an alignment into a dedicated site and records the pairing in alignmentsCopyToSite,
    /// with the alignment name as key and the site name as value. newSiteObjId is passed by
    /// reference: a Null id triggers site creation, and a caller that passes the same variable
    /// again reuses that site. A null alignment does nothing.
    /// </summary>
    public static void CopyToNewSite(Alignment align, ref Autodesk.AutoCAD.DatabaseServices.ObjectId newSiteObjId,
        Dictionary<string, string> alignmentsCopyToSite)
    {
        if (align != null)
        {
            if (newSiteObjId == Autodesk.AutoCAD.DatabaseServices.ObjectId.Null)
            {
                // Tries the names CSTransformed-0, CSTransformed-1 and so on, moving on after any
                // exception from Site.Create, for at most 1000 attempts. Example: if the -0 and -1
                // names throw, the third attempt uses CSTransformed-2. If all attempts fail, the
                // id stays Null and the error branch below logs it.
                var siteIndex = 0;
                while (newSiteObjId == Autodesk.AutoCAD.DatabaseServices.ObjectId.Null && siteIndex < 1000)
                {
                    var name = $"CSTransformed-{siteIndex}";
                    siteIndex++;
                    try
                    {
                        newSiteObjId = Site.Create(Autodesk.Civil.ApplicationServices.CivilDocument.GetCivilDocument(align.Database),
                            name);
                    }
                    catch
                    {
                    }
                }
            }

            if (newSiteObjId != Autodesk.AutoCAD.DatabaseServices.ObjectId.Null)
            {
                try
                {
                    // The pairing is recorded only after CopyToSite returns without throwing.
                    align.CopyToSite(newSiteObjId);

                    // The second argument also opens an erased site; the site is read only to get
                    // its name for the dictionary.
                    if (newSiteObjId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, true) is Site newSite)
                    {
                        // Dictionary.Add throws ArgumentException when the alignment name is
                        // already a key, and the catch below logs it. A second alignment with the
                        // same name is therefore copied but not recorded.
                        alignmentsCopyToSite.Add(align.Name, newSite.Name);
                    }
                    else
                    {
                        Utils.WriteLine($"ERROR: Cannot open site.");
                    }
                }
                catch (Exception ex)
                {
                    // The message goes out through WriteLog and then directly; WriteLog forwards
                    // to Utils.WriteLine, so the line appears twice in the same output.
                    var str = "CopyToNewSite throw exception: " + ex.Message;
                    WriteLog(str);
                    Utils.WriteLine(str);
                }
            }
            else
            {
                // Reached when the id was Null on entry and every creation attempt failed.
                Utils.WriteLine($"ERROR: CopyToNewSite new site cannot be created successfully.");
            }
        }
    }

    #region Alignment.CopyToSameSite API support

    /// <summary>
    /// Exact, case-sensitive method name that SupportCopyAlignToSameSite searches for on Alignment.
    /// </summary>
    private static string _copyToSameSiteMethodName = "CopyToSameSite";
    /// <summary>
    /// Null until the first SupportCopyAlignToSameSite call, then holds the cached answer for the
    /// rest of the process.
    /// </summary>
    private static bool? _apiSupportCopyAlignToSameSite = null;

    /// <summary>
    /// Indicates whether Alignment.CopyToSameSite API is available.
    /// </summary>
    internal static bool SupportCopyAlignToSameSite()
    {
        // An earlier call already cached the answer, so the reflection scan runs only once.
        if (_apiSupportCopyAlignToSameSite is not null)
        {
            return _apiSupportCopyAlignToSameSite.Value;
        }

        // GetMethods() with no arguments covers public instance and static methods, inherited ones
        // included, and the first one with a matching name is kept. With several overloads, the
        // choice depends on the order reflection returns them, which is not guaranteed.
        _copyToSameSiteMethodInfo = typeof(Alignment).GetMethods()
            .FirstOrDefault(method =>
                method.Name.Equals(_copyToSameSiteMethodName, StringComparison.Ordinal));

        // Both the MethodInfo and the flag are stored here, so this method must run before
        // CopyToSameSite can do anything.
        _apiSupportCopyAlignToSameSite = _copyToSameSiteMethodInfo is not null;
        return _apiSupportCopyAlignToSameSite.Value;
    }

    /// <summary>
    /// Filled only by SupportCopyAlignToSameSite; while it is null, CopyToSameSite returns without
    /// acting.
    /// </summary>
    private static MethodInfo? _copyToSameSiteMethodInfo = null;

    /// <summary>
    /// Calls Alignment.CopyToSameSite through reflection when it is available.
    /// </summary>
    internal static void CopyToSameSite(Alignment align)
    {
        // Returns silently both for a null alignment and when SupportCopyAlignToSameSite has not
        // found the method, so the caller gets no signal either way.
        if ((align is null) ||
            (_copyToSameSiteMethodInfo is null))
        {
            return;
        }

        try
        {
            // Invoked with no arguments, so this works only for a parameterless method; a mismatch
            // throws TargetParameterCountException. Any return value is discarded. Exceptions from
            // inside the method arrive wrapped in TargetInvocationException, so the logged message
            // is the wrapper's.
            _copyToSameSiteMethodInfo.Invoke(align, null);
        }
        catch (Exception ex)
        {
            Utils.WriteLine($"{nameof(CopyToSameSite)} throw exception: {ex.Message}");
        }
    }

    #endregion
}
