/*
 * Extension and helper methods that a coordinate transformation tool uses on Civil 3D and AutoCAD
 * drawings. Most wrappers catch their own exceptions, log them through Base.WriteLine and return a
 * neutral value (false, 0, identity or a sentinel point) instead of throwing. The layer helpers
 * read the drawing's Civil object-layer settings, build a layer name from them, copy the template
 * layer under that name inside the caller's transaction and move the entity onto it.
 * BuildTransform fits a shift, rotation and uniform scale to an entity's extents. The three
 * command-line entry points read the drawing's CGEOCS system variable, prompt for their inputs,
 * store the answers in Settings.Default through GetSettingsByCmdLine, and then hand off to
 * CoordinateTransformation.TransformDrawing.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Acad = Autodesk.AutoCAD.ApplicationServices;
using AcDbLayout = Autodesk.AutoCAD.DatabaseServices.Layout;
using ACG = Autodesk.AutoCAD.Geometry;
using Base = IxteNor.Utils;
using Civil3D = Autodesk.Civil.DatabaseServices;
using Settings = BelretecCoordinateTransformation.Properties.Settings;

namespace BelretecCoordinateTransformation.Civil
{
    public static class CivilUtils
    {
        /// <summary>
        /// Returns the on-alignment flag reported by StationOffsetAcceptOutOfRange, which also
        /// writes station and offset through the ref parameters. A false result can mean the point
        /// lies beyond the alignment or that the call threw and was logged, and the return value
        /// cannot tell these apart.
        /// </summary>
        public static bool StationOffsetNoException(this Civil3D.Alignment alignment, double easting, double northing, ref double station, ref double offset)
        {
            try
            {
                bool isOnTheAlignment = false;
                alignment.StationOffsetAcceptOutOfRange(easting, northing, ref station, ref offset, ref isOnTheAlignment);
                return isOnTheAlignment;
            }
            catch (Exception ex)
            {
                Base.WriteLine($"StationOffsetNoException alignmentName={alignment.Name} easting={easting} northing={northing} exception={ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Clamps the station into the alignment's station range before asking for its plan
        /// position, so an out-of-range station gives the position at the nearer end rather than an
        /// error. For example, with stations 0 to 500, a station of 520 becomes 500. Failures are
        /// only logged, so the caller cannot tell from this method whether easting and northing
        /// were updated.
        /// </summary>
        public static void PointLocationNoException(this Civil3D.Alignment alignment, double station, double offset, ref double easting, ref double northing)
        {
            try
            {
                if (station < alignment.StartingStation)
                {
                    // The message is built before the assignment below, so it reports the station
                    // as it was passed in.
                    Base.WriteLine($"PointLocationNoException Information - station is out of range for alignment {alignment.Name}. To keep it in the range, station is changed from {station} to StartingStation {alignment.StartingStation}.");
                    station = alignment.StartingStation;
                }

                if (station > alignment.EndingStation)
                {
                    Base.WriteLine($"PointLocationNoException Information - station is out of range for alignment {alignment.Name}. To keep it in the range, station is changed from {station} to EndingStation {alignment.EndingStation}.");
                    station = alignment.EndingStation;
                }

                alignment.PointLocation(station, offset, ref easting, ref northing);
            }
            catch (Exception ex)
            {
                Base.WriteLine($"PointLocationNoException has exception. alignmentName={alignment.Name} station={station} offset={offset} exception={ex.Message}");
            }
        }

        /// <summary>
        /// Gets the object layer setting for the entity's type. If not found, returns null.
        /// </summary>
        public static Autodesk.Civil.Settings.SettingsObjectLayer GetObjectLayerSettings(this Civil3D.Entity civilEntity)
        {
            // Returns null for a null entity, a missing Civil document or settings, and any entity
            // type not in the list below, such as a surface.
            if (civilEntity == null)
            {
                return null;
            }
            // The Civil document is taken from the entity's own database, not from the active
            // document, so the entity's drawing supplies the settings.
            var doc = Autodesk.Civil.ApplicationServices.CivilDocument.GetCivilDocument(civilEntity.Database);
            if (doc == null)
            {
                return null;
            }
            var objectLayerSettings = doc.Settings.DrawingSettings.ObjectLayerSettings;
            if (objectLayerSettings == null)
            {
                return null;
            }

            // Each supported Civil type maps to one object-layer setting. Alignment and profile
            // label groups use the labeling settings rather than the alignment or profile
            // settings.
            if (civilEntity is Civil3D.Alignment)
            {
                return objectLayerSettings.GetObjectLayerSetting(Autodesk.Civil.Settings.SettingsObjectLayerType.Alignment);
            }
            else if (civilEntity is Civil3D.ProfileView)
            {
                return objectLayerSettings.GetObjectLayerSetting(Autodesk.Civil.Settings.SettingsObjectLayerType.ProfileView);
            }
            else if (civilEntity is Civil3D.Profile)
            {
                return objectLayerSettings.GetObjectLayerSetting(Autodesk.Civil.Settings.SettingsObjectLayerType.Profile);
            }
            else if (civilEntity is Civil3D.SampleLine)
            {
                return objectLayerSettings.GetObjectLayerSetting(Autodesk.Civil.Settings.SettingsObjectLayerType.SampleLine);
            }
            else if (civilEntity is Civil3D.AlignmentLabelGroup)
            {
                return objectLayerSettings.GetObjectLayerSetting(Autodesk.Civil.Settings.SettingsObjectLayerType.AlignmentLabeling);
            }
            else if (civilEntity is Civil3D.ProfileLabelGroup)
            {
                return objectLayerSettings.GetObjectLayerSetting(Autodesk.Civil.Settings.SettingsObjectLayerType.ProfileLabeling);
            }

            return null;
        }

        /// <summary>
        /// Creates a new layer copied from fromLayerName, puts layer name to toLayerName.
        /// </summary>
        /// <param name="fromLayerName">Copy from layer</param>
        /// <param name="toLayerName">To layer name. If the name is taken, a numbered suffix is added</param>
        static bool TryCopyAcadLayer(string fromLayerName, ref string toLayerName, Autodesk.AutoCAD.DatabaseServices.Database curDatabase, Autodesk.AutoCAD.DatabaseServices.Transaction tr)
        {
            // A null database falls back to the active document's database. The transaction passed
            // in is used to open and add records in it.
            if (curDatabase == null)
            {
                curDatabase = Acad.Core.Application.DocumentManager.MdiActiveDocument.Database;
            }
            if (curDatabase == null)
            {
                return false;
            }

            Autodesk.AutoCAD.DatabaseServices.LayerTable layerTable;
            // An empty source name or an empty target name stops the copy before the layer table
            // is opened.
            if(string.IsNullOrEmpty(fromLayerName) || string.IsNullOrEmpty(toLayerName))
            {
                return false;
            }

            // Long target names are cut to 255 characters, the same limit passed to
            // CreateLayerName when a suffix is added.
            if (toLayerName.Length > 255)
            {
                toLayerName = toLayerName.Substring(0, 255);
            }

            try
            {
                // The table is opened for write because a new record is added to it further down.
                layerTable = tr.GetObject(curDatabase.LayerTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.LayerTable;
                if (layerTable == null)
                {
                    return false;
                }
                if (!layerTable.Has(fromLayerName))
                {
                    return false;
                }
                var fromLayerId = layerTable[fromLayerName];
                if (fromLayerId.IsValid)
                {
                    Autodesk.AutoCAD.DatabaseServices.LayerTableRecord fromLayer = tr.GetObject(fromLayerId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.LayerTableRecord;
                    if (fromLayer == null)
                    {
                        return false;
                    }

                    // The suffix is always added to the base name, not to the previous attempt. If
                    // "C-Main" and "C-Main-1" both exist, the loop tries "C-Main-1" and then
                    // "C-Main-2", and stops at the first free name. Because toLayerName is a ref
                    // parameter, the caller gets that final name back.
                    int suffixIndex = 0;
                    var baseToLayerName = toLayerName;
                    while (layerTable.Has(toLayerName))
                    {
                        suffixIndex++;
                        toLayerName = CreateLayerName(baseToLayerName, suffixIndex, 255);
                    }

                    // Colour, visibility, lock, plot, linetype, lineweight and viewport defaults
                    // are copied from the template. The description is set to the new name rather
                    // than copied.
                    Autodesk.AutoCAD.DatabaseServices.LayerTableRecord toLayer = new Autodesk.AutoCAD.DatabaseServices.LayerTableRecord();
                    if (toLayer != null)
                    {
                        toLayer.Name = toLayerName;
                        toLayer.Description = toLayerName;
                        toLayer.Color = fromLayer.Color;

                        toLayer.IsFrozen = fromLayer.IsFrozen;

                        toLayer.IsLocked = fromLayer.IsLocked;

                        toLayer.IsOff = fromLayer.IsOff;

                        toLayer.IsPlottable = fromLayer.IsPlottable;

                        toLayer.LinetypeObjectId = fromLayer.LinetypeObjectId;

                        toLayer.LineWeight = fromLayer.LineWeight;

                        toLayer.ViewportVisibilityDefault = fromLayer.ViewportVisibilityDefault;

                        var toLayerId = layerTable.Add(toLayer);
                        if (toLayerId.IsValid)
                        {
                            // Transparency is copied only after Add has returned a valid id for
                            // the new record.
                            toLayer.Transparency = fromLayer.Transparency;
                            // Registering the record with the transaction ties it to tr, so the
                            // new layer is committed or rolled back with the caller's transaction.
                            tr.AddNewlyCreatedDBObject(toLayer, true);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into false. By then toLayerName may already
                // hold a suffixed name that was never created.
                Base.WriteLine("TryCopyAcadLayer Exception=" + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Appends "-N" and, when the result is longer than the limit, shortens the base so the
        /// suffix still fits. Example: a 255-character base with suffix "-3" keeps the first 253
        /// characters and ends in "-3", giving 255 in total.
        /// </summary>
        private static string CreateLayerName(string baseToLayerName, int suffixIndex, int MAX_LAYER_NAME_LENGTH)
        {
            string suffixString = $"-{suffixIndex}";
            string toLayerName = baseToLayerName + suffixString;
            if (toLayerName.Length > MAX_LAYER_NAME_LENGTH)
            {
                toLayerName = baseToLayerName.Substring(0, MAX_LAYER_NAME_LENGTH - suffixString.Length) + suffixString;
            }

            return toLayerName;
        }

        /// <summary>
        /// Builds a layer name from the entity's object-layer setting, creates a copy of the
        /// setting's layer under that name and moves the entity onto it. With a Suffix modifier of
        /// "-*" and LayerName "C-ALGN", an entity named "Main" gets "C-ALGN-Main". A None modifier
        /// returns true without creating anything, so createdLayerName stays empty.
        /// </summary>
        static bool CreateAndSetLayerBySetting(this Civil3D.Entity civilEntity, Autodesk.AutoCAD.DatabaseServices.Transaction tr, string givenEntityName, out string createdLayerName)
        {
            createdLayerName = string.Empty;
            var objectLayerSetting = GetObjectLayerSettings(civilEntity);
            if (objectLayerSetting == null)
            {
                return false;
            }

            string layerName = string.Empty;
            switch (objectLayerSetting.Modifier)
            {
                case Autodesk.Civil.Settings.ObjectLayerModifierType.None:
                    return true;
                case Autodesk.Civil.Settings.ObjectLayerModifierType.Prefix:
                    layerName = objectLayerSetting.ModifierValue + objectLayerSetting.LayerName;
                    break;
                case Autodesk.Civil.Settings.ObjectLayerModifierType.Suffix:
                    layerName = objectLayerSetting.LayerName + objectLayerSetting.ModifierValue;
                    break;
                default:
                    Base.WriteLine("SetLayerBySetting code should not go here.");
                    return false;
            }

            // The "*" wildcard takes the given name when one is supplied. Otherwise it takes the
            // entity's own Name.
            if (string.IsNullOrEmpty(givenEntityName))
            {
                layerName = layerName.Replace("*", civilEntity.Name);
            }
            else
            {
                layerName = layerName.Replace("*", givenEntityName);
            }

            // The unmodified LayerName from the setting is the template that gets copied. If that
            // layer does not exist, false is returned and the entity keeps its current layer.
            if (TryCopyAcadLayer(objectLayerSetting.LayerName, ref layerName, civilEntity.Database, tr))
            {
                try
                {
                    // If setting the layer throws, false is returned even though the new layer has
                    // already been added in the transaction.
                    civilEntity.Layer = layerName;
                    createdLayerName = layerName;
                }
                catch (Exception ex)
                {
                    Base.WriteLine($"Set layer of {civilEntity.Name} to \"{layerName}\" throws exception={ex.Message}");
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Public entry that uses the entity's own Name for the "*" wildcard. It also catches
        /// exceptions thrown before the inner method's own try block, such as those from reading
        /// the settings.
        /// </summary>
        public static bool CreateAndSetLayerBySetting(this Civil3D.Entity civilEntity,
            Autodesk.AutoCAD.DatabaseServices.Transaction tr)
        {
            try
            {
                return CreateAndSetLayerBySetting(civilEntity, tr, string.Empty, out _);
            }
            catch (Exception ex)
            {
                Base.WriteLine("CreateAndSetLayerBySetting Exception=" + ex.Message);
            }
            return false;
        }

        /// <summary>Convert an ObjectIdCollection to a List of ObjectId objects</summary>
        /// <param name="objectIdCollection">ObjectIdCollection</param>
        /// <returns>List of ObjectId objects</returns>
        public static List<Autodesk.AutoCAD.DatabaseServices.ObjectId> ToList(this Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection objectIdCollection)
        {
            // Copies the ids in the collection's enumeration order. An empty collection gives an
            // empty list.
            List<Autodesk.AutoCAD.DatabaseServices.ObjectId> objectIds = new List<Autodesk.AutoCAD.DatabaseServices.ObjectId>();

            foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in objectIdCollection)
            {
                objectIds.Add(id);
            }

            return objectIds;
        }

        /// <summary>
        /// Gives each sample line group its own layer named after the group, not after the
        /// individual sample lines. Only the first sample line in a group creates the layer, and
        /// the rest of that group are moved onto it. Nothing is done when the alignment is null.
        /// </summary>
        public static void CreateAndSetLayerBySettingForSampleLineIds(this Civil3D.Alignment alignment, Autodesk.AutoCAD.DatabaseServices.Transaction tr)
        {
            if(alignment == null)
            {
                return;
            }

            var sampleLineGroupIds = alignment.GetSampleLineGroupIds();
            foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId sampleLineGroupId in sampleLineGroupIds)
            {
                // Groups are only read, while each sample line below is opened for write because
                // its Layer is changed.
                var sampleLineGroup = tr.GetObject(sampleLineGroupId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Civil3D.SampleLineGroup;
                if (sampleLineGroup != null)
                {
                    var givenEntityName = sampleLineGroup.Name;
                    var sampleLineIds = sampleLineGroup.GetSampleLineIds();
                    // Reset for every group, so a layer created for one group is never reused for
                    // the next.
                    string layerName = string.Empty;
                    foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId sampleLineId in sampleLineIds)
                    {
                        try
                        {
                            var sampleLine = tr.GetObject(sampleLineId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Civil3D.SampleLine;
                            if (sampleLine != null)
                            {
                                // While no layer name has been produced, each sample line retries
                                // creation. This happens after a failed copy or with a None
                                // modifier, which leaves the name empty.
                                if(string.IsNullOrEmpty(layerName))
                                {
                                    sampleLine.CreateAndSetLayerBySetting(tr, givenEntityName, out layerName);
                                }
                                else
                                {
                                    sampleLine.Layer = layerName;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one sample line is logged and the loop moves on to the
                            // next line in the group.
                            Base.WriteLine("CreateAndSetLayerBySettingForSampleLineIds Exception=" + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves a 2D entity by the matrix fitted to its extents. An identity matrix, which
        /// includes BuildTransform's result after an error, leaves the entity untouched.
        /// </summary>
        internal static void ApplyCSTransform2D(this Autodesk.AutoCAD.DatabaseServices.Entity ent, bool useGlobalMatrix = false)
        {
            try
            {
                GetExtent(ent, out var extents);
                Autodesk.AutoCAD.Geometry.Matrix3d mat = GetTransform2D(extents);
                if (mat != Autodesk.AutoCAD.Geometry.Matrix3d.Identity)
                {
                    ent.TransformBy(mat);
                }
            }
            catch (Exception ex)
            {
                Base.WriteLine("ApplyCSTransform2D exception=" + ex.Message);
            }
        }

        /// <summary>
        /// When GeometricExtents throws, the shared extents held in
        /// CoordinateTransformation.dbExtents3D are used instead, so the entity is moved with that
        /// fitted matrix rather than skipped.
        /// </summary>
        static void GetExtent(Autodesk.AutoCAD.DatabaseServices.Entity ent, out Autodesk.AutoCAD.DatabaseServices.Extents3d extents)
        {
            try
            {
                extents = ent.GeometricExtents;
            }
            catch
            {
                extents = CoordinateTransformation.dbExtents3D;
            }
        }

        /// <summary>
        /// Same steps as ApplyCSTransform2D, but the Z values of the extents take part in the fit.
        /// </summary>
        internal static void ApplyCSTransform3D(this Autodesk.AutoCAD.DatabaseServices.Entity ent, bool useGlobalMatrix = false)
        {
            try
            {
                GetExtent(ent, out var extents);
                Autodesk.AutoCAD.Geometry.Matrix3d mat = GetTransform3D(extents);
                if (mat != Autodesk.AutoCAD.Geometry.Matrix3d.Identity)
                {
                    ent.TransformBy(mat);
                }
            }
            catch (Exception ex)
            {
                Base.WriteLine("ApplyCSTransform3D exception=" + ex.Message);
            }
        }

        /// <summary>
        /// The 2D variant sets Z to zero on both corners before and after mapping, so elevations do
        /// not affect the shift or the scale.
        /// </summary>
        public static Autodesk.AutoCAD.Geometry.Matrix3d GetTransform2D(Autodesk.AutoCAD.DatabaseServices.Extents3d extents)
        {
            return BuildTransform(extents, true);
        }

        public static Autodesk.AutoCAD.Geometry.Matrix3d GetTransform3D(Autodesk.AutoCAD.DatabaseServices.Extents3d extents)
        {
            return BuildTransform(extents, false);
        }

        /// <summary>
        /// Maps the extents' min and max corners through the Transform extension and fits a shift,
        /// a rotation about Z and a uniform scale to those two points. It is not a full
        /// reprojection of the entity. The matrices apply right to left: shift, then rotate and
        /// scale about the mapped min corner. Example: extents (0,0)-(100,0) mapped to
        /// (10,5)-(10,205) give a shift of (10,5), a rotation of +90 degrees and a scale of 2.
        /// Tracing (100,0) through these steps gives (110,5), then (10,105), then (10,205).
        /// </summary>
        public static Autodesk.AutoCAD.Geometry.Matrix3d BuildTransform(Autodesk.AutoCAD.DatabaseServices.Extents3d extents, bool is2d)
        {
            try
            {
                ACG.Point3d origPt0 = new ACG.Point3d(extents.MinPoint.X,
                    extents.MinPoint.Y,
                    is2d ? 0 : extents.MinPoint.Z);
                ACG.Point3d origPt1 = new ACG.Point3d(extents.MaxPoint.X,
                    extents.MaxPoint.Y,
                    is2d ? 0 : extents.MaxPoint.Z);

                ACG.Point3d xformedPt0 = origPt0.Transform();
                ACG.Point3d xformedPt1 = origPt1.Transform();

                ACG.Point3d finalPt0 = new ACG.Point3d(xformedPt0.X,
                    xformedPt0.Y,
                    is2d ? 0 : xformedPt0.Z);
                ACG.Point3d finalPt1 = new ACG.Point3d(xformedPt1.X,
                    xformedPt1.Y,
                    is2d ? 0 : xformedPt1.Z);

                // The shift carries the original min corner onto its mapped position, which the
                // rotation and scaling then use as their fixed point.
                ACG.Matrix3d translation = ACG.Matrix3d.Displacement(origPt0.GetVectorTo(finalPt0));

                ACG.Vector3d vectorToTransform = origPt0.GetVectorTo(origPt1);
                ACG.Vector3d transformedVector = finalPt0.GetVectorTo(finalPt1);

                ACG.Plane planeZ = new ACG.Plane(ACG.Point3d.Origin, ACG.Vector3d.ZAxis);

                // The angle is the change in plan direction of the diagonal between the two
                // corners. Only the XY projection counts, because both angles are measured on the
                // XY plane.
                ACG.Matrix3d rotation = ACG.Matrix3d.Rotation(
                    transformedVector.AngleOnPlane(planeZ) - vectorToTransform.AngleOnPlane(planeZ),
                    ACG.Vector3d.ZAxis, finalPt0);

                double scale = 1.0;
                // Degenerate extents, where the two corners coincide, keep a scale of 1 instead of
                // dividing by a zero length.
                if (!vectorToTransform.Length.EqualsEx(0))
                {
                    scale = transformedVector.Length / vectorToTransform.Length;
                }
                var scaling = ACG.Matrix3d.Scaling(scale, finalPt0);

                return scaling * (rotation * translation);
            }
            catch (Exception ex)
            {
                // Returning identity on error lets ApplyCSTransform2D and ApplyCSTransform3D skip
                // TransformBy.
                Base.WriteErrorLine("BuildTransform exception=" + ex.Message);
                return Autodesk.AutoCAD.Geometry.Matrix3d.Identity;
            }
        }

        /// <summary>
        /// Opens the entity's layer for read, with erased objects not opened. A layer that is
        /// missing or cannot be cast counts as neither locked nor frozen.
        /// </summary>
        public static bool IsLayerLockedOrFrozen(Autodesk.AutoCAD.DatabaseServices.Transaction tr, Autodesk.AutoCAD.DatabaseServices.Entity ent)
        {
            Autodesk.AutoCAD.DatabaseServices.LayerTableRecord lyr =
                tr.GetObject(ent.LayerId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false) as Autodesk.AutoCAD.DatabaseServices.LayerTableRecord;
            return (lyr != null && (lyr.IsLocked || lyr.IsFrozen));
        }

        /// <summary>
        /// Asks the command-line questions in a fixed order, offering each stored setting as the
        /// default, and writes each answer to Settings.Default at once. A cancel returns false, but
        /// answers given before it stay stored. Any flag other than VerticalDatum or Projection
        /// gets only the first four questions.
        /// </summary>
        static bool GetSettingsByCmdLine(TransformFlag transformFlag)
        {
            Settings settings = Settings.Default;

            bool isAllow = false;
            if(!CSTestUtils.GetKeyworkYes(Resources.Resource.UnlockLayers, settings.Transform_UnlockLayers, out isAllow))
            {
                return false;
            }
            settings.Transform_UnlockLayers = isAllow;

            if (!CSTestUtils.GetKeyworkYes(Resources.Resource.BindExplodeXrefs, settings.Transform_BindExplodeXrefs, out isAllow))
            {
                return false;
            }
            settings.Transform_BindExplodeXrefs = isAllow;

            if (!CSTestUtils.GetKeyworkYes(Resources.Resource.UnLockCOGO, settings.Transform_UnlockCogoPoints, out isAllow))
            {
                return false;
            }
            settings.Transform_UnlockCogoPoints = isAllow;

            if (!CSTestUtils.GetKeyworkYes(Resources.Resource.CopySurveyData, settings.Transform_CopySurveyData, out isAllow))
            {
                return false;
            }
            settings.Transform_CopySurveyData = isAllow;

            // Only a vertical datum transform asks for the grid interpolation method. The stored
            // value is the integer of the chosen VerticalDatumInterpolation member.
            if (transformFlag == TransformFlag.VerticalDatum)
            {
                var listAllowedValues = new List<string> {
                    Resources.Resource.KeywordBilinear,
                    Resources.Resource.KeywordInverse
                };
                var keywordGridMethod = CSTestUtils.GetKeyword(Resources.Resource.VerticalDatumGridMethod, listAllowedValues, Resources.Resource.KeywordBilinear);
                if (keywordGridMethod == Resources.Resource.KeywordBilinear)
                {
                    settings.Transform_VerticalInterpolation = (int)IxteNor.GeoidElevationTool.VerticalDatumInterpolation.Bilinear;
                }
                else if (keywordGridMethod == Resources.Resource.KeywordInverse)
                {
                    settings.Transform_VerticalInterpolation = (int)IxteNor.GeoidElevationTool.VerticalDatumInterpolation.Inverse;
                }
                else
                {
                    return false;
                }
            }
            else if (transformFlag == TransformFlag.Projection)
            {
                // This question always defaults to yes rather than to the stored
                // Transform_AdjustAlignmentGeometry value.
                if (CSTestUtils.GetKeyworkYes(Resources.Resource.PromptMsgSweeten, true, out isAllow))
                {
                    settings.Transform_AdjustAlignmentGeometry = isAllow;
                }
                else
                {
                    return false;
                }

                // Whether to keep the transformed alignment is asked only when geometry adjustment
                // is on. Otherwise the stored value is left as it was.
                if (settings.Transform_AdjustAlignmentGeometry)
                {
                    if (CSTestUtils.GetKeyworkYes(Resources.Resource.PromptMsgKeepTransformedAlignment, settings.Transform_KeepTransformedAlignment, out isAllow))
                    {
                        settings.Transform_KeepTransformedAlignment = isAllow;
                    }
                    else
                    {
                        return false;
                    }
                }

                if (CSTestUtils.GetKeyworkYes(Resources.Resource.PromptMsgMaintainLocation, settings.Transform_LocationBaseEventPoints, out isAllow))
                {
                    settings.Transform_LocationBaseEventPoints = isAllow;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Projection transform from the command line. The source comes from CGEOCS, and an empty
        /// value means the drawing has no coordinate system. The target is typed in. Loading the
        /// transformation is checked before any settings questions, so the user is not asked about
        /// options for a pair that cannot load.
        /// </summary>
        public static bool CoordinateSystemTransformationCommandLine()
        {
            string sourceCs = Acad.Core.Application.GetSystemVariable("CGEOCS").ToString();
            if (sourceCs == "")
            {
                CSTestUtils.WriteLineMessage(Resources.Resource.MsgNoCS);
                return false;
            }

            var editor = Acad.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            var pr = editor.GetString(new Autodesk.AutoCAD.EditorInput.PromptStringOptions("\nTarget CS:"));
            if (pr.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                return false;
            }

            // Upper-cased for the names passed on. The comparison with the source already ignores
            // case.
            string targetCs = pr.StringResult.ToUpper();
            if (targetCs.Equals(sourceCs, StringComparison.OrdinalIgnoreCase))
            {
                CSTestUtils.WriteLineMessage(Resources.Resource.MsgSameCoordinateSystem);
                return false;
            }

            if (Base.CSLoad(sourceCs, targetCs) == null)
            {
                CSTestUtils.WriteLineMessage($"Failed to load Coordinate System Transformation from \"{sourceCs}\" to \"{targetCs}\".");

                return false;
            }

            if (!GetSettingsByCmdLine(TransformFlag.Projection))
            {
                return false;
            }

            CSTestUtils.WriteLineMessage(Resources.Resource.MsgTransformationStarts);

            CoordinateTransformation cs = new CoordinateTransformation();
            // No geoid files and a unit scale of 1.0 are passed because only the horizontal system
            // changes here.
            cs.TransformDrawing(TransformFlag.Projection, sourceCs, targetCs, null, null, 1.0);

            CSTestUtils.WriteLineMessage(Resources.Resource.MsgTransformationDone);

            return true;
        }

        /// <summary>
        /// Vertical datum transform. The source datum comes from the drawing when one was recorded,
        /// otherwise it is prompted for. Both datum names must match a Name in the geoid library
        /// exactly. The horizontal system is passed as both source and target, so only elevations
        /// change.
        /// </summary>
        public static bool VerticalDatumTransformCommandLine()
        {
            string sourceCs = Acad.Core.Application.GetSystemVariable("CGEOCS").ToString();
            if (sourceCs == "")
            {
                CSTestUtils.WriteLineMessage(Resources.Resource.MsgNoCS);
                return false;
            }

            var editor = Acad.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            bool foundInDrawing = TransformationUtilities.GetLatestVerticalCSTransFromDrawing(out string sourceDatum, out short verticalInterpolation_InDwg, out double verticalUnitScaleForCore);
            var selectedSourceDatum = sourceDatum;

            // A recorded datum is used without asking, and the user is only shown its name and
            // interpolation method.
            if (foundInDrawing && !string.IsNullOrEmpty(sourceDatum))
            {
                PrintCmdlineMsgForDatum(sourceDatum, verticalInterpolation_InDwg);
            }
            else
            {
                var promptStringOptions = new Autodesk.AutoCAD.EditorInput.PromptStringOptions("\nSource Vertical Datum")
                {
                    DefaultValue = sourceDatum,
                    UseDefaultValue = true
                };

                selectedSourceDatum = editor.GetString(promptStringOptions).StringResult;
            }

            var libraries = IxteNor.GeoidModelLibrary.GetGeoidLibrary();
            IxteNor.GeoidModelFile srcDatum = null;
            // The loop does not stop at the first match, so if two library entries share a name
            // the last one wins.
            foreach (KeyValuePair<string, IxteNor.GeoidModelFile> kvp in libraries)
            {
                if (kvp.Value.Name == selectedSourceDatum)
                {
                    srcDatum = kvp.Value;
                }
            }

            if (srcDatum == null)
            {
                CSTestUtils.WriteLineMessage(Resources.Resource.InvalidVerticalDatum);
                return false;
            }

            // The target prompt defaults to CoordinateTransformation.Ellipsoid when the user just
            // presses Enter.
            var targetDatumPromptOptions = new Autodesk.AutoCAD.EditorInput.PromptStringOptions("\nTarget Vertical Datum")
            {
                DefaultValue = CoordinateTransformation.Ellipsoid,
                UseDefaultValue = true
            };

            var pr = editor.GetString(targetDatumPromptOptions);
            // This check compares the raw strings with case, before either name is looked up in
            // the library.
            if (selectedSourceDatum == pr.StringResult)
            {
                CSTestUtils.WriteLineMessage(Resources.Resource.MsgSameVerticalDatum);
                return false;
            }

            IxteNor.GeoidModelFile destDatum = null;
            foreach (KeyValuePair<string, IxteNor.GeoidModelFile> kvp in libraries)
            {
                if (kvp.Value.Name == pr.StringResult)
                {
                    destDatum = kvp.Value;
                }
            }

            if (destDatum == null)
            {
                CSTestUtils.WriteLineMessage(Resources.Resource.InvalidVerticalDatum);
                return false;
            }

            if (!GetSettingsByCmdLine(TransformFlag.VerticalDatum))
            {
                return false;
            }

            CSTestUtils.WriteLineMessage(Resources.Resource.MsgTransformationStarts);

            CoordinateTransformation cs = new CoordinateTransformation();
            cs.TransformDrawing(TransformFlag.VerticalDatum, sourceCs, sourceCs, srcDatum, destDatum, 1.0);

            CSTestUtils.WriteLineMessage(Resources.Resource.MsgTransformationDone);

            return true;
        }

        /// <summary>
        /// A negative interpolation value means no method was recorded, and only the datum name is
        /// printed. Any value other than Bilinear is reported as Inverse.
        /// </summary>
        public static void PrintCmdlineMsgForDatum(string sourceDatum, short verticalInterpolation_InDwg)
        {
            if (verticalInterpolation_InDwg >= 0)
            {
                var method = verticalInterpolation_InDwg == (int)IxteNor.GeoidElevationTool.VerticalDatumInterpolation.Bilinear ? Resources.Resource.KeywordBilinear : Resources.Resource.KeywordInverse;
                CSTestUtils.WriteLineMessage($"{Resources.Resource.MsgCurrentSourceVerticalDatum} {sourceDatum}, Datum Grid Interpolation Method is {method}");
            }
            else
            {
                CSTestUtils.WriteLineMessage($"{Resources.Resource.MsgCurrentSourceVerticalDatum} {sourceDatum}");
            }
        }

        public static void MessageBoxShow(string message)
        {
            System.Windows.Forms.MessageBox.Show(message, BelretecCoordinateTransformation.Resources.Resource.CSToolCaption);
        }

        /// <summary>
        /// Vertical unit conversion between the two foot definitions, allowed only when the
        /// drawing's coordinate system uses feet. The direction is chosen from a recorded scale or
        /// from the user, and the matching scale from GetFootScale is passed to TransformDrawing.
        /// </summary>
        public static bool VerticalUnitsTransformationCommandLine()
        {
            string sourceCs = Acad.Core.Application.GetSystemVariable("CGEOCS").ToString();
            if (string.IsNullOrEmpty(sourceCs))
            {
                CSTestUtils.WriteLineMessage(Resources.Resource.MsgNoCS);
                return false;
            }

            sourceCs = sourceCs.ToUpper();
            if (!IsCSUnitFeet(sourceCs))
            {
                CSTestUtils.WriteLineMessage(Resources.Resource.MsgWrongCSOnUnitConversion);
                return false;
            }

            var usFootToInternationalFoot = CoordinateTransformation.Settings.Transform_USFootToInternationalFoot;
            // A recorded scale other than 1 means an earlier conversion exists, and this run
            // chooses the opposite direction. A recorded 0.999998, the scale for false, selects
            // true and the scale 1.000002000004. The product of the two scales is 1 to within
            // rounding.
            if (TransformationUtilities.GetLatestVerticalCSTransFromDrawing(out _, out _, out double verticalUnitScaleForCore) && !verticalUnitScaleForCore.EqualsEx(1.0))
            {
                usFootToInternationalFoot = verticalUnitScaleForCore.EqualsEx(GetFootScale(false));
                CSTestUtils.WriteLineMessage(usFootToInternationalFoot ? Resources.Resource.MsgCurrentUSFootToIFoot : Resources.Resource.MsgCurrentIFootToUSFoot);
            }
            else
            {
                // With no earlier conversion, the default answer is the opposite of the last
                // stored direction.
                if (!CSTestUtils.GetKeyworkYes(Resources.Resource.MsgUSFootToInternationalFoot, !CoordinateTransformation.Settings.Transform_USFootToInternationalFoot, out var isAllow))
                {
                    return false;
                }
                usFootToInternationalFoot = isAllow;
            }

            if (!GetSettingsByCmdLine(TransformFlag.VerticalUnits))
            {
                return false;
            }

            CSTestUtils.WriteLineMessage(Resources.Resource.MsgTransformationStarts);

            // The chosen direction is stored only after every prompt has succeeded, so a cancel
            // leaves the stored value unchanged.
            CoordinateTransformation.Settings.Transform_USFootToInternationalFoot = usFootToInternationalFoot;
            CoordinateTransformation cs = new CoordinateTransformation();
            cs.TransformDrawing(TransformFlag.VerticalUnits, sourceCs, sourceCs, null, null, GetFootScale(usFootToInternationalFoot));

            CSTestUtils.WriteLineMessage(Resources.Resource.MsgTransformationDone);

            return true;
        }

        /// <summary>
        /// True for both foot unit codes, Foot and InternationalFoot. Any other unit, such as
        /// metres, rejects the unit conversion.
        /// </summary>
        public static bool IsCSUnitFeet(string sourceCs)
        {
            var csDef = Autodesk.Infrastructure.SpatialReferenceMgd.CoordinateReferenceSystemUtil.GetCoordinateReferenceSystem(sourceCs);

            return csDef.UnitCode == Autodesk.Infrastructure.SpatialReferenceMgd.UnitCode.Foot ||
                csDef.UnitCode == Autodesk.Infrastructure.SpatialReferenceMgd.UnitCode.InternationalFoot;
        }

        /// <summary>
        /// The two return values are reciprocals of each other, to the precision written, so
        /// applying one after the other restores the original heights.
        /// </summary>
        public static double GetFootScale(bool usFoot2IFoot)
        {
            if (usFoot2IFoot)
            {
                return 1.000002000004;
            }

            return 0.999998;
        }

        /// <summary>
        /// Sentinel point returned by the PassThroughPoint wrappers below when the property cannot
        /// be read.
        /// </summary>
        internal static ACG.Point2d MaxValuePoint2d()
        {
            return new ACG.Point2d(double.MaxValue, double.MaxValue);
        }

        /// <summary>
        /// Each PassThroughPoint wrapper returns the property's value, or MaxValuePoint2d if
        /// reading it throws, so a failed read can be told apart by its double.MaxValue
        /// coordinates.
        /// </summary>
        internal static ACG.Point2d PassThroughPoint1(this Civil3D.AlignmentSubEntityArc alignSubArc)
        {
            try
            {
                return alignSubArc.PassThroughPoint1;
            }
            catch
            {
                return MaxValuePoint2d();
            }
        }

        internal static ACG.Point2d PassThroughPoint2(this Civil3D.AlignmentSubEntityArc alignSubArc)
        {
            try
            {
                return alignSubArc.PassThroughPoint2;
            }
            catch
            {
                return MaxValuePoint2d();
            }
        }

        internal static ACG.Point2d PassThroughPoint3(this Civil3D.AlignmentSubEntityArc alignSubArc)
        {
            try
            {
                return alignSubArc.PassThroughPoint3;
            }
            catch
            {
                return MaxValuePoint2d();
            }
        }

        /// <summary>
        /// Same wrapper for a whole alignment arc rather than a sub-entity arc.
        /// </summary>
        internal static ACG.Point2d PassThroughPoint1(this Civil3D.AlignmentArc alignArc)
        {
            try
            {
                return alignArc.PassThroughPoint1;
            }
            catch
            {
                return MaxValuePoint2d();
            }
        }

        internal static ACG.Point2d PassThroughPoint2(this Civil3D.AlignmentArc alignArc)
        {
            try
            {
                return alignArc.PassThroughPoint2;
            }
            catch
            {
                return MaxValuePoint2d();
            }
        }

        internal static ACG.Point2d PassThroughPoint3(this Civil3D.AlignmentArc alignArc)
        {
            try
            {
                return alignArc.PassThroughPoint3;
            }
            catch
            {
                return MaxValuePoint2d();
            }
        }

        /// <summary>
        /// Line sub-entities have only two pass-through points, so only two wrappers exist for
        /// them.
        /// </summary>
        internal static ACG.Point2d PassThroughPoint1(this Civil3D.AlignmentSubEntityLine alignSubLine)
        {
            try
            {
                return alignSubLine.PassThroughPoint1;
            }
            catch
            {
                return MaxValuePoint2d();
            }
        }

        internal static ACG.Point2d PassThroughPoint2(this Civil3D.AlignmentSubEntityLine alignSubLine)
        {
            try
            {
                return alignSubLine.PassThroughPoint2;
            }
            catch
            {
                return MaxValuePoint2d();
            }
        }

        /// <summary>
        /// Same wrappers for a whole alignment line.
        /// </summary>
        internal static ACG.Point2d PassThroughPoint1(this Civil3D.AlignmentLine alignLine)
        {
            try
            {
                return alignLine.PassThroughPoint1;
            }
            catch
            {
                return MaxValuePoint2d();
            }
        }

        internal static ACG.Point2d PassThroughPoint2(this Civil3D.AlignmentLine alignLine)
        {
            try
            {
                return alignLine.PassThroughPoint2;
            }
            catch
            {
                return MaxValuePoint2d();
            }
        }

        /// <summary>
        /// Returns 0 both when the surface has no operations collection and when reading it throws.
        /// A result of 0 therefore does not show which of these happened.
        /// </summary>
        internal static int OperationsCount(this Civil3D.TinSurface tinSurface)
        {
            try
            {
                if (tinSurface.Operations != null)
                {
                    return tinSurface.Operations.Count;
                }
            }
            catch
            {
                // Against COM error
            }

            return 0;
        }
    }
}
