/*
 * Transforms Civil 3D alignments and the objects hanging off them (view frames, match lines,
 * profiles) during a coordinate transformation run, and reports the operations applied as
 * TransformType flags. An alignment goes through two passes. Transformation filters out connected,
 * offset, data-referenced, zero-length or unrecorded alignments, then either applies the 2D
 * transform or, in vertical mode, recomputes finished-grade PVI elevations.
 * TransformationSecondStep can keep a copy, restore designed arc and spiral values, and re-station
 * sample lines, PVIs, design speeds and station equations from event points recorded before the
 * transform. State is shared through static collections on CoordinateTransformation, keyed by
 * alignment name, profile name or object id, and these must be filled before the passes run.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using CivApp = Autodesk.Civil.ApplicationServices;
using Entity = Autodesk.Civil.DatabaseServices.Entity;
using Utils = IxteNor.Utils;

namespace BelretecCoordinateTransformation.Civil
{
    /// <summary>
    /// Contains extension methods to adjust (if required) and transform the alignment
    /// using the active transformation and datum surface.
    /// </summary>
    public static class AlignmentExtension
    {
        /// <summary>
        /// Station tolerance used to pair recorded event points with current stations. For example,
        /// a recorded station of 120.00005 matches a current station of 120.0, because the
        /// difference 0.00005 is below 0.0001.
        /// </summary>
        private const double Tol = 0.0001;

        /// <summary>
        /// View frames only get the 2D transform, so the result reports Move and Rotate without
        /// Scale.
        /// </summary>
        public static TransformType Transformation(this ViewFrame viewFrame)
        {
            CivilUtils.ApplyCSTransform2D(viewFrame, false);
            return TransformType.Move | TransformType.Rotate;
        }
        /// <summary>
        /// Match lines get the same 2D-only handling as view frames and report Move and Rotate.
        /// </summary>
        public static TransformType Transformation(this MatchLine matchLine)
        {
            CivilUtils.ApplyCSTransform2D(matchLine, false);
            return TransformType.Move | TransformType.Rotate;
        }
        /// <summary>
        /// First pass for an alignment. Any exception is logged with the alignment name and
        /// reported as Skipped, so one bad alignment does not stop the run.
        /// </summary>
        public static TransformType Transformation(this Alignment alignment)
        {
            try
            {
                // Any result other than Continue goes straight back to the caller. For example, an
                // offset alignment in horizontal mode yields Automatic.
                var cont = FilterAlignment(alignment);
                if (cont != TransformType.Continue)
                    return cont;

                // In vertical mode the plan geometry is left alone; only finished-grade PVI
                // elevations are recomputed. The alignment is then reported as Skipped.
                if (CTSettings.IsVerticalTransform)
                {
                    AdjustPVIsElevationForVerticalTransformation(alignment);
                    return TransformType.Skipped;
                }

                // Only plain alignments with recorded locations reach this call, and they report
                // Scale in addition to Move and Rotate.
                CivilUtils.ApplyCSTransform2D(alignment, false);

                return TransformType.Move | TransformType.Rotate | TransformType.Scale;
            }
            catch (Exception ex)
            {
                AlignmentUtilities.WriteLog($"Exception transforming alignment {alignment.Name}: {ex.Message}");

                return TransformType.Skipped;
            }
        }


        /// <summary>
        /// Only classifies the profile and transforms nothing here. Free-editing profiles and FG
        /// profiles report full Move, Rotate and Scale; every other profile is Skipped.
        /// </summary>
        public static TransformType Transformation(this Profile profile)
        {
            if (profile.UpdateMode == ProfileUpdateType.FreeEditing || profile.ProfileType == ProfileType.FG)
                return TransformType.Move | TransformType.Rotate | TransformType.Scale;

            return TransformType.Skipped;
        }

        /// <summary>
        /// Second pass; it must run after the first pass has moved the alignment. Passing
        /// secondStep true stops data-referenced alignments from being added to SkippedDrefs a
        /// second time.
        /// </summary>
        public static TransformType TransformationSecondStep(this Alignment alignment)
        {
            // Any non-Continue filter result, including Automatic, becomes None in horizontal mode
            // and Skipped in vertical mode.
            var cont = FilterAlignment(alignment, true);
            if (cont != TransformType.Continue)
                if (CTSettings.IsVerticalTransform)
                    return TransformType.Skipped;
                else
                    return TransformType.None;


            // The civil document is needed so the copy step can snapshot the existing alignment
            // ids before copying.
            var civilDoc = CivApp.CivilDocument.GetCivilDocument(alignment.Database);

            // The copy is taken before SweetenAlignmentGeometry changes the original. The kept
            // copy therefore holds the transform-only geometry, while the original gets the
            // restored design values and the longer description suffix.
            if (CTSettings.Transform_KeepTransformedAlignment)
                CopyAlignmentBasedOnCivil3DVersion(alignment, civilDoc);

            if (CTSettings.Transform_AdjustAlignmentGeometry)
                SweetenAlignmentGeometry(alignment);
            // Passing null makes event point lookups use this alignment's own name and its own
            // profile ids.
            ApplyEventPointOrPVIProcessing(alignment, null);

            if (CTSettings.IsVerticalTransform)
                // Already step 1, skip to prevent comparison mismatch
                return TransformType.Skipped;
            else
                return TransformType.Move | TransformType.Rotate | TransformType.Scale;
        }

        /// <summary>
        /// The id set is captured before copying so the new alignment can be found afterwards as
        /// the one id not in this set. The copy route depends on SupportCopyAlignToSameSite. The
        /// other route passes SiteObjIdForKeptAlignments by ref, so that call can replace the
        /// shared site id.
        /// </summary>
        private static void CopyAlignmentBasedOnCivil3DVersion(Alignment alignment, CivApp.CivilDocument civilDoc)
        {

            var existingAlignIds = civilDoc.GetAlignmentIds();
            if (AlignmentUtilities.SupportCopyAlignToSameSite())
            {
                AlignmentUtilities.CopyToSameSite(alignment);
            }
            else
            {
                AlignmentUtilities.CopyToNewSite(alignment, ref CoordinateTransformation.SiteObjIdForKeptAlignments, CoordinateTransformation.AlignmentsCopyToSite);
            }

            FinalizeAlignmentCopy(alignment, civilDoc, existingAlignIds);
        }

        /// <summary>
        /// A failure while naming or layering the copy is only logged. The original's description
        /// is still updated afterwards, even when no copy was found.
        /// </summary>
        private static void FinalizeAlignmentCopy(Alignment alignment, CivApp.CivilDocument civilDoc, ObjectIdCollection existingAlignIds)
        {
            try
            {
                SetNewAlignmentNameAndLayer(alignment, civilDoc, existingAlignIds);
            }
            catch (Exception ex)
            {
                Utils.WriteErrorLine("FinalizeAlignmentCopy exception=" + ex.Message);
            }

            AdjustSweetenedAlignmentProfileDescription(alignment);
        }

        /// <summary>
        /// Suffix added to the descriptions of kept copies, of their profiles, and of the
        /// original's non-FG profiles.
        /// </summary>
        private static readonly string TransformedSuffixStr = " - Transformed";
        /// <summary>
        /// Suffix added to the original alignment and its FG profiles, whose geometry may have been
        /// reset to the recorded design values.
        /// </summary>
        private static readonly string TransformedAndSweetenedSuffixStr = " - Transformed and modified based on original designed parameters";

        /// <summary>
        /// Finds the copy by comparing the id sets from before and after the copy, then wires it up
        /// by name, layer and event points. If the count did not grow, nothing is done. For
        /// example, with 5 ids before and 6 after, the first id absent from the old set is treated
        /// as the copy.
        /// </summary>
        private static void SetNewAlignmentNameAndLayer(Alignment alignment, CivApp.CivilDocument civilDoc, ObjectIdCollection existingAlignIds)
        {
            // try to find the new alignment id that does not exist in the previous AlignIds
            var newAlignIds = civilDoc.GetAlignmentIds();
            if (newAlignIds.Count > existingAlignIds.Count)
            {
                var newAlignObjId = newAlignIds.Cast<ObjectId>()
                        .FirstOrDefault(x => !existingAlignIds.Contains(x));

                if (newAlignObjId != ObjectId.Null)
                {
                    using var newAlign = newAlignObjId.GetObject(OpenMode.ForWrite, openErased: false) as Alignment;
                    if (newAlign != null)
                    {
                        // The copied-to-original map must be built first, because
                        // AdjustUnsweetenedAlignmentProfileName and the event point step both look
                        // up originals through GetOriginalObjId.
                        BuildObjIdsMapFromCopiedToOriginal(newAlign, alignment);


                        // Edit new alignment name
                        AdjustUnsweetenedAlignmentProfileName(alignment, newAlign);

                        // Uses the document's top transaction, so a transaction must already be
                        // open around this call.
                        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.GetDocument(alignment.Database);
                        var tr = doc.TransactionManager.TopTransaction;

                        // Sets layers for the alignment, then its profiles, profile views, sample
                        // lines and label groups.
                        Civil.CivilUtils.CreateAndSetLayerBySetting(newAlign, tr);
                        CivilUtils.ToList(newAlign.GetProfileIds()).ForEach(x =>
                        CivilUtils.CreateAndSetLayerBySetting(x.GetObject(OpenMode.ForWrite, openErased: false) as Entity, tr));

                        CivilUtils.ToList(newAlign.GetProfileViewIds()).ForEach(x =>
                            CivilUtils.CreateAndSetLayerBySetting(x.GetObject(OpenMode.ForWrite, openErased: false) as Entity, tr));

                        CivilUtils.CreateAndSetLayerBySettingForSampleLineIds(newAlign, tr);

                        CivilUtils.ToList(newAlign.GetAlignmentLabelGroupIds()).ForEach(x =>
                            CivilUtils.CreateAndSetLayerBySetting(x.GetObject(OpenMode.ForWrite, openErased: false) as Entity, tr));

                        // Runs on the copy, with the original as the source, so recorded data is
                        // found under the original's name and the copy's profile ids are mapped
                        // back.
                        ApplyEventPointOrPVIProcessing(newAlign, alignment);
                    }
                    else
                    {
                        Utils.WriteErrorLine("SetNewAlignmentNameAndLayer cannot open the new created alignment");
                    }
                }
            }
        }

        /// <summary>
        /// Pairs each copied profile with an original profile whose name is a prefix of the copied
        /// name, and records copy-to-original id pairs. Both lists are sorted by name in descending
        /// order, so a longer original name is tried before a shorter one it starts with. For
        /// example, "FG2" is tried before "FG" for a copied name beginning "FG2".
        /// </summary>
        private static void BuildObjIdsMapFromCopiedToOriginal(Alignment newAlign, Alignment alignment)
        {
            var transaction = alignment.Database.TransactionManager.TopTransaction;
            CoordinateTransformation.ObjIdMapFromCopiedToOriginal[newAlign.ObjectId] = alignment.ObjectId;


            // Profile names are read through the current top transaction, so this also needs an
            // open outer transaction.
            var origProfileNameIdList = alignment.GetProfileIds()
                        .Cast<ObjectId>()
                        .Select(objId => new NameToObjId((transaction.GetObject(objId, OpenMode.ForRead, false) as Entity).Name, objId))
                        .OrderByDescending(x => x.Name)
                        .ToList();

            var newProfileNameIdList = newAlign.GetProfileIds()
                        .Cast<ObjectId>()
                        .Select(objId => new NameToObjId((transaction.GetObject(objId, OpenMode.ForRead, false) as Entity).Name, objId))
                        .OrderByDescending(x => x.Name)
                        .ToList();

            foreach (var newProfileNameIdData in newProfileNameIdList)
            {
                var newProfileName = newProfileNameIdData.Name;
                // The first original whose name prefixes the copied name wins. Because of the
                // descending sort, that is the longest such name among those still unpaired.
                var foundOrigProfile = origProfileNameIdList.FirstOrDefault(x => newProfileName.StartsWith(x.Name));
                if (foundOrigProfile == null)
                {
                    Utils.WriteErrorLine($"BuildObjIdsMapFromCopiedToOriginal Cannot find the matched profile of the original alignment={alignment.Name}, new alignment={newAlign.Name} new profileName={newProfileName}");
                    continue;
                }

                var newProfileEntityInfos = Civil.AlignmentExtension.GetProfileEntityInfos(newProfileNameIdData.ObjId);
                var originalProfileEntityInfos = Civil.AlignmentExtension.GetProfileEntityInfos(foundOrigProfile.ObjId);

                // A pair is recorded only when ProfileEntityInfos.Equals reports the two snapshots
                // equal. A name match with different geometry is logged and left unmapped.
                if (newProfileEntityInfos.Equals(originalProfileEntityInfos))
                {
                    CoordinateTransformation.ObjIdMapFromCopiedToOriginal[newProfileNameIdData.ObjId] = foundOrigProfile.ObjId;
                    // Removing the matched original means each original profile can be paired with
                    // at most one copied profile.
                    _ = origProfileNameIdList.Remove(foundOrigProfile);
                }
                else
                {
                    Utils.WriteErrorLine($"BuildObjIdsMapFromCopiedToOriginal The target profile={foundOrigProfile.Name} of the original alignment={alignment.Name} has different geometry with the new profileName={newProfileName} of new alignment={newAlign.Name}");
                }
            }
        }

        /// <summary>
        /// Does nothing unless location-based event point processing is enabled in the settings.
        /// Recorded data is keyed by the source alignment's name when working on a copy, otherwise
        /// by the alignment's own name.
        /// </summary>
        private static void ApplyEventPointOrPVIProcessing(Alignment alignment, Alignment copyFromAlignment)
        {
            if (CTSettings.Transform_LocationBaseEventPoints)
            {

                var name = copyFromAlignment != null ? copyFromAlignment.Name : alignment.Name;
                if (CoordinateTransformation.AlignmentOldInfos.ContainsKey(name))
                {
                    // Missing recorded data for that name is only logged, and the alignment's
                    // stations are left unchanged.
                    TransformLocationBasedEventPoints(alignment, copyFromAlignment);
                }
                else
                {
                    Utils.WriteLine("TransformationSecondStep ERROR: Before TransformLocationBasedEventPoints, AlignmentOldInfos without alignment.Name =" + alignment.Name);
                }
            }
        }

        /// <summary>
        /// Resets each alignment entity's arc radius and spiral length to the values recorded
        /// before the transform, using the adjust parameters stored under the alignment's name.
        /// Nothing happens when no recorded info exists for the name. An AlignmentAdjustParameters
        /// entry for the name must exist, because the indexer is used directly.
        /// </summary>
        private static void SweetenAlignmentGeometry(Alignment alignment)
        {
            AlignmentInfo alignInfo = CoordinateTransformation.AlignmentOldInfos.FirstOrDefault(x => x.Key == alignment.Name).Value;

            if (alignInfo != null)
            {
                List<AlignmentEntityInfo> list = alignInfo.alignmentEntInfos;

                // Adjust alignment entities parameters
                var sweetenParams = CoordinateTransformation.AlignmentAdjustParameters[alignment.Name];
                // Stamps the name onto the shared parameter object so the entries recorded during
                // the loop can be attributed to this alignment.
                sweetenParams.AlignmentName = alignment.Name;

                // Entities are visited from last to first, and each is paired with the recorded
                // entry at the same index. A failure on one entity is logged and the loop moves on
                // to the next.
                for (int i = alignment.Entities.Count - 1; i >= 0; i--)
                {
                    try
                    {
                        AlignmentUtilities.SetFloatOrFreeArcRadiusAndSpiralLen(alignment, i, list[i], sweetenParams.AlignmentAdjustParameters);
                    }
                    catch (Exception ex)
                    {
                        var logStr = $"!! Exception - setting value to {list[i].SubEntName} threw exception: {ex.Message}";
                        System.Diagnostics.Trace.WriteLine(logStr);
                        Utils.WriteLine(logStr);
                    }
                }
            }
        }

        /// <summary>
        /// Re-stations items tied to plan locations. Each recorded location is passed through the
        /// Transform extension and projected back onto the moved alignment to get its new station.
        /// Everything runs in a private transaction that is committed at the end; if an exception
        /// escapes first, disposing the uncommitted transaction aborts its edits.
        /// </summary>
        private static void TransformLocationBasedEventPoints(Alignment alignment, Alignment copyFromAlignment)
        {
            var name = copyFromAlignment != null ? copyFromAlignment.Name : alignment.Name;
            var alignmentEventInfo = CoordinateTransformation.AlignmentOldInfos[name];
            var alignEventPoints = alignmentEventInfo.alignmentEventPoints;
            // Without recorded event points the alignment is left untouched.
            if (alignEventPoints == null) return;

            using var tr = alignment.Database.TransactionManager.StartTransaction();

            // Process sample lines
            foreach (ObjectId sampleLineGroupId in alignment.GetSampleLineGroupIds())
            {
                ProcessSampleLines(tr, alignment, sampleLineGroupId, alignEventPoints);
            }

            // Process profiles and PVIs
            foreach (ObjectId profileId in alignment.GetProfileIds())
            {
                // For the original alignment the profile's own id keys its recorded PVIs. For a
                // copy, the id is mapped back to the original profile, and profiles without a
                // mapping are skipped.
                ObjectId profileIdForSearchOldData = profileId;
                if (copyFromAlignment != null)
                {
                    profileIdForSearchOldData = CoordinateTransformation.GetOriginalObjId(profileId);
                    if (profileIdForSearchOldData == ObjectId.Null)
                    {
                        Utils.WriteErrorLine($"TransformLocationBasedEventPoints cannot find the original profileId for alignment={alignment.Name} profileId={profileId}");
                        continue;
                    }
                }
                ProcessProfilesPVIs(tr, alignment, profileId, profileIdForSearchOldData, alignEventPoints);
            }

            // Process design speed
            foreach (DesignSpeed designSpeed in alignment.DesignSpeeds)
            {
                // A design speed is moved only when a recorded point lies within Tol of its
                // current station. For example, a speed at 250.0 with a recorded point at
                // 250.00002 is moved to wherever the transformed point projects onto the
                // alignment.
                var designSpeedEventPoint = alignEventPoints.designSpeedEventPoints.Find(x => Math.Abs(x.Station - designSpeed.Station) < Tol);
                if (designSpeedEventPoint == null) continue;

                var pt = designSpeedEventPoint.Location.Transform();
                double sta = 0;
                double offset = 0;
                // Only the projected station is kept; the offset from the alignment is discarded.
                CivilUtils.StationOffsetNoException(alignment, pt.X, pt.Y, ref sta, ref offset);
                designSpeed.Station = sta;
            }

            foreach (StationEquation stationEquation in alignment.StationEquations)
            {
                ProcessStationEquations(alignment, alignEventPoints);
            }


            tr.Commit();
        }

        /// <summary>
        /// Vertical-mode pass over FG profiles. Each PVI's plan point, at offset 0 on the alignment
        /// at the PVI's raw station, is combined with its elevation and transformed. The
        /// transformed Z becomes the new elevation, and the station is left unchanged. The
        /// resulting location and station string are stored back into the recorded ProfileLocations
        /// entry in a private transaction.
        /// </summary>
        private static void AdjustPVIsElevationForVerticalTransformation(Alignment alignment)
        {
            using var tr = alignment.Database.TransactionManager.StartTransaction();
            // Collect the profiles of the alignment
            foreach (ObjectId profileId in alignment.GetProfileIds())
            {
                var profile = tr.GetObject(profileId, OpenMode.ForWrite) as Profile;
                if (profile == null || profile.ProfileType != ProfileType.FG) continue;


                // The recorded location key is the alignment name, a space, then the profile name.
                // For example, alignment "Main" with profile "FG1" gives "Main FG1".
                var curProfileFullName = alignment.Name + " " + profile.Name;

                if (!CoordinateTransformation.ProfileLocations.ContainsKey(curProfileFullName))
                {
                    Utils.WriteLine($"AdjustPVIsElevationForVerticalTransformation ERROR: alignment={alignment.Name} profile={profile.Name} ProfileLocations cannot find the key={curProfileFullName}.");
                    continue;
                }

                var prevProfileLoction = CoordinateTransformation.ProfileLocations[curProfileFullName];
                // Recorded PI entries are paired with PVIs by enumeration order, so a changed PVI
                // count would misalign them and the profile is skipped.
                if (prevProfileLoction.PiList.Count != profile.PVIs.Count)
                {
                    Utils.WriteLine($"AdjustPVIsElevationForVerticalTransformation ERROR: alignment={alignment.Name} profile={profile.Name} PVIs.Count changes from {prevProfileLoction.PiList.Count} to {profile.PVIs.Count}");
                    continue;
                }

                int index = 0;
                // adjust PVIs
                foreach (ProfilePVI PVI in profile.PVIs)
                {
                    try
                    {
                        double easting = 0;
                        double northing = 0;
                        // Offset 0 places the point on the alignment centerline at the PVI's raw
                        // station.
                        CivilUtils.PointLocationNoException(alignment, PVI.RawStation, 0, ref easting, ref northing);
                        var pt1 = new Point3d(easting, northing, PVI.Elevation);
                        var pt2 = pt1.Transform();

                        var newElevation = pt2.Z;
                        // The elevation is written only when it differs. A failed write is logged,
                        // and the recorded new location then keeps the unchanged elevation.
                        if (!PVI.Elevation.EqualsEx(newElevation))
                        {
                            try
                            {
                                PVI.Elevation = newElevation;
                            }
                            catch (Exception ex)
                            {
                                Utils.WriteErrorLine("AdjustPVIsElevationForVerticalTransformation set Elevation exception=" + ex.Message);
                            }
                        }

                        // The entry at the same index is updated in place. The index still
                        // advances when an exception is caught, keeping later PVIs paired with
                        // their entries.
                        var oldLocation = prevProfileLoction.PiList[index];
                        oldLocation.NewLocation = new Point3d(easting, northing, PVI.Elevation);
                        oldLocation.NewStation = alignment.GetStationStringWithEquations(PVI.RawStation);
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteLine("AdjustPVIsElevationForVerticalTransformation exception=" + ex.Message);
                    }

                    index++;
                }
            }
            tr.Commit();
        }

        /// <summary>
        /// Moves each sample line in the group to the station where its recorded location lands
        /// after transformation. A recorded point matches only if it belongs to this group and lies
        /// within Tol of the line's current station. A failure on one sample line is logged without
        /// stopping the rest.
        /// </summary>
        private static void ProcessSampleLines(
            Transaction tr,
            Alignment alignment,
            ObjectId sampleLineGroupId,
            AlignmentEventPoints alignEventPoints)
        {
            if (tr.GetObject(sampleLineGroupId, OpenMode.ForRead) is not SampleLineGroup sampleLineGroup) return;

            foreach (ObjectId sampleLineId in sampleLineGroup.GetSampleLineIds())
            {
                try
                {
                    if (tr.GetObject(sampleLineId, OpenMode.ForWrite) is not SampleLine sampleLine) continue;

                    var sampleLineEventPt = alignEventPoints.sampleLineEventPoints.Find(
                        x => x.ParentId == sampleLineGroupId && Math.Abs(x.Station - sampleLine.Station) < Tol);
                    if (sampleLineEventPt == null) continue;

                    var pt = sampleLineEventPt.Location.Transform();
                    double sta = 0;
                    double offset = 0;
                    CivilUtils.StationOffsetNoException(alignment, pt.X, pt.Y, ref sta, ref offset);
                    sampleLine.Station = sta;
                }
                catch (Exception ex)
                {
                    AlignmentUtilities.WriteLog($"Error processing sample line: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Moves each PVI of an FG profile to the projected station and transformed elevation of
        /// its recorded event point. When counts agree, both lists are sorted by station and paired
        /// by position, so the i-th recorded point updates the i-th PVI. When counts differ, each
        /// PVI searches for a recorded point within Tol of its raw station, and PVIs without one
        /// stay as they are.
        /// </summary>
        private static void ProcessProfilesPVIs(
            Transaction tr,
            Alignment alignment,
            ObjectId profileId,
            ObjectId profileIdForSearchOldData,
            AlignmentEventPoints alignEventPoints)
        {
            try
            {
                if (tr.GetObject(profileId, OpenMode.ForWrite) is not Profile profile || profile.ProfileType != ProfileType.FG)
                    return;

                // Get and sort profile PVIs
                var profileEvents = alignEventPoints.profilePVIEventPoints
                    .Where(x => x.ParentId == profileIdForSearchOldData)
                    .ToList();
                // Sorting both sides by station is what makes pairing by position in the
                // equal-count branch line up.
                profileEvents.Sort((x, y) => x.Station.CompareTo(y.Station));

                var profilePVIs = new List<ProfilePVI>();
                foreach (ProfilePVI pvi in profile.PVIs)
                {
                    profilePVIs.Add(pvi);
                }
                profilePVIs.Sort((x, y) => x.RawStation.CompareTo(y.RawStation));

                if (profileEvents.Count != profilePVIs.Count)
                {
                    // Example: 5 current PVIs and 4 recorded points. The count mismatch is logged,
                    // and only the PVIs that have a point within Tol are moved.
                    Utils.WriteLine($"ProcessProfilesPVIs ERROR: Profile {profile.Name} has different number of PVIs. Current Count={profilePVIs.Count}, Previous Count={profileEvents.Count}");
                    foreach (ProfilePVI pvi in profile.PVIs)
                    {
                        var ep = profileEvents.Find(x => Math.Abs(x.Station - pvi.RawStation) < Tol);
                        if (ep == null)
                        {
                            Utils.WriteLine("ProcessProfilesPVIs ERROR: cannot find the profilePVIEventPoint");
                            continue;
                        }

                        UpdatePvi(alignment, pvi, ep, profile.Name);
                    }
                }
                else
                {
                    int index = 0;
                    foreach (ProfilePVI pvi in profilePVIs)
                    {
                        var ep = profileEvents[index++];
                        UpdatePvi(alignment, pvi, ep, profile.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                AlignmentUtilities.WriteLog($"Error processing PVI: {ex.Message}");
            }
        }
        /// <summary>
        /// A station mismatch beyond Tol is only a warning; the PVI is still moved to the paired
        /// event point's transformed location.
        /// </summary>
        private static void UpdatePvi(Alignment alignment, ProfilePVI pvi, EventPoint ep, string profileName)
        {
            double rawStation = pvi.RawStation;
            if (Math.Abs(rawStation - ep.Station) > Tol)
            {
                Utils.WriteLine($"UpdatePvi WARNING: Station mismatch: alignName={alignment.Name} profileName={profileName} {rawStation} != {ep.Station}");
            }


            var pt = ep.Location.Transform();
            double sta = 0;
            double offset = 0;
            // The transformed point's plan position is projected onto the moved alignment to get
            // the raw station, and its Z becomes the elevation.
            CivilUtils.StationOffsetNoException(alignment, pt.X, pt.Y, ref sta, ref offset);
            // This gives new rawStation
            pvi.RawStation = sta;

            pvi.Elevation = pt.Z;
        }

        /// <summary>
        /// Re-stations each station equation whose back station has a recorded event point within
        /// Tol. The recorded point is transformed and projected onto the alignment, and the
        /// resulting station becomes the new raw back station. Nothing happens without recorded
        /// equation points or when the alignment has no station equations.
        /// </summary>
        private static void ProcessStationEquations(Alignment alignment, AlignmentEventPoints alignEventPoints)
        {
            if (alignEventPoints.stationEquationEventPoints == null || alignment.StationEquations.Count == 0)
                return;

            foreach (StationEquation stationEquation in alignment.StationEquations)
            {
                var epForThis = alignEventPoints.stationEquationEventPoints.Find(
                    x => Math.Abs(x.Station - stationEquation.RawStationBack) < Tol);

                if (epForThis == null) continue;

                var projectedPt = epForThis.Location.Transform();

                try
                {
                    double sta = 0;
                    double offset = 0;
                    CivilUtils.StationOffsetNoException(alignment, projectedPt.X, projectedPt.Y, ref sta, ref offset);
                    stationEquation.RawStationBack = sta;
                }
                catch (Exception ex)
                {
                    var logStr = $"!! Exception updating StationEquation for {alignment.Name}: {ex.Message}";
                    Utils.WriteLine(logStr);
                    System.Diagnostics.Trace.WriteLine(logStr);
                }
            }
        }


        // Filters alignments that require no transformation
        private static TransformType FilterAlignment(Alignment alignment, bool secondStep = false)
        {
            // Checks run in a fixed order and the first match decides the result. Connected and
            // offset alignments are Automatic in horizontal mode and Skipped in vertical mode;
            // data references are always Skipped.
            if (alignment.IsConnectedAlignment)
            {
                if (CTSettings.IsVerticalTransform)
                {
                    return TransformType.Skipped;
                }
                else
                {
                    return TransformType.Automatic;
                }
            }
            // Skip data-referenced alignments
            if (alignment.IsReferenceObject)
            {
                // Each skipped data reference appends one HTML table row to SkippedDrefs. Only the
                // first pass appends, so each name is listed once per pass pair.
                if (!secondStep)
                {
                    CoordinateTransformation.SkippedDrefs = CoordinateTransformation.SkippedDrefs +
                        "<tr><td>" + alignment.Name + "</td></tr>";
                }
                return TransformType.Skipped;
            }

            if (alignment.IsOffsetAlignment)
            {
                if (CTSettings.IsVerticalTransform)
                    return TransformType.Skipped;
                else
                    return TransformType.Automatic;
            }

            // A zero-length alignment has nothing to transform and is skipped.
            if (alignment.Length.EqualsEx(0))
            {
                return TransformType.Skipped;
            }

            // Alignments without a recorded location from the pre-transform capture are skipped,
            // because later steps rely on that recorded data.
            if (!CoordinateTransformation.AlignmentLocations.ContainsKey(alignment.Name))
            {
                return TransformType.Skipped;
            }
            // Continue tells the caller to carry on with the transform itself.
            return TransformType.Continue;
        }

        /// <summary>
        /// Appends the long suffix to the original alignment's description and to its FG profiles,
        /// and the short suffix to its other profiles. Any failure is logged rather than thrown.
        /// </summary>
        private static void AdjustSweetenedAlignmentProfileDescription(Alignment alignment)
        {
            try
            {
                var newAlignDescription = $"{alignment.Description}{TransformedAndSweetenedSuffixStr}";
                alignment.Description = newAlignDescription;

                // Update check for profile
                var alignProfileIds = alignment.GetProfileIds();
                foreach (ObjectId pId in alignProfileIds)
                {
                    using var profile = pId.GetObject(OpenMode.ForWrite) as Profile;
                    if (profile != null)
                    {
                        if (profile.ProfileType == ProfileType.FG)
                        {
                            profile.Description = profile.Description + TransformedAndSweetenedSuffixStr;
                        }
                        else
                        {
                            profile.Description = profile.Description + TransformedSuffixStr;
                        }
                    }
                    else
                    {
                        Utils.WriteErrorLine("AdjustSweetenedAlignmentProfileDescription - Cannot open profile.");
                    }
                }
            }
            catch (Exception ex)
            {
                AlignmentUtilities.WriteLog($"Failed to update alignment description for '{alignment.Name}':" +
                    ex.Message);
            }
        }

        /// <summary>
        /// Keeps the AlignmentsCopyToSite key in step with a rename. For example, a copy renamed
        /// from "A (1)" to "A_date" has its site entry moved to the new key. Nothing changes when
        /// the name did not change or no entry exists.
        /// </summary>
        private static void UpdateAlignmentCopyToSiteKey(string newAlignNameBeforeAdjust, string newAlignNameAfterAdjust)
        {
            if (newAlignNameBeforeAdjust != newAlignNameAfterAdjust &&
                CoordinateTransformation.AlignmentsCopyToSite.ContainsKey(newAlignNameBeforeAdjust))
            {
                var siteName = CoordinateTransformation.AlignmentsCopyToSite[newAlignNameBeforeAdjust];
                CoordinateTransformation.AlignmentsCopyToSite.Remove(newAlignNameBeforeAdjust);
                CoordinateTransformation.AlignmentsCopyToSite[newAlignNameAfterAdjust] = siteName;
            }
        }

        /// <summary>
        /// Renames the copy to the original name plus "_" and a date string, and renames each
        /// mapped profile to its original's name plus the same date. The copy and those profiles
        /// also get the short suffix on their descriptions. Profiles whose original cannot be
        /// opened as a Profile keep their names.
        /// </summary>
        private static void AdjustUnsweetenedAlignmentProfileName(Alignment alignment, Alignment newAlign)
        {
            var newAlignNameBeforeAdjust = newAlign.Name;
            var origAlignName = alignment.Name;

            // One date string is used for the alignment and all its profiles, so their names share
            // the same stamp.
            string nowDateStr = AlignmentUtilities.GetDateString();

            // Edit new alignment name
            EditCivilEntityName($"{origAlignName}_{nowDateStr}", newAlign);
            // Has to run after the rename, because it compares the name before and after.
            UpdateAlignmentCopyToSiteKey(newAlignNameBeforeAdjust, newAlign.Name);

            newAlign.Description = newAlign.Description + TransformedSuffixStr;

            var newAlignProfiles = newAlign.GetProfileIds();
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.GetDocument(alignment.Database);
            var tr = doc.TransactionManager.TopTransaction;


            foreach (ObjectId pId in newAlignProfiles)
            {
                using var profile = tr.GetObject(pId, OpenMode.ForWrite) as Profile;
                if (profile != null)
                {
                    var origAlignProfileId = CoordinateTransformation.GetOriginalObjId(pId);
                    if (!(tr.GetObject(origAlignProfileId, OpenMode.ForRead) is Profile origProfile))
                    {
                        continue;
                    }
                    EditCivilEntityName($"{origProfile.Name}_{nowDateStr}", profile);
                    profile.Description = profile.Description + TransformedSuffixStr;
                }
                else
                {
                    Utils.WriteErrorLine("AdjustUnsweetenedAlignmentProfileName Cannot open profile ForWrite");
                }
            }
        }

        /// <summary>
        /// Sets the entity's name to baseName, or to "baseName (n)" if earlier attempts threw. For
        /// example, if "A_d" is rejected, the next try is "A_d (1)", then "A_d (2)". The loop ends
        /// once the name read back equals the proposed one, or after 1000 attempts. If the entity
        /// already carries baseName, nothing is changed.
        /// </summary>
        private static void EditCivilEntityName(string baseName, Entity civilEntity)
        {
            int variation = 0; // Start by attempting the raw base name first
            var proposedName = baseName;

            // Loop until we find a name that doesn't cause a collision or throw an invalid name exception
            while (proposedName != civilEntity.Name)
            {
                if (variation > 0)
                {
                    // Format as "BaseName (1)", "BaseName (2)", etc.
                    proposedName = $"{baseName} ({variation})";
                }

                try
                {
                    // A successful set makes the loop condition false on the next check. A throw
                    // leaves the old name, so the loop tries the next numbered variant.
                    civilEntity.Name = proposedName;
                }
                catch (Exception ex)
                {
                    Utils.WriteLine($"EditCivilEntityName try to set name fail and will try it again. Failed to assign name '{proposedName}' to entity. Reason: {ex.Message}");
                    // If it failed, the loop will naturally increment 'variation' and 'proposedName' 
                    // on the next iteration, trying the next available number.
                }

                variation++;

                // Safety breaker: 1000 alignments named identically is highly unlikely, 
                // but prevents an accidental infinite loop if an unexpected exception occurs every time.
                if (variation >= 1000)
                {
                    Utils.WriteErrorLine($"Failed to set unique name for entity {civilEntity.GetType().Name} set to expected name='{baseName}' after 1000 attempts.");
                    break;
                }
            }
        }

        /// <summary>
        /// For each FG profile named in the snapshot with an unchanged entity count, registers a
        /// fresh parameter list under the profile's name in ProfileAdjustParameters, then restores
        /// each entity's recorded radius or K value. A profile name already present in
        /// ProfileAdjustParameters is logged and left unadjusted, because its entity count stays 0.
        /// </summary>
        public static void AdjustProfileEntitiesParam(this Alignment alignment, Dictionary<string, ProfileEntityInfos> profileInfoDict, Dictionary<string, ProfileEntityAdjustParameters> ProfileAdjustParameters)
        {
            if (profileInfoDict == null || profileInfoDict.Count == 0) return;


            // Adjust profile entities parameters
            foreach (ObjectId profileId in alignment.GetProfileIds())
            {
                int profileEntityCnt = 0;
                var profileParams = new ProfileEntityAdjustParameters();

                ProfileEntityInfos profileEntityInfos = null;
                // The profile is opened read-only just to validate it. Each entity is later
                // reopened for write, one index at a time, in AdjustProfileEntityParam.
                using (var profile = profileId.GetObject(OpenMode.ForRead) as Profile)
                {
                    if (profile == null) continue;
                    if (profile.ProfileType != ProfileType.FG)
                        continue;
                    if (!profileInfoDict.Keys.Contains(profile.Name))
                        continue;


                    profileEntityInfos = profileInfoDict.FirstOrDefault(x => x.Key == profile.Name).Value;
                    if (profileEntityInfos == null)
                    {
                        AlignmentUtilities.WriteLog($"AdjustProfileEntitiesParam alignment={alignment.Name} Profile {profile.Name} not found in the profileEntityInfos.");
                        continue;
                    }
                    if (profileEntityInfos.profileEntityInfoList.Count != profile.Entities.Count)
                    {
                        AlignmentUtilities.WriteLog($"AdjustProfileEntitiesParam alignment={alignment.Name} Profile {profile.Name} has different number of entities. Current Count={profile.Entities.Count}, Previous Count={profileEntityInfos.profileEntityInfoList.Count}");
                        continue;
                    }

                    if (!ProfileAdjustParameters.ContainsKey(profile.Name))
                    {
                        ProfileAdjustParameters.Add(profile.Name, profileParams);
                        profileEntityCnt = profile.Entities.Count;
                    }
                    else
                    {
                        Utils.WriteLine("AdjustProfileEntitiesParam edge case: there is duplicated profile.Name=" + profile.Name);
                    }
                }

                //adjust specific Profile Entity Param
                for (int cnt = 0; cnt < profileEntityCnt; cnt++)
                {
                    // Entity indexes run from 0 to the count captured above. The recorded entry is
                    // located by EntityId inside the callee, not by this index.
                    AdjustProfileEntityParam(profileId, cnt, profileEntityInfos, profileParams);
                }
            }
        }


        /// <summary>
        /// Restores one profile entity's radius or K value to its recorded value, and records the
        /// from and to values in the given parameter list. Only entities whose first constraint is
        /// None, FixedLength or FixedParameter are changed; others are left for the profile to
        /// resolve.
        /// </summary>
        private static void AdjustProfileEntityParam(ObjectId profileId, int index,
                ProfileEntityInfos profileEntityInfos,
                ProfileEntityAdjustParameters profileEntityAdjustParameters)
        {
            using var profile = profileId.GetObject(OpenMode.ForWrite) as Profile;
            if (profile == null) return;

            var profileEnt = profile.Entities[index];
            if (profileEnt.Constraint1 != ProfileEntityConstraintType.None && profileEnt.Constraint1 != ProfileEntityConstraintType.FixedLength && profileEnt.Constraint1 != ProfileEntityConstraintType.FixedParameter)
                return;

            //can't use index to position profile entity.  sometimes the profile entity index get reordered after the adjust.
            var profileEntInfo = profileEntityInfos.profileEntityInfoList.FirstOrDefault(x => x.EntityId == profileEnt.EntityId);

            if (profileEntInfo == null)
            {
                AlignmentUtilities.WriteLog($"Profile entity {profileEnt.EntityId} not found in the profileEntityInfos.");
                return;
            }

            try
            {
                // Type, constraint and stations are captured for the record before the value
                // changes. A station that cannot be read keeps its default value.
                var paramster = new ProfileEntityAdjustParameter();
                paramster.Type = profileEnt.EntityType;
                paramster.Constraint1 = profileEnt.Constraint1;
                try
                {
                    paramster.StartStation = profileEnt.StartStation;
                }
                catch
                {
                }
                try
                {
                    paramster.EndStation = profileEnt.EndStation;
                }
                catch
                {
                }

                switch (profileEnt.EntityType)
                {
                    case ProfileEntityType.Circular:

                        var curCircular = profileEnt as ProfileCircular;
                        // Only a differing radius is written and recorded. Circular is the only
                        // case that logs when nothing changed.
                        if (curCircular.Radius.NotEqual(profileEntInfo.ArcRadius))
                        {
                            paramster.FromValue = curCircular.Radius;
                            curCircular.Radius = profileEntInfo.ArcRadius;
                            paramster.ToValue = curCircular.Radius;
                            profileEntityAdjustParameters.Add(paramster);
                        }
                        else
                        {
                            AlignmentUtilities.WriteLog($"INFO: Profile - {profile.Name} - Circular, same Radius {profileEntInfo.ArcRadius}");
                        }

                        break;
                    case ProfileEntityType.ParabolaSymmetric:

                        var parabolaSymmetric = profileEnt as ProfileParabolaSymmetric;

                        // Symmetric and asymmetric parabolas are restored the same way, through
                        // their K value.
                        if (parabolaSymmetric.K.NotEqual(profileEntInfo.ParabolaKValue))
                        {
                            paramster.FromValue = parabolaSymmetric.K;
                            parabolaSymmetric.K = profileEntInfo.ParabolaKValue;
                            paramster.ToValue = parabolaSymmetric.K;
                            profileEntityAdjustParameters.Add(paramster);
                        }

                        break;
                    case ProfileEntityType.ParabolaAsymmetric:

                        var parabolaAsymmetric = profileEnt as ProfileParabolaAsymmetric;

                        if (parabolaAsymmetric.K.NotEqual(profileEntInfo.ParabolaKValue))
                        {
                            paramster.FromValue = parabolaAsymmetric.K;
                            parabolaAsymmetric.K = profileEntInfo.ParabolaKValue;
                            paramster.ToValue = parabolaAsymmetric.K;
                            profileEntityAdjustParameters.Add(paramster);
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                AlignmentUtilities.WriteLog($"Exception in adjusting profile entity {profileEnt.EntityId}: {ex.Message}");
            }
        }

        /// <summary>
        /// Snapshots a profile's id, name, description and per-entity data, using enumeration order
        /// as Index. Each property is read in its own try, so one unreadable property keeps its
        /// default while the rest are still captured. Returns null when the id does not open as a
        /// Profile.
        /// </summary>
        public static ProfileEntityInfos GetProfileEntityInfos(ObjectId profileId)
        {
            if (!(profileId.GetObject(OpenMode.ForRead) is Profile profile))
                return null;

            var profileEntityInfos = new ProfileEntityInfos();
            profileEntityInfos.profileId = profileId;
            profileEntityInfos.profileName = profile.Name;
            profileEntityInfos.profileDescription = profile.Description;
            int cnt = 0;
            foreach (ProfileEntity ent in profile.Entities)
            {
                var entInfo = new ProfileEntityInfo();
                profileEntityInfos.profileEntityInfoList.Add(entInfo);
                entInfo.Index = cnt++;
                entInfo.EntityId = ent.EntityId;

                try
                {
                    entInfo.EntityType = ent.EntityType;
                }
                catch
                {
                }
                try
                {
                    entInfo.StartStation = ent.StartStation;
                }
                catch
                {
                }
                try
                {
                    entInfo.EndStation = ent.EndStation;
                }
                catch
                {
                }
                try
                {
                    entInfo.StartElevation = ent.StartElevation;
                }
                catch
                {
                }
                try
                {
                    entInfo.EndElevation = ent.EndElevation;
                }
                catch
                {
                }
                try
                {
                    entInfo.Length = ent.Length;
                }
                catch
                {
                }
                try
                {
                    entInfo.Constraint1 = ent.Constraint1;
                }
                catch
                {
                }
                try
                {
                    entInfo.Constraint2 = ent.Constraint2;
                }
                catch
                {
                }

                // Only circular curves get ArcRadius, and only parabolas get ParabolaKValue; other
                // entity types keep those fields at their defaults.
                switch (ent.EntityType)
                {
                    case ProfileEntityType.Circular:
                        var curCircular = ent as ProfileCircular;
                        entInfo.ArcRadius = curCircular.Radius;
                        break;
                    case ProfileEntityType.ParabolaSymmetric:
                        var parabolaSymmetric = ent as ProfileParabolaSymmetric;
                        entInfo.ParabolaKValue = parabolaSymmetric.K;
                        break;
                    case ProfileEntityType.ParabolaAsymmetric:
                        var parabolaAsymmetric = ent as ProfileParabolaAsymmetric;
                        entInfo.ParabolaKValue = parabolaAsymmetric.K;
                        break;
                    default:
                        break;
                }
            }

            return profileEntityInfos;
        }

        /// <summary>
        /// Snapshots every profile of the alignment into a dictionary keyed by profile name. Ids
        /// that are not profiles are skipped. Two profiles with the same name would make Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, ProfileEntityInfos> GetProfileEntityInfos(this Alignment alignment)
        {
            var profileInfoDict = new Dictionary<string, ProfileEntityInfos>();
            foreach (ObjectId profileId in alignment.GetProfileIds())
            {
                var profileEntityInfos = GetProfileEntityInfos(profileId);
                if (profileEntityInfos != null)
                {
                    profileInfoDict.Add(profileEntityInfos.profileName, profileEntityInfos);
                }
            }

            return profileInfoDict;
        }

        /// <summary>
        /// Collects an entity info for each profile view through UT.DBEntityInfo, keyed by
        /// CivilEntityName. Null results are skipped, and a repeated name would make Add throw.
        /// </summary>
        public static Dictionary<string, UT.DBEntityInfo> GetProfileViewInfos(this Alignment alignment, Transaction tr)
        {
            var entDict = new Dictionary<string, UT.DBEntityInfo>();
            foreach (ObjectId profileViewId in alignment.GetProfileViewIds())
            {
                var entInfo = UT.DBEntityInfo.GetDBEntityInfo(profileViewId, tr);
                if (entInfo != null)
                {
                    entDict.Add(entInfo.CivilEntityName, entInfo);
                }
            }

            return entDict;
        }
    }
}
