  using Autodesk.AutoCAD.ApplicationServices;
  using BelretecCoordinateTransformation.Civil;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.AutoCAD.EditorInput;
  using Autodesk.AutoCAD.Runtime;
  using Autodesk.Civil.DatabaseServices;
  using Autodesk.Civil.Settings;
  using Autodesk.Infrastructure.SpatialReferenceMgd;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Drawing;
  using System.Linq;
  using System.Reflection;
  using System.Text;
  using System.Windows;
  using System.Windows.Input;
  using Application = Autodesk.AutoCAD.ApplicationServices.Application;
  using Civil = Autodesk.Civil.ApplicationServices;
  using IxteNor;
  using Microsoft.Win32;
  using Autodesk.AutoCAD.Geometry;
  using BelretecCoordinateTransformation.Resources;
  using Autodesk.Civil.ApplicationServices;

namespace BelretecCoordinateTransformation
{
  public partial class CoordinateTransformation
  {
    internal static readonly string Ellipsoid = "Ellipsoid";

    /// <summary>
    /// Coordinate system codes for the current run. SetTransform loads the transformation from
    /// them, and MakeTransformation writes TargetCs into the drawing's GeoLocationData.
    /// </summary>
    internal static string SourceCs { get; set; } = "";
    internal static string TargetCs { get; set; } = "";
    /// <summary>
    /// The default settings instance; TransformEnts reads Transform_UnlockLayers from it to decide
    /// whether entities on locked or frozen layers are skipped.
    /// </summary>
    internal static Properties.Settings Settings = Properties.Settings.Default;
    public static double GlobalScale = 1;

    /// <summary>
    /// Registered application name for the xdata that SaveTransformInfoToDwg attaches to
    /// GeoLocationData; AddRegAppTableRecord adds it to the RegApp table before the xdata is
    /// written.
    /// </summary>
    internal static readonly string CSToolApplicationName = "BelretecTransformationTools";
    /// <summary>
    /// TIN surface snapshots keyed by surface name and filled by StoreTinSurfaceInfos. It stays
    /// null until ResetGlobalVariables creates it, so StoreTinSurfaceInfos must not run on it
    /// earlier.
    /// </summary>
    internal static Dictionary<string, Civil.TinSurfaceInfo> TinSurfaceInfos;
    /// <summary>
    /// Keyed by COGO point number; each entry holds the report name and original location of the
    /// point.
    /// </summary>
    internal static Dictionary<uint, PointLocation> PointLocations = new Dictionary<uint, PointLocation>();
    /// <summary>
    /// Alignment and profile data captured before the transformation and keyed by alignment name;
    /// RestoreProfilesParameters reads the profile infos back from it afterwards.
    /// </summary>
    internal static  Dictionary<string, AlignmentInfo> AlignmentOldInfos = new Dictionary<string, AlignmentInfo>();
    /// <summary>
    /// Station points of each alignment (PiList) with their original positions.
    /// CollectionPVIsChangeInfoForReport later fills in the new station and location of the same
    /// PointLocation objects.
    /// </summary>
    internal static Dictionary<string, AlignmentLocation> AlignmentLocations = new Dictionary<string, AlignmentLocation>();
    /// <summary>
    /// One entry per alignment collected in MakeTransformation. RestoreProfilesParameters passes
    /// its ProfileAdjustParameters on, and CheckAlignmentsConnectionBroken sets IsAlignmentBroken.
    /// </summary>
    internal static Dictionary<string, AlignmentAndProfileAdjustParameters> AlignmentAdjustParameters = new Dictionary<string, AlignmentAndProfileAdjustParameters>();
    /// <summary>
    /// Keyed by alignment name and profile name joined by a space, while the display name inside
    /// each entry joins them with an HTML line break.
    /// </summary>
    internal static Dictionary<string, AlignmentLocation> ProfileLocations = new Dictionary<string, AlignmentLocation>();
    /// <summary>
    /// Original extents, 3D area and triangle count of each non-empty TIN surface, keyed by surface
    /// name.
    /// </summary>
    internal static Dictionary<string, SurfaceLocation> SurfaceLocations = new Dictionary<string, SurfaceLocation>();
    /// <summary>
    /// The AutoRebuild value each surface had before MakeTransformation switched it on, keyed by
    /// surface object id.
    /// </summary>
    internal static Dictionary<ObjectId, bool> SurfaceRebuild = new Dictionary<ObjectId, bool>();
    internal static Dictionary<string, string> AlignmentsCopyToSite = new Dictionary<string, string>();
    /// <summary>
    /// Maps the ids of entities created during the run back to the entities they were made from;
    /// GetOriginalObjId reads it. It is null until ResetGlobalVariables runs.
    /// </summary>
    internal static Dictionary<ObjectId, ObjectId> ObjIdMapFromCopiedToOriginal;
    internal static ObjectId SiteObjIdForKeptAlignments = ObjectId.Null;
    /// <summary>
    /// Geoid models for vertical datum runs; TransformDrawing requires both of them when the flag
    /// is VerticalDatum.
    /// </summary>
    internal static GeoidModelFile SourceElevationModel { get; set; }
    internal static GeoidModelFile TargetElevationModel { get; set; }
    /// <summary>
    /// The loaded source-to-target transformation; SetTransform sets it to null first, so after a
    /// failed load it stays null.
    /// </summary>
    internal static CoordinateReferenceSystemTransformation Transform { get; set; }
    /// <summary>
    /// Drawing extents captured by TransformEnts before its passes; ResetGlobalVariables empties it
    /// for each run.
    /// </summary>
    internal static Extents3d dbExtents3D = new Autodesk.AutoCAD.DatabaseServices.Extents3d();public static TransformResultsCollection ResultsCollection { get; set; }

    /// <summary>
    /// Set by TransformDrawing when the drawing extents reach past the bounds of the source
    /// coordinate system.
    /// </summary>
    public static  bool _outsideLimits = false;
    /// <summary>
    /// OutsideLimits compares entities with MaxRectangle only while ValidLimits is false;
    /// ResetGlobalVariables sets it back to true.
    /// </summary>
    private static bool ValidLimits = true;
    private static Rectangle MaxRectangle;

    /// <summary>
    /// Holds the caller's foot scale only for VerticalUnits runs; TransformDrawing forces it to 1
    /// for every other flag.
    /// </summary>
    internal static double VerticalScale { get; set; } = 1;

    /// <summary>
    /// This function can be used for new created entities, like SkippedPoints, LevelingPoints, NetworkParts
    /// The purpose is to get the original entity so that we can access information to calculate the offset of the newly created entity.
    /// </summary>
    /// <param name="newCreatedObjId">TheobjId of the newly created entity</param>
    /// <returns>Null if not found, otherwise the objId of the original entity</returns>
    public static ObjectId GetOriginalObjId(ObjectId newCreatedObjId)
    {
      // TryGetValue leaves the out value at its default on a miss, so the explicit ObjectId.Null
      // return gives callers a value they can test with IsNull.
      ObjectId originalObjId;
      // Throws when called before ResetGlobalVariables has created the map.
      if (ObjIdMapFromCopiedToOriginal.TryGetValue(newCreatedObjId, out originalObjId))
      {
        return originalObjId;
      }

      return ObjectId.Null;
    }

    //The xrefs that will be skipped
    public static string SkippedXrefs { get; set; }
    /// <summary>
    /// Audit text for skipped data references; ResetGlobalVariables empties it together with
    /// SkippedXrefs.
    /// </summary>
    public static string SkippedDrefs { get; set; }


