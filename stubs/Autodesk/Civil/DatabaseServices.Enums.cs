// Stand-in for the Autodesk host API (Autodesk.Civil.DatabaseServices): only the members this project calls.
namespace Autodesk.Civil.DatabaseServices
{
    public enum AlignmentEntityType
    {
        Line, Arc, Spiral, SpiralCurveSpiral, SpiralCurve, CurveSpiral, SpiralLineSpiral, SpiralLine, LineSpiral,
        SpiralSpiralCurveSpiralSpiral, SpiralSpiralCurve, CurveSpiralSpiral, SpiralCurveSpiralCurveSpiral,
        SpiralCurveSpiralSpiralCurveSpiral, CurveLineCurve, CurveReverseCurve, CurveCurveReverseCurve, MultipleSegments,
        SpiralSpiral, CurveCurve, CurveCurveCurve
    }

    public enum AlignmentEntityConstraintType { PassThruNone, BothHold, PI1Hold, PI2Hold }

    public enum AlignmentArcConstraintType
    {
        CenterRadiusHold, CenterSweepHold, PI3RadiusEndsHold, CenterHold, RadiusHold, SweepEndsHold, SweepEnd1Hold,
        SweepEnd2Hold, SweepHold, PI3Hold
    }

    public enum AlignmentSCSConstraintType
    {
        Spiral1HoldSpiral2HoldArcRadiusHold, Spiral1HoldSpiral2HoldArcStartHold, Spiral1HoldSpiral2HoldArcSweepHold,
        Spiral1HoldSpiral2HoldArcEndHold, Spiral1HoldSpiral2HoldTangentsHold, Spiral1HoldSpiral2HoldPIArcHold,
        Spiral1HoldSpiral2EndpointsRadiusHold, Spiral1HoldSpiral2EndpointsArcStartHold, Spiral1HoldSpiral2EndpointsArcSweepHold,
        Spiral1HoldSpiral2EndpointsArcEndHold, Spiral1HoldSpiral2EndpointsTangentsHold, Spiral1HoldSpiral2HoldPassThroughHold,
        Spiral1HoldSpiral2EndpointsPIArcHold
    }

    public enum AlignmentSTSConstraintType
    {
        BeginHoldEndHold, BeginPIHoldEndHold, BeginPI1HoldEndHold, BeginHoldEndPI2Hold, BeginHoldEndPIHold,
        BeginPI1HoldEndPIHold, BeginHoldEndPI1Hold
    }

    public enum AlignmentSSCSSConstraintType { ArcHoldSpiralsHold, ArcStartPI2Hold, ArcStartPI1ArcEndPI2, ArcStartPI1Hold }

    public enum AlignmentSCSCSConstraintType
    {
        Spiral1HoldArcs1HoldSpiral2HoldArcs2HoldSpiral3Hold,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2HoldSpiral3Hold2,
        Spiral1HoldArcs1RadiiArcs2HoldSpiral2HoldArcs2HoldSpiral3Hold,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2RadiiSpiral3Hold,
        Spiral1HoldArcs1GreaterThenArcs2HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3Hold,
        Spiral1HoldArcs1GreaterThenArcs2HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3Hold2,
        Spiral1HoldArcs1RadiiArcs2HoldSpiral2HoldArcs2RadiiSpiral3Hold,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2GreaterThenArcs1HoldSpiral3HoldArcs1LessThenArcs2,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2,
        Spiral1HoldArcs1RadiiArcs2HoldSpiral2HoldArcs2GreaterThenArcs1HoldSpiral3HoldArcs1LessThenArcs2,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2RadiiSpiral3HoldArcs1LessThenArcs2,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2Spiral4Hold,
        Spiral1HoldArcs1RadiiArcs2HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2Spiral4Hold,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1RadiiArcs2Spiral4Hold,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1RadiiArcs2HoldSpiral4Hold,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2RadiiSpiral3HoldArcs1GreaterThenArcs2,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2LessThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2Spiral4Hold2,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2GreaterThenArcs1HoldSpiral3HoldArcs1LessThenArcs2Spiral4Hold,
        Spiral1HoldArcs1HoldSpiral2HoldArcs2GreaterThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2,
        Spiral1HoldArcs1RadiiArcs2HoldSpiral2HoldArcs2GreaterThenArcs1HoldSpiral3HoldArcs1GreaterThenArcs2
    }

    public enum AlignmentGeometryPointStationType
    {
        Tangent = 257, EquationIntersection = 258, PointOfCompoundCurvature = 259, PointOfCompoundCurvatureIntersection = 260,
        PointOfCommonCurvature = 261, PointOfCommonCurvatureIntersection = 262, PointOfReverseCurvature = 263,
        PointOfReverseCurvatureIntersection = 264, PointOfTangency = 265, PointOfReverseCurvatureTangencyIntersection = 266,
        TransitionTangency = 267, TransitionTangencyIntersection = 268, PointOfSpiralCurvature = 269,
        PointOfSpiralCurvatureIntersection = 270, PointOfVerticalIntersection = 271, PointOfVerticalTangency = 272,
        EquationVerticalPointOfVerticalCurvature = 279
    }

    [Flags]
    public enum StationTypes { IndividualPassing = 1, Major = 2, Minor = 4 }

    public enum ProfileType { EG, FG }

    public enum ProfileUpdateType { Dynamic, FreeEditing }

    public enum ProfileEntityType { Tangent, Circular, ParabolaSymmetric, ParabolaAsymmetric }

    public enum ProfileEntityConstraintType { None, FixedLength, FixedParameter, Free }

    public enum EntityVerticalConstraintType { None }

    public enum SurfaceBreaklineType { Standard, NonDestructive, Proximity }

    public enum SurfaceBoundaryType { Outer, Hide, Show, DataClip }

    public enum SurfaceSlopeLabelType { OnePoint, TwoPoint }
}