    /// <summary>
    /// Rebuilds every per-run dictionary and clears the coordinate systems, elevation models,
    /// transformation and extents, so nothing from a previous run leaks into the next one.
    /// GlobalScale, MaxRectangle and ResultsCollection are not touched here.
    /// </summary>
    private static void ResetGlobalVariables()
    {
      TinSurfaceInfos = new Dictionary<string, Civil.TinSurfaceInfo>();
      PointLocations = new Dictionary<uint, PointLocation>();
      AlignmentLocations = new Dictionary<string, AlignmentLocation>();
      ProfileLocations = new Dictionary<string, AlignmentLocation>();
      SurfaceLocations = new Dictionary<string, SurfaceLocation>();
      SurfaceRebuild = new Dictionary<ObjectId, bool>();
      AlignmentAdjustParameters = new Dictionary<string, AlignmentAndProfileAdjustParameters>();
      AlignmentsCopyToSite = new Dictionary<string, string>();
      SiteObjIdForKeptAlignments = ObjectId.Null;
      AlignmentOldInfos = new Dictionary<string, AlignmentInfo>();
      _outsideLimits = false;
      ValidLimits = true;
      //Audit output
      SkippedXrefs = string.Empty;
      SkippedDrefs = string.Empty;
      // The copied-to-original map is created only here, so GetOriginalObjId works only once a run
      // has started.
      ObjIdMapFromCopiedToOriginal = new Dictionary<ObjectId, ObjectId>();

      VerticalScale = 1;
      SourceCs = string.Empty;
      TargetCs = string.Empty;
      SourceElevationModel = null;
      TargetElevationModel = null;
      Transform = null;
      dbExtents3D = new Extents3d();
    }

    /// <summary>
    /// ResultsCollection is static, so each new instance replaces the tallies for all code that
    /// reads it, while repeated runs on one instance add to the same collection.
    /// </summary>
    public CoordinateTransformation()
    {
      ResultsCollection = new TransformResultsCollection();
    }


    /// <summary>
    /// Entry point for a transformation run. It validates the flag and inputs, must reset the
    /// static state before storing the new parameters, loads and checks the transformation and then
    /// hands over to MakeTransformation. Each failed check returns early without changing the
    /// drawing. When showTransformInfoDialog is true, problems are also shown in message boxes.
    /// </summary>
    public void TransformDrawing(TransformFlag flag, string sourceCs, string targetCs, GeoidModelFile sourceEm, GeoidModelFile targetEm, double footscale, bool showTransformInfoDialog = true, bool showResults = true)
    {
      CTSettings.TransformFlag = flag;

      // The codes are compared without regard to case, so a source and a target that differ only
      // in letter case count as the same system and the run stops with a message.
      if (CTSettings.TransformFlag == TransformFlag.Projection && sourceCs.Equals(targetCs, StringComparison.OrdinalIgnoreCase))
      {
        CSTestUtils.WriteLineMessage(Resource.MsgSameCoordinateSystem);
        return;
      }

      // A vertical datum change needs both geoid models; without them the run stops without any
      // message.
      if(flag == TransformFlag.VerticalDatum)
      {
        if(sourceEm == null || targetEm == null)
          return;
      }

      using (new TimeLogger("TransformDrawing"))
      {
        // This reset has to come before the assignments below, because it clears SourceCs,
        // TargetCs, the models and VerticalScale.
        ResetGlobalVariables();
        Autodesk.AutoCAD.DatabaseServices.Database cadDb = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;

        SourceCs = sourceCs;
        TargetCs = targetCs;
        SourceElevationModel = sourceEm;
        TargetElevationModel = targetEm;
        VerticalScale = footscale;

        // Example: footscale 0.3048 with VerticalDatum ends up as VerticalScale 1, and only
        // VerticalUnits keeps 0.3048.
        if (flag != TransformFlag.VerticalUnits)
        {
          // The vertical scale is only meaningful with vertical units transformation.
          VerticalScale = 1;
        }

        // SetTransform has already reported the failure on the command line or in a dialog, so
        // this just returns.
        if (!SetTransform(showTransformInfoDialog))
        {
          return;
        }

        // Covers the case where SetTransform returned true but no transformation is loaded.
        if (Transform == null)
        {
          string message = "Please set a correct coordinate system name.";
          Utils.WriteLine(message);
          if (showTransformInfoDialog)
          {
            System.Windows.MessageBox.Show(message, "Transformation Tool", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          return;
        }

        Point3d dbExtendMin = cadDb.Extmin;
        Point3d dbExtendMax = cadDb.Extmax;
        // This only records and reports the overflow; entities are not filtered here.
        _outsideLimits = IsOutsideSourceCSExtent(dbExtendMin, dbExtendMax);

        if (_outsideLimits && showTransformInfoDialog)
        {
            var source = Transform.GetSource();

            Utils.WriteLine("Some entities exceed the transformation limits");

            System.Windows.MessageBox.Show($"Some entities exceed the transformation limits of {Transform.GetSource().Description} and will be skipped.\n{Transform.GetSource().Id} Limits:\nN:{source.MinY:N} E: {source.MinX:N} to N: {source.MaxY:N} E: {source.MaxX:N}\nDrawing Limits:\nN: {dbExtendMin.Y:N} E: {dbExtendMin.X:N} to N: {dbExtendMax.Y:N} E:{dbExtendMax.X:N}", "Transformation Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        UnitCode sourceUnitCode = Transform.GetSource().UnitCode;
        UnitCode targetUnitCode = Transform.GetTarget().UnitCode;
        // Unit codes whose enum names end in FOOT all count as FOOT, so two different foot
        // variants compare equal, while every other unit must match exactly.
        sourceUnitCode = sourceUnitCode.ToString().EndsWith("FOOT") ? UnitCode.FOOT : sourceUnitCode;
        targetUnitCode = targetUnitCode.ToString().EndsWith("FOOT") ? UnitCode.FOOT : targetUnitCode;

        // Only projections require matching units; vertical runs go on with mixed units.
        if (flag == TransformFlag.Projection && sourceUnitCode != targetUnitCode)
        {
          if (showTransformInfoDialog)
          {
            System.Windows.MessageBox.Show($"The units of the source and target coordinate systems must be identical. Source unit: {sourceUnitCode}, Target unit: {targetUnitCode}.", "Transformation Tool", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          return;
        }


        MakeTransformation(flag, showResults);
      }
    }

    /// <summary>
    /// Collects report and restore data in one pass over model space, then changes the drawing. The
    /// order matters: snapshots first, coordinate system cleared, entities scanned, survey data
    /// copied, target system written, model transformed, then the post-steps that compare the
    /// drawing against the snapshots. Dictionary Add calls throw on a duplicate key, such as two
    /// surfaces or alignments with the same name.
    /// </summary>
    public void MakeTransformation(TransformFlag flag, bool showResults = true)
    {
      Mouse.OverrideCursor = Cursors.Wait;
      Properties.Settings settings = Properties.Settings.Default;
      Autodesk.AutoCAD.DatabaseServices.Database cadDb = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
      CivilDocument cvDoc = CivilApplication.ActiveDocument;
      // Abbreviation settings of the drawing, used below to build the report names of alignment
      // station points.
      SettingsAbbreviationAlignment aliAbbreviations = cvDoc.Settings.DrawingSettings.AbbreviationsSettings.AlignmentGeoPointText;
      SettingsAbbreviationProfile profileAbbreviations = cvDoc.Settings.DrawingSettings.AbbreviationsSettings.Profile;
      Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;

      // Both snapshots are taken before anything is modified, so RestoreProfilesParameters and the
      // report can compare with the original state.
      StoreAlignmentsAndProfileInfo(doc, AlignmentOldInfos);
      StoreTinSurfaceInfos(doc, TinSurfaceInfos);
   

      // Ids of survey points and survey figures, collected here and processed only after the scan
      // transaction is committed.
      ObjectIdCollection surveyPops = new ObjectIdCollection();
      ObjectIdCollection surveyFLs = new ObjectIdCollection();

      //First thing is to clean SourceCS
      //It needs to be done before opening all the objects in case of errors.
      //Otherwise we can not save the drawing

      if (flag == TransformFlag.Projection)
      {
        // The cleared coordinate system is committed in its own transaction, and only when the
        // drawing has a GeoLocationData object.
        using (doc.LockDocument())
        {
          using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = doc.TransactionManager.StartTransaction())
          {
            GeoLocationData geoData = tr.GetObject(cadDb.GeoDataObject, OpenMode.ForWrite, false) as GeoLocationData;
            if (geoData != null)
            {
              geoData.CoordinateSystem = string.Empty;
              tr.Commit();
            }
          } // using tr
        }
      }

      using (doc.LockDocument())
      {
        // A single open-close transaction covers the layer unlocking, the whole model-space scan
        // and the surface AutoRebuild changes, all committed together below.
        using (Autodesk.AutoCAD.DatabaseServices.OpenCloseTransaction otr = doc.TransactionManager.StartOpenCloseTransaction())
        {
          using (BlockTable bt = otr.GetObject(cadDb.BlockTableId, OpenMode.ForRead) as BlockTable)
          {
            using (BlockTableRecord btr = otr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord)
            {
              if (settings.Transform_UnlockLayers)
              {
                LayerTable layerTable = otr.GetObject(cadDb.LayerTableId, OpenMode.ForRead, false) as LayerTable;
                if (layerTable != null)
                {
                  foreach (ObjectId layerRecId in layerTable)
                  {
                    LayerTableRecord layerRecord = otr.GetObject(layerRecId, OpenMode.ForRead) as LayerTableRecord;
                    if (layerRecord == null || layerRecord.IsLocked)
                    {
                      layerRecord.UpgradeOpen();
                      layerRecord.IsLocked = false;
                    }
                  }
                }
              }

              // Every entity is tried against each type block in turn, and a continue inside any
              // block skips the remaining blocks for that entity.
              foreach (ObjectId enId in btr)
              {
                Autodesk.Civil.DatabaseServices.Entity civEnt = otr.GetObject(enId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity;
                // Data-referenced Civil objects are skipped before any type-specific handling.
                if (civEnt != null && civEnt.IsReferenceObject)
                {
                  continue;
                }

                #region CogoPoints

                CogoPoint cgPt = otr.GetObject(enId, OpenMode.ForRead, false) as CogoPoint;

                if (cgPt != null)
                {
                  // Points without a name are reported under their point number.
                  string ptName = cgPt.PointName == "" ? cgPt.PointNumber.ToString() : cgPt.PointName;

                    
                  PointLocation pointLocation = new PointLocation
                  {
                    Name = ptName,
                    OrgLocation = cgPt.Location,
                  };
                  // Add throws ArgumentException when a point number has already been collected in
                  // this run.
                  PointLocations.Add(cgPt.PointNumber, pointLocation);
                  // Survey points are queued for copying, and their report name gets an HTML
                  // superscript asterisk, so point 101 becomes 101<sup>*</sup>. PointLocation is a
                  // reference type, so renaming after the Add above updates the stored entry.
                  if (cgPt.IsSurveyPoint)
                  {
                    surveyPops.Add(enId);
                    StringBuilder nameWithSup = new StringBuilder();
                    nameWithSup.Append(pointLocation.Name);
                    nameWithSup.Append("<sup>*</sup>");
                      pointLocation.Name = nameWithSup.ToString();
                  }
                }
                #endregion CogoPoints

                #region Featurelines

                FeatureLine featureLine = otr.GetObject(enId, OpenMode.ForRead, false) as FeatureLine;
                if (featureLine != null)
                {
                  if (featureLine.IsReferenceObject)
                  {
                    continue;
                  }
                  // Survey figures are recognised by their full type name rather than by a cast,
                  // and they are queued for conversion after the scan.
                  if (featureLine.GetType().FullName == ("Autodesk.Civil.DatabaseServices.SurveyFigure"))
                  {
                    surveyFLs.Add(enId);
                  }
                }
                #endregion FeatureLines


                #region TinSurfaces

                TinSurface tinSurface = otr.GetObject(enId, OpenMode.ForRead, false) as TinSurface;

                // Surfaces on locked or frozen layers are left out of the report and keep their
                // AutoRebuild setting.
                if (tinSurface != null && !Civil.CivilUtils.IsLayerLockedOrFrozen(otr, tinSurface))
                {
                  if (tinSurface.IsReferenceObject)
                  {
                    continue;
                  }

                  //Skip empty surfaces.
                  try
                  {
                    // Reading Triangles can throw for some surfaces; such a surface is logged and
                    // skipped like an empty one.
                    if (tinSurface.Triangles.Count == 0)
                    {
                      continue;
                    }
                  }
                  catch (System.Exception ex) //Avoid crash 001-4876-76851
                  {
                    Utils.WriteLine(ex.Message);
                    continue;
                  }

                  // Original extents, 3D area and triangle count are kept for comparison in the
                  // report after the transformation.
                  SurfaceLocation surfaceLocation = new SurfaceLocation
                  {
                    Name = tinSurface.Name,
                    OrgExtents3d = tinSurface.GeometricExtents,
                    OrgArea = tinSurface.GetTerrainProperties().SurfaceArea3D,
                    TriangleCount = tinSurface.Triangles.Count
                  };
                  SurfaceLocations.Add(tinSurface.Name, surfaceLocation);
                  // The previous AutoRebuild value is recorded before it is forced to true;
                  // UpgradeOpen is needed because the surface was opened for read.
                  SurfaceRebuild.Add(tinSurface.ObjectId, tinSurface.AutoRebuild);
                  tinSurface.UpgradeOpen();
                  tinSurface.AutoRebuild = true;
                }

                #endregion TinSurfaces

                #region Profiles

                Autodesk.Civil.DatabaseServices.Profile profile = otr.GetObject(enId, OpenMode.ForRead, false) as Autodesk.Civil.DatabaseServices.Profile;
                if (profile != null)
                {
                  if (profile.IsReferenceObject)
                  {
                    continue;
                  }

                  // The parent alignment supplies the name of the profile entry and the horizontal
                  // position of each PVI.
                  Autodesk.Civil.DatabaseServices.Alignment alignment = otr.GetObject(profile.AlignmentId, OpenMode.ForRead, false) as Autodesk.Civil.DatabaseServices.Alignment;

                  AlignmentLocation profileLocation = new AlignmentLocation
                  {
                    Name = alignment.Name + "<br/>" + profile.Name,
                  };

                  // PVI numbers start at 1 and go up even when a PVI throws and is left out, so
                  // numbers follow PVI order. If PVI 2 fails, the list holds PVI - 1 and PVI - 3.
                  var i = 1;
                  foreach (ProfilePVI pvi in profile.PVIs)
                  {
                    PointLocation pointLocation = new PointLocation
                    {
                      Name = "PVI" + " - " + i,
                    };
                    try
                    {
                      double curPos_E = 0;
                      double curPos_N = 0;
                      // Offset 0 gives the centreline easting and northing at the PVI's raw
                      // station, and the PVI elevation supplies Z.
                      CivilUtils.PointLocationNoException(alignment, pvi.RawStation, 0, ref curPos_E, ref curPos_N); 

                      pointLocation.dOrgStation = pvi.RawStation;
                      pointLocation.OrgStation = ExtenstionClass.GetStationStringWithEquationsNoException(alignment, pvi.RawStation);
                      pointLocation.OrgLocation = new Point3d(curPos_E, curPos_N, pvi.Elevation);

                      profileLocation.PiList.Add(pointLocation);
                    }
                    catch (System.Exception ex)
                    {
                      IxteNor.Utils.WriteErrorLine("MakeTransformation profile.PVIs exception=" + ex.Message);
                    }                    
                    i++;
                  }
                  // Add throws when the same alignment and profile name pair has already been
                  // collected.
                  ProfileLocations.Add(alignment.Name + " " + profile.Name, profileLocation);
                }

                #endregion Profiles

                #region Alignments + pipe networks using alignment.. 

                //NOT locked alignments
                Autodesk.Civil.DatabaseServices.Alignment align = otr.GetObject(enId, OpenMode.ForRead, false) as Autodesk.Civil.DatabaseServices.Alignment;
                // Offset alignments and referenced alignments get no station list and no adjust
                // parameters.
                if (align != null && !align.IsReferenceObject && !align.IsOffsetAlignment)
                {
                  AlignmentLocation alignLocation = new AlignmentLocation
                  {
                    Name = align.Name,
                  };

                  // The same station set is requested again in CollectionPVIsChangeInfoForReport,
                  // and its index-based matching relies on this call.
                  Station[] alignStations = align.GetStationSet(
                      StationTypes.IndividualPassing |    //Only Individual Passing
                      StationTypes.Major |                //Major
                      StationTypes.Minor                  //Minor
                  );

                  //The 'Center of intersection' types, if they're the last one of a group we need to increase de PI count
                  int pointIndex = 1;
                  foreach (Station station in alignStations)
                  {
                    bool isGeoPoint = false;
                    string ptAbreviation;
                    PointLocation pointLocation = new PointLocation();
                    // Maps each geometry station type to a drawing abbreviation. Only the four
                    // cases that set isGeoPoint advance the running number; vertical and unknown
                    // types are named SKIP but are still added to the list.
                    switch (station.GeometryStationType)
                    {
                      case AlignmentGeometryPointStationType.Tangent:                                                                                      //257
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.Horizontal | AbbreviationAlignmentType.Terminate); //67162235
                        break;
                      case AlignmentGeometryPointStationType.EquationIntersection:                                                                         //258
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.Horizontal | AbbreviationAlignmentType.Point); //67162234
                        break;
                      case AlignmentGeometryPointStationType.PointOfCompoundCurvature:                                                                     //259
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.Horizontal | AbbreviationAlignmentType.End);   //67162194
                        break;
                      case AlignmentGeometryPointStationType.PointOfCompoundCurvatureIntersection:                                                         //260
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.Horizontal | AbbreviationAlignmentType.Return); //67162195
                        break;
                      case AlignmentGeometryPointStationType.PointOfCommonCurvature:                                                                       //261
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.Horizontal | AbbreviationAlignmentType.PCC);    //67162196
                        isGeoPoint = true;
                        break;
                      case AlignmentGeometryPointStationType.PointOfCommonCurvatureIntersection:                                                           //262
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.HorizontalPCCPoint);                             //67162197
                        break;
                      case AlignmentGeometryPointStationType.PointOfReverseCurvature:                                                                      //263
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.HorizontalPRC);                                 //67162198
                        isGeoPoint = true;
                        break;
                      case AlignmentGeometryPointStationType.PointOfReverseCurvatureIntersection:                                                          //264
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.HorizontalPRCPoint);                             //67162199
                        break;
                      case AlignmentGeometryPointStationType.PointOfTangency:                                                                              //265
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.HorizontalPRT);                                 //67162200
                        isGeoPoint = true;
                        break;
                      case AlignmentGeometryPointStationType.PointOfReverseCurvatureTangencyIntersection:                                                  //266
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.HorizontalPRTPoint);                            //67162201
                        break;
                      case AlignmentGeometryPointStationType.TransitionTangency:                                                                           //267
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.HorizontalSpiralTangent);                        //67162202
                        
                        break;
                      case AlignmentGeometryPointStationType.TransitionTangencyIntersection:                                                               //268
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.HorizontalSpiralTangentNoInflectionPoint);                        //67162203
                        break;
                      case AlignmentGeometryPointStationType.PointOfSpiralCurvature:                                                                       //269
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.HorizontalTangentSpiralNoInflectionPoint);      //67162204
                        isGeoPoint = true;
                        break;
                      case AlignmentGeometryPointStationType.PointOfSpiralCurvatureIntersection:                                                           //270
                        ptAbreviation = aliAbbreviations.GetAlignmentAbbreviation(AbbreviationAlignmentType.Horizontal | AbbreviationAlignmentType.End);   //67162194
                        break;


                      //Vertical alignment points, we don't need them 
                      case AlignmentGeometryPointStationType.EquationVerticalPointOfVerticalCurvature:                                                     //279
                        ptAbreviation = profileAbbreviations.GetProfileAbbreviation(AbbreviationProfileType.GradeBreak);                                     //67173888
                        //Since we don't need we don't give it a name
                        break;

                      case AlignmentGeometryPointStationType.PointOfVerticalIntersection:                                                                  //271
                      case AlignmentGeometryPointStationType.PointOfVerticalTangency:                                                                      //272
                        ptAbreviation = "SKIP";
                        break;

                      default:
                        ptAbreviation = "SKIP";
                        break;
                    }
                    // Example: with pointIndex 3 and abbreviation X the name is X - 3. The index
                    // goes up only after a geo point has been named, so the next numbered station
                    // gets X - 4.
                    string stationName = $"{ptAbreviation} - {pointIndex}";
                    // Tangent and equation-intersection stations get the bare abbreviation with no
                    // number.
                    if (station.GeometryStationType == AlignmentGeometryPointStationType.Tangent || station.GeometryStationType == AlignmentGeometryPointStationType.EquationIntersection)
                    {
                      //If the point is a point of intersection but is not end or begin of a group of points we can't asign a value to the name
                      //otherwise the name may have the wron value in case of changing the station or aligment parameters
                      stationName = ptAbreviation;
                    }
                    else if (isGeoPoint) //End point no intersection
                    {
                      pointIndex++;
                    }
                    //Else is skipped, not used
                    pointLocation.Name = stationName;
                    // Only the horizontal position is kept; Z is 0 for every alignment station.
                    pointLocation.OrgLocation = new Point3d(station.Location.X, station.Location.Y, 0);

                    pointLocation.OrgStation = ExtenstionClass.GetStationStringWithEquationsNoException(align, station.RawStation);
                    pointLocation.dOrgStation = station.RawStation;

                    // Every station is added, including those named SKIP, so PiList has one entry
                    // per element of alignStations.
                    alignLocation.PiList.Add(pointLocation);
                  }

                  AlignmentLocations.Add(align.Name, alignLocation);
                  // Each collected alignment gets fresh adjust parameters; the Add throws on a
                  // duplicate alignment name.
                  AlignmentAdjustParameters.Add(align.Name, new AlignmentAndProfileAdjustParameters());
                }
                #endregion Alignments
              } // foreach
            } // using btr
          }
          // Commits the layer unlocks and the forced AutoRebuild values.
          otr.Commit();
        }
      }
      // Survey copying runs after the scan transaction has been committed and before the target
      // system is set.
      if (settings.Transform_CopySurveyData)
      {
        foreach (ObjectId popId in surveyPops)
        {
          CogoPointExtension.CopySurveyPoint(popId);
        }
        foreach (ObjectId surveyFLId in surveyFLs)
        {
          FeaturelineExtensions.ConvertSurveyFigures(surveyFLId);
        }
      }

      // The target system is written before TransformModel runs.
      SetCoordinateSystem(TargetCs, cadDb);

      TransformModel(flag);
      // The post-steps run after the model transformation, because each of them reads the changed
      // alignments.
      RestoreProfilesParameters(doc);
      CheckAlignmentsConnectionBroken(doc);
      CollectionPVIsChangeInfoForReport(doc);
      if (showResults)
        GenerateHtml(flag, showResults);
    }


    /// <summary>
    /// Clears the given dictionary and fills it with a TinSurfaceInfo for each TIN surface, keyed
    /// by name. On a duplicate name the first surface is kept and the later one is logged. The
    /// transaction only reads and is disposed without a commit.
    /// </summary>
    public static void StoreTinSurfaceInfos(Document doc, Dictionary<string, TinSurfaceInfo> tinSurfaceInfos)
    {
      tinSurfaceInfos.Clear();
      using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = doc.TransactionManager.StartTransaction())
      {
        foreach (ObjectId objId in CivilDocument.GetCivilDocument(doc.Database).GetSurfaceIds())
        {
          TinSurface tinSurface = tr.GetObject(objId, OpenMode.ForRead, false) as TinSurface;
          if (tinSurface != null)
          {
            TinSurfaceInfo surfaceInfo = new TinSurfaceInfo();
            tinSurface.ReadTinSurface(surfaceInfo);
            if (tinSurfaceInfos.ContainsKey(tinSurface.Name))
              IxteNor.Utils.WriteErrorLine("StoreTinSurfaceInfos duplicated surface name=" + tinSurface.Name);
            else
              tinSurfaceInfos.Add(tinSurface.Name, surfaceInfo);
          }
        }
      }
    }


    /// <summary>
    /// Clears the given dictionary and snapshots each alignment by name, keeping the first
    /// alignment when two share a name. Description and layer are always stored. Profile data and
    /// entity infos are stored only when Transform_AdjustAlignmentGeometry is set, and event points
    /// only when Transform_LocationBaseEventPoints is set; ingoreSettingAndForceStore overrides
    /// both.
    /// </summary>
    public static void StoreAlignmentsAndProfileInfo(Document doc, Dictionary<string, AlignmentInfo> alignmentsInfos, bool ingoreSettingAndForceStore = false)
    {
      alignmentsInfos.Clear();
      using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = doc.TransactionManager.StartTransaction())
      {
        foreach (ObjectId objId in CivilDocument.GetCivilDocument(doc.Database).GetAlignmentIds())
        {
          Autodesk.Civil.DatabaseServices.Alignment align = tr.GetObject(objId, OpenMode.ForRead, false) as Autodesk.Civil.DatabaseServices.Alignment;
          if (align != null)
          {
            if (!alignmentsInfos.ContainsKey(align.Name))
            {
              AlignmentInfo alignmentInfo = new AlignmentInfo();
              alignmentsInfos.Add(align.Name, alignmentInfo);

              alignmentInfo.description = align.Description;
              alignmentInfo.layerName = align.Layer;

              alignmentInfo.alignmentEntInfos = new List<AlignmentEntityInfo>();
              alignmentInfo.alignmentEventPoints = new AlignmentEventPoints();

              //Profiles
              if (CTSettings.Transform_AdjustAlignmentGeometry || ingoreSettingAndForceStore)
              {
                alignmentInfo.profileInfos = align.GetProfileEntityInfos();
                alignmentInfo.profileViewInfoDict = align.GetProfileViewInfos(tr);
                // The index counts every alignment entity, including those for which
                // GetAlignmentEntityInfo returns null, so stored indexes follow entity order.
                int i = 0;
                foreach (AlignmentEntity item in align.Entities)
                {
                  AlignmentEntityInfo aei = AlignmentUtilities.GetAlignmentEntityInfo(item, i);
                  i++;
                  if (aei != null)
                  {
                    alignmentInfo.alignmentEntInfos.Add(aei); ;
                  }
                }
              }

              if (BelretecCoordinateTransformation.Properties.Settings.Default.Transform_LocationBaseEventPoints || ingoreSettingAndForceStore)
              {
                alignmentInfo.alignmentEventPoints.ReadEventPoints(align);
              }
            }
            else
            {
              Utils.WriteLine("StoreAlignmentsAndProfileInfo edge case: there are duplicated align.Name=" + align.Name);
            }
          }
          else
          {
            Utils.WriteLine($"StoreAlignmentsAndProfileInfo cannot open the alignment with alignId={objId}");
          }
        }
      }
    }

    /// <summary>
    /// Takes a fresh snapshot after the transformation and sets IsAlignmentBroken on the adjust
    /// parameters of every alignment whose new snapshot reports connectionBroken.
    /// </summary>
    private static void CheckAlignmentsConnectionBroken(Document doc)
    {
      Dictionary<string, AlignmentInfo> alignmentsInfos = new Dictionary<string, AlignmentInfo>();
      StoreAlignmentsAndProfileInfo(doc, alignmentsInfos);

      foreach (var item in alignmentsInfos)
      {
        if (item.Value.connectionBroken)
        {
          // FirstOrDefault on the dictionary yields a default pair with a null Value when no key
          // matches, so alignments created during the run are skipped by the null test.
          var adjustParam = AlignmentAdjustParameters.Where(x => x.Key == item.Key).FirstOrDefault().Value;
          if (adjustParam != null)
            adjustParam.IsAlignmentBroken = true;
        }
      }
    }

    /// <summary>
    /// Fills NewStation and NewLocation of each collected station point for the report. Vertical
    /// runs are skipped. When the station count is unchanged, points are matched by position in the
    /// list; otherwise each original point takes the nearest new station within the tolerance of
    /// GetMatchingPiStation.
    /// </summary>
    private static void CollectionPVIsChangeInfoForReport(Document doc)
    {
      //Collect the new PI stations
      using (OpenCloseTransaction tr = doc.TransactionManager.StartOpenCloseTransaction())
      {
        foreach (ObjectId objId in CivilDocument.GetCivilDocument(doc.Database).GetAlignmentIds())
        {
          using (Autodesk.Civil.DatabaseServices.Alignment alignment = tr.GetObject(objId, OpenMode.ForRead, false) as Autodesk.Civil.DatabaseServices.Alignment)
            {
            if (alignment != null && !CTSettings.IsVerticalTransform)
            {
              AlignmentLocation alignLocation;
              if (AlignmentLocations.TryGetValue(alignment.Name, out alignLocation))
              {
                Station[] alignStations = alignment.GetStationSet(
                      StationTypes.IndividualPassing |    //Only Individual Passing
                      StationTypes.Major |                //Major
                      StationTypes.Minor                  //Minor
                );

                // A changed count means index matching would pair the wrong stations, so
                // nearest-station matching is used instead.
                if (alignStations.Length != alignLocation.PiList.Count)
                {
                  IxteNor.Utils.WriteLine($"CollectionPVIsChangeInfoForReport WARNING: alignment={alignment.Name} PI points. Count changes from {alignLocation.PiList.Count} to {alignStations.Length}");
                  //Search for the new PI point.
                  var alignStationsList = alignStations.ToList();
                  foreach (PointLocation pointLocation in alignLocation.PiList)
                  {
                    try
                    {
                      Station?  piStation;
                      if (GetMatchingPiStation(pointLocation, alignStationsList, out piStation) && piStation != null)
                      {
                        pointLocation.NewStation = ExtenstionClass.GetStationStringWithEquationsNoException(alignment, piStation.RawStation); 
                        Point3d newLocation = new Point3d(piStation.Location.X, piStation.Location.Y, 0.0);
                        pointLocation.NewLocation = newLocation;
                      }
                      else
                      {
                        IxteNor.Utils.WriteLine("CollectionPVIsChangeInfoForReport No matching pi station for alignment=" + alignment.Name + " station=" + pointLocation.OrgStation);
                        // Unmatched points get the NoMatchingPI text in place of a station.
                        pointLocation.NewStation = Resource.NoMatchingPI;
                      }
                    }
                    catch (System.Exception ex)
                    {
                      IxteNor.Utils.WriteErrorLine("CollectionPVIsChangeInfoForReport 2 exception=" + ex.Message);
                    }
                  }
                }
                else
                {
                  // Both station sets come from the same GetStationSet flags, so position i here
                  // matches position i of PiList.
                  int pointIndex = 0;
                  foreach (Station station in alignStations)
                  {
                    try
                    {
                      PointLocation pointLocation = alignLocation.PiList[pointIndex];
                      pointLocation.NewStation = ExtenstionClass.GetStationStringWithEquationsNoException(alignment, station.RawStation);
                      Point3d newLocation = new Point3d(station.Location.X, station.Location.Y, 0.0);
                      pointLocation.NewLocation = newLocation;
                    }
                    catch (System.Exception ex)
                    {
                      IxteNor.Utils.WriteErrorLine("CollectionPVIsChangeInfoForReport 2 exception=" + ex.Message);
                    }
                    pointIndex++;
                  }
                }

              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Trys to find the pi station using the station number
    ///With the new algorithm we need is to search for the closer station to the modified one.
    /// </summary>
    /// <param name="pointLocation"></param>
    /// <param name="piStationsList"></param>
    /// <param name="piStation"></param>
    /// <returns></returns>
    private static bool GetMatchingPiStation(PointLocation pointLocation, List<Station> piStationsList, out Station? piStation)
    {
      piStation = null;


      //Ensure list has items
      if (piStationsList == null || piStationsList.Count == 0)
      {
        return false;
      }

      //Temporal closest match
      double closestStationNum = double.MaxValue;
      Station? closestMatching = null;

      foreach (var station in piStationsList)
      {
        var curComp = Math.Abs(station.RawStation - pointLocation.dOrgStation);
        if (curComp < closestStationNum)
        {
          closestStationNum = curComp;
          closestMatching = station;
        }
      }

      //If a match has been found, remove it from the list and return it
      if (closestMatching != null && closestStationNum < 1.0) //Tolerance
      {
        piStationsList.Remove(closestMatching);
        piStation = closestMatching;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Computes the centreline position at the raw station with offset 0 and stores it, with the
    /// given elevation and the station text including equations, as the point's new values.
    /// </summary>
    private static void SetNewPointLocation(Autodesk.Civil.DatabaseServices.Alignment alignment, double rawStation, double elevation, PointLocation pointLocation)
    {
      double curPos_E = 0;
      double curPos_N = 0;
      CivilUtils.PointLocationNoException(alignment, rawStation, 0, ref curPos_E, ref curPos_N);  //this one works

      pointLocation.NewLocation = new Point3d(curPos_E, curPos_N, elevation);
      pointLocation.NewStation = ExtenstionClass.GetStationStringWithEquationsNoException(alignment, rawStation);
    }

    /// <summary>
    /// Runs only when Transform_AdjustAlignmentGeometry is on, which is also when the snapshot
    /// holds profile infos. It reapplies the profile entity parameters stored before the
    /// transformation to every alignment that appears both in the snapshot and in
    /// AlignmentAdjustParameters. All changes are committed once after the loop.
    /// </summary>
    private static void RestoreProfilesParameters(Document doc)
    {
      if (!CTSettings.Transform_AdjustAlignmentGeometry)
      {
        return;
      }

      using (doc.LockDocument())
      {
        using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = doc.TransactionManager.StartTransaction())
        {
          foreach (ObjectId alignId in CivilDocument.GetCivilDocument(doc.Database).GetAlignmentIds())
          {
            Autodesk.Civil.DatabaseServices.Alignment alignment = null;
            try
            {
              // An alignment that cannot be opened for write is logged and skipped, and the loop
              // goes on with the rest.
              alignment = tr.GetObject(alignId, OpenMode.ForWrite, false) as Autodesk.Civil.DatabaseServices.Alignment;
            }
            catch (System.Exception ex)
            {
              IxteNor.Utils.WriteErrorLine("RestoreProfilesParameters tr.GetObject exception=" + ex.Message) ;
            }

            if (alignment != null && AlignmentOldInfos.ContainsKey(alignment.Name))
            {
              //Only aligments that were in the store will go this way. There can be alignments createds by transformation rules
              //With no profiles
              if (AlignmentAdjustParameters.ContainsKey(alignment.Name))
              {
                // Same default-pair pattern as in CheckAlignmentsConnectionBroken: a missing name
                // yields a null Value.
                AlignmentInfo alignInfo = AlignmentOldInfos.Where(x => x.Key == alignment.Name).FirstOrDefault().Value;
                if (alignInfo != null)
                {
                  Dictionary<string, ProfileEntityInfos> profileInfos = alignInfo.profileInfos;
                  AlignmentAndProfileAdjustParameters alignAdjustParameter = AlignmentAdjustParameters[alignment.Name];
                  if (alignAdjustParameter != null)
                  {
                    if (profileInfos != null && profileInfos.Count > 0)
                      alignment.AdjustProfileEntitiesParam(profileInfos, alignAdjustParameter.ProfileAdjustParameters);
                  }
                }
              }
            }
          }
          tr.Commit();
        } //using tr
      }
    }

    /// <summary>
    /// Writes the target system into the drawing's GeoLocationData. If setting it throws, the
    /// message is logged and the transaction is disposed without a commit, so the old value stays.
    /// </summary>
    private void SetCoordinateSystem(string targetCs, Autodesk.AutoCAD.DatabaseServices.Database db)
    {
      Document doc = Application.DocumentManager.MdiActiveDocument;
      using (doc.LockDocument())
      {
        using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = doc.TransactionManager.StartTransaction())
        {
          GeoLocationData geoData = tr.GetObject(db.GeoDataObject, OpenMode.ForWrite) as GeoLocationData;
          if (geoData != null)
          {
            try
            {
              geoData.CoordinateSystem = targetCs;
              tr.Commit();
            }
            catch (System.Exception ex)
            {
              Utils.WriteLine(ex.Message);
            }
          }
        } // using tr
      }
    }


    /// <summary>
    /// A method qualifies when it is static, takes exactly one parameter, and obj's runtime type
    /// either equals that parameter type or derives from it. Example: a parameter of type Entity
    /// accepts a Line. IsSubclassOf is false for interfaces, so interface-typed parameters never
    /// match.
    /// </summary>
    internal static bool IsMethodOk(MethodInfo method, object obj)
    {
      return method.IsStatic && method.GetParameters().Count() == 1 &&
             (obj.GetType().IsSubclassOf(method.GetParameters()[0].ParameterType) || method.GetParameters()[0].ParameterType == obj.GetType());
    }

    /// <summary>
    /// Only vertical runs write anything. The model name comes from TargetElevationModel, else from
    /// the vertical data already in the drawing, else it is empty. With existing data,
    /// VerticalDatum keeps the stored scale, and VerticalUnits keeps the stored model and
    /// interpolation, taking the other values from the current run.
    /// </summary>
    private static void SaveTransformInfoToDwg(TransformFlag flag, Autodesk.AutoCAD.ApplicationServices.Document doc)
    {
      if (flag != TransformFlag.Projection)
      {
        string verticalModelName;
        short verticalPointHeightOption;
        double veticalScale;
        bool verticalCSTrans = TransformationUtilities.GetLatestVerticalCSTransFromDrawing(out verticalModelName, out verticalPointHeightOption, out veticalScale);  // this is the existing vertical cs transformation from the drawing

        using (Autodesk.AutoCAD.DatabaseServices.OpenCloseTransaction tr = doc.TransactionManager.StartOpenCloseTransaction())
        {
          {
            GeoLocationData geoData = tr.GetObject(doc.Database.GeoDataObject, OpenMode.ForWrite) as GeoLocationData;
            if (geoData != null)
            {
              // The application name must be registered before xdata can refer to it.
              AddRegAppTableRecord(CSToolApplicationName);

              string modelName = TargetElevationModel != null ? TargetElevationModel.Name : (verticalCSTrans ? verticalModelName : string.Empty);
              double scale = VerticalScale;
              int interpolation = flag == TransformFlag.VerticalDatum ? CTSettings.Transform_VerticalInterpolation : verticalPointHeightOption;  //vertical interpolation used for VerticalUnits

              if (verticalCSTrans)
              {
                if (flag == TransformFlag.VerticalDatum)  // VerticalDatum, using existing TargetModel and current Scale
                  scale = veticalScale;
                if (flag == TransformFlag.VerticalUnits)// VerticalUnits, using existing TargetModel and current Interpolation 
                {
                  modelName = verticalModelName;
                  interpolation = verticalPointHeightOption;
                }
                //else both VertUnits and VertDat  use current settings Scale & Interpolation
              }

              // Xdata with group codes 1001 for the registered application, 1000 for the model
              // name, 1040 for the scale as a real number and 1070 for the interpolation, hence
              // the cast to short.
              using (ResultBuffer xdata = new ResultBuffer(
                  new TypedValue(1001, CSToolApplicationName),
                  new TypedValue(1000, modelName),
                  new TypedValue(1040, scale),
                  new TypedValue(1070, (short)interpolation)
              ))
              {
                geoData.XData = xdata;
              }
            }
          } // using tr
          tr.Commit();
        }

      }
    }

    /// <summary>
    /// FormatResults writes the report and returns its path, and the shell opens that path with its
    /// default program. An error while opening is logged rather than thrown. Tracking runs whether
    /// or not the report was shown.
    /// </summary>
    private static void GenerateHtml(TransformFlag flag, bool showResults)
    {
      string fullPath = ResultsWriter.FormatResults(flag);

      if (showResults)
      {
        try
        {
          Process.Start(new ProcessStartInfo { FileName = fullPath, UseShellExecute = true });
        }
        catch (System.Exception e)
        {
          Utils.WriteLine(@"Exception: Open html " + fullPath + @" with exception: " + e.Message);
        }
      }
      AdpDataUtility.Track(flag, SourceCs, TargetCs, ResultsCollection);
    }



    /// <summary>
    /// Transforms model space in two passes inside one transaction: first every entity that is not
    /// a Civil surface, then the surfaces. When Transform_UnlockLayers is off, entities on locked
    /// or frozen layers are counted as skipped under their class name and left out. A
    /// SystemException is logged and the transaction is still committed, so the entities already
    /// transformed stay changed.
    /// </summary>
    private void TransformEnts(Autodesk.AutoCAD.DatabaseServices.Database db)
    {
      try
      {
        // Extents errors, for example from a drawing with no extents, are swallowed, and the field
        // keeps whatever was added before the error.
        dbExtents3D = new Extents3d();
        dbExtents3D.AddPoint(db.Extmax);
        dbExtents3D.AddPoint(db.Extmin);   
      }
      catch { }

      using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
      {
        using (BlockTable blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable)
        {
          using (BlockTableRecord blockTableRecordModelSpace = tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord)
          {
            #region Ents transformation

            try
            {
              List<ObjectId> ents = new();
              List<ObjectId> surfaces = new();
              foreach (ObjectId enId in blockTableRecordModelSpace)
              {
                // The last argument opens entities on locked layers as well, so the layer test
                // below is the only thing that filters them.
                Autodesk.AutoCAD.DatabaseServices.Entity ent = tr.GetObject(enId, OpenMode.ForRead, false, true) as Autodesk.AutoCAD.DatabaseServices.Entity;
                if (ent != null) //Avoid crash 001-4968-114105
                {
                  if (Settings.Transform_UnlockLayers == false &&
                      Civil.CivilUtils.IsLayerLockedOrFrozen(tr, ent))
                    {
                      string className = ent.GetType().Name;
                      TransformResults tresults = TransformResults(className);
                      tresults.SkipCount++;
                      continue;
                    }




                  if (ent is Autodesk.Civil.DatabaseServices.Surface)
                  {
                    surfaces.Add(enId);
                  }else
                  {
                    ents.Add(enId);  
                  }
                  

                }
              }

              //2 passes to transform
              //First all the ents
              //Second the surfaces
              foreach (ObjectId enId in ents)
              {                

                // Opened for write because the Transformation methods change the objects in place.
                DBObject ent = tr.GetObject(enId, OpenMode.ForWrite, false, true);//for allow modifying the ents.

                if (ent != null ) //Avoid crash 001-4968-114105
                {
                    TransformOneEnt(tr, ent);
                }
              }

              //2nd pass in series
              if (surfaces.Count > 0)               {
                foreach (ObjectId enId in surfaces)
                {
                  DBObject ent = tr.GetObject(enId, OpenMode.ForWrite, false, true);
                  if (ent != null ) //Avoid crash 001-4968-114105
                  {
                    TransformOneEnt(tr, ent);                    
                  }
                }
              }
              tr.Commit();
            }
            catch (System.SystemException ex)
            {
              var msg = "CoordinateTransformation.TransformEnts throw exception: " + ex.Message;
              Utils.WriteLine(msg);
              AlignmentUtilities.WriteLog(msg);
              tr.Commit();
            }
            #endregion Ents transformation
          } // using btr
        }
      } // using tr
    }

    //Method to transform one DBObject (entity), already opened for write, with locked objects allowed.
    private TransformResults TransformOneEnt(Autodesk.AutoCAD.DatabaseServices.Transaction tr, DBObject ent)
    {
      // result stays null if the class name lookup throws, and that null is what the catch below
      // returns.
      TransformResults result = null;
      bool match = false;
      object typeTransformation = null;

      string className;
      Autodesk.AutoCAD.DatabaseServices.Entity dbEnt = null;
      try
      {
        className = ent.GetType().Name;
        result = TransformResults(className);
        dbEnt = ent as Autodesk.AutoCAD.DatabaseServices.Entity;

        if (dbEnt != null)
        {
          // Checked again per entity, even when the caller already filtered locked layers, so
          // locked or frozen entities are always counted as skipped.
          if (Civil.CivilUtils.IsLayerLockedOrFrozen(tr, dbEnt))
          {
            result.SkipCount++;
            return result;
          }
          if (OutsideLimits(dbEnt))
          {
            result.SkipCount++;
            return result;
          }
        }
      }
      catch (Autodesk.AutoCAD.Runtime.Exception ex)
      {
        Utils.WriteLine(ex.Message);
        return result;
      }

      // Scans every public method named Transformation in the calling assembly and invokes the
      // first one whose parameter fits. The order of types in the assembly decides which method
      // wins when several fit. An exception thrown by the method counts as Skipped and is written
      // to the log.
      foreach (Type type in System.Reflection.Assembly.GetCallingAssembly().GetTypes())
      {
        foreach (MethodInfo method in type.GetMethods())
        {
          if (method.Name != "Transformation")
            continue;
          if (IsMethodOk(method, ent))
          {
            try
            {
              typeTransformation = method.Invoke(null, new object[] { ent });
            }
            catch (System.Exception ex)
            {
              typeTransformation = TransformType.Skipped;
              var msg = "TransformOneEnt Invoke entity Transformation Exception =" + ex.Message + ", Entity Type=" + ent.GetType().ToString();
              AlignmentUtilities.WriteLog(msg);
            }
            match = true;
            break;
          }
        }
        if (match)
          break;
      }


      // A match counts as passed unless the method reported Skipped or Delayed; Delayed is neither
      // passed nor skipped here.
      if (match && (TransformType)typeTransformation != TransformType.Skipped && (TransformType)typeTransformation != TransformType.Delayed)
        result.Pass++;

      // typeTransformation stays null when no method matched, and the entity is then only counted
      // as skipped.
      if (typeTransformation == null)
      {
        result.SkipCount++;
        return result;
      }
      else if ((TransformType)typeTransformation == TransformType.NotImplemented)
      {
        result.NotImplemented = true;
      }

      // Flags are tested bitwise, so a result of Move combined with Rotate sets both Move and
      // Rotate on the class tally.
      if (((TransformType)typeTransformation & TransformType.Move) == TransformType.Move)
      {
        result.Move = true;
      }
      if (((TransformType)typeTransformation & TransformType.Scale) == TransformType.Scale)
      {
        result.Scale = true;
      }
      if (((TransformType)typeTransformation & TransformType.Rotate) == TransformType.Rotate)
      {
        result.Rotate = true;
      }
      if (((TransformType)typeTransformation & TransformType.Automatic) == TransformType.Automatic)
      {
        result.Automatic = true;
      }
      if (((TransformType)typeTransformation & TransformType.Skipped) == TransformType.Skipped)
      {
        result.SkipCount++;
      }

      return result;
    }

    /// <summary>
    /// Return true is the entity contains vertex outside limits of current active cs and must be skipped
    /// </summary>
    /// <param name="en"></param>
    /// <returns></returns>
    public static bool OutsideLimits(Autodesk.AutoCAD.DatabaseServices.Entity en)
    {
      if (!ValidLimits)
      {
        Extents3d extents = en.GeometricExtents;
        int x = (int)Math.Floor(extents.MinPoint.X);
        int y = (int)Math.Floor(extents.MinPoint.Y);
        int width = (int)Math.Ceiling(extents.MaxPoint.X) - x;
        int height = (int)Math.Ceiling(extents.MaxPoint.Y) - y;
        if (MaxRectangle.Contains(new Rectangle(x, y, width, height)))
            return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the tally for a class name, creating and adding it on first use, so all entities of
    /// one class share one TransformResults.
    /// </summary>
    private  TransformResults TransformResults(string className)
    {
      TransformResults returnResult;
      TransformResults[] results = ResultsCollection.Where(x => x.ClassName == className).ToArray();
      if (results.Any())
      {
        returnResult = results.First();
      }
      else
      {
        returnResult = new TransformResults
        {
          ClassName = className
        };

        ResultsCollection.Add(returnResult);
      }

      return returnResult;
    }

    /// <summary>
    /// Loads the transformation and probes it with the centre of the source system's bounding box.
    /// Probe failures only write messages and still return true, so a grid or range problem does
    /// not stop the run. Example: bounds from 0 to 1000 in X give e = 500. Any exception from Load
    /// or from PointExtensions.SetTransform returns false, with a dialog or a command-line message.
    /// </summary>
    private bool SetTransform(bool showTransformInfoDialog)
    {
      Transform = null;
      try
      {
        Transform = CoordinateReferenceSystemTransformation.Load(SourceCs, TargetCs);

        if (Transform != null)
        {
          var msg = $"Try to transform the center point of the CRS bounding box of \"{SourceCs}\" to \"{TargetCs}\". ";
          // test the transformation, in case there is grid or other issues.
          try
          {
            // take the center point of the source crs bounding box and try to transform it.
            // this way, any issue with transformation, such as out of grid range will be caught
            var sourceCrs = Transform.GetSource();
            double e = (sourceCrs.MaxX + sourceCrs.MinX) / 2.0;
            double n = (sourceCrs.MaxY + sourceCrs.MinY) / 2.0;
            Transform.Transform(ref e, ref n);
          }
          catch(RuntimeException ex)
          {
            if(ex.ExceptionStatus == Status.DatumShiftWarningNoGridCoverage)
            {
              CSTestUtils.WriteLineMessage(
                msg + "Transformation datum shift warning: No grid coverage or outside useful range.");
            }
            else if(ex.ExceptionStatus == Status.OutOfRange)
            {
              CSTestUtils.WriteLineMessage(
                msg + "Transformation out of range warning: Coordinate is outside the useful range of the transformation. The result is expected to be correct.");
            }
            else
            {
              CSTestUtils.WriteLineMessage(msg + "Transformation fails: " + ex.Message);
            }
          }
          catch(System.Exception ex)
          {            
            CSTestUtils.WriteLineMessage(msg + "Transformation fails: " + ex.Message);
          }
          // The point helpers are given the same systems and models, so that code using them
          // transforms consistently with Transform.
          PointExtensions.SetTransform(SourceCs, TargetCs, SourceElevationModel, TargetElevationModel);
          return true;
        }
        // Load returned null: reported on the command line only, and false is returned.
        CSTestUtils.WriteLineMessage($"Fail to load transformation from \"{SourceCs}\" to \"{TargetCs}\".");
        return false;
      }
      catch
      {
        if (showTransformInfoDialog)
        {
          System.Windows.MessageBox.Show($"Failed to load Coordinate System Transformation from \"{SourceCs}\" to \"{TargetCs}\".", "Civil 3D Coordinate Transformation Tool", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        else
        {
          Document doc = Application.DocumentManager.MdiActiveDocument;
          Editor ed = doc.Editor;
          ed.WriteMessage($"{Environment.NewLine}Failed to load Coordinate System Transformation from \"{SourceCs}\" to \"{TargetCs}\".");
        }
        return false;
      }
    }

    /// <summary>
    /// Adds the application name to the RegApp table of the active document when it is missing.
    /// When the name already exists, the unused record object is disposed, because it was never
    /// added to the database.
    /// </summary>
    public static void AddRegAppTableRecord(string regAppName)
    {
      Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
      Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;

      using (Autodesk.AutoCAD.DatabaseServices.OpenCloseTransaction tr = doc.TransactionManager.StartOpenCloseTransaction())
      {
        Autodesk.AutoCAD.DatabaseServices.RegAppTable rat
            = (Autodesk.AutoCAD.DatabaseServices.RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);

        Autodesk.AutoCAD.DatabaseServices.RegAppTableRecord ratr
            = new Autodesk.AutoCAD.DatabaseServices.RegAppTableRecord();


        if (!rat.Has(regAppName))
        {
          rat.UpgradeOpen();
          ratr.Name = regAppName;
          rat.Add(ratr);
          tr.AddNewlyCreatedDBObject(ratr, true);
        }
        else
        {
          ratr.Dispose();
        }
        tr.Commit();
      }
    }

    /// <summary>
    /// True when any side of the drawing extents lies beyond the source system's bounds. Example: a
    /// drawing MaxX of 600000 against a source MaxX of 500000 returns true even if every other side
    /// is inside.
    /// </summary>
    private bool IsOutsideSourceCSExtent(Point3d dbExtendMin, Point3d dbExtendMax)
    {
      // get the source coordinate system extent as the limits
      var limits = Transform.GetSource();
      bool isOutsideMax = (dbExtendMax.X > limits.MaxX) || (dbExtendMax.Y > limits.MaxY);
      bool isOutsideMin = (dbExtendMin.X < limits.MinX) || (dbExtendMin.Y < limits.MinY);

      return isOutsideMin | isOutsideMax;
    }

  }
}
