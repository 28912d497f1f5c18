  using Autodesk.AutoCAD.ApplicationServices;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.Civil.DatabaseServices;
  using BelretecCoordinateTransformation.Civil;
  using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace BelretecCoordinateTransformation
{
  public partial class CoordinateTransformation
  {
    /// <summary>
    /// Binds or records the xrefs, transforms model space, then runs the second step. Alignments
    /// and surface labels need this second step after the surfaces are done. It then restores the
    /// surface rebuild flags and records the new PVI locations.
    /// </summary>
    internal void TransformModel(TransformFlag flag)
    {
      Document doc = Application.DocumentManager.MdiActiveDocument;
      Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
      using (doc.LockDocument())
      {
        //Xrefs: bound and exploded, so that their entities are transformed with the drawing, or else skipped
        using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
        {
          foreach (ObjectId btrId in tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable)
          {
            if (tr.GetObject(btrId, OpenMode.ForRead) is not BlockTableRecord xref || !xref.IsFromExternalReference)
              continue;
            if (!CTSettings.Transform_BindXrefs)
            {
              SkippedXrefs += $"<tr><td>{xref.Name}</td></tr>";
              continue;
            }
            // Collected before binding, while the record is still an xref, so its inserts can be
            // exploded afterwards.
            ObjectIdCollection referenceIds = xref.GetBlockReferenceIds(true, false);
            db.BindXrefs(new ObjectIdCollection { btrId }, true);
            foreach (ObjectId referenceId in referenceIds)
            {
              BlockReference reference = tr.GetObject(referenceId, OpenMode.ForWrite) as BlockReference;
              // The parts are copied into the owner space and the reference is erased, so only the
              // exploded parts remain to be transformed.
              reference.ExplodeToOwnerSpace();
              reference.Erase();
            }
          }
          tr.Commit();
        }

        TransformEnts(db);

        using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
        {
          BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
          BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

          //Second step, once the surfaces are done: the alignments and the labels whose first step was Delayed
          foreach (ObjectId enId in btr.Cast<ObjectId>().ToList())
          {
            // Erased objects are not opened, but entities on locked layers are; those are filtered
            // out just below.
            Autodesk.AutoCAD.DatabaseServices.Entity ent = tr.GetObject(enId, OpenMode.ForWrite, false, true) as Autodesk.AutoCAD.DatabaseServices.Entity;
            if (ent == null || CivilUtils.IsLayerLockedOrFrozen(tr, ent) || OutsideLimits(ent))
              continue;
            try
            {
              TransformType? type = ent switch
              {
                Alignment alignment => alignment.TransformationSecondStep(),
                SurfaceContourLabelGroup contourLabel => contourLabel.TransformationSecondStep(),
                SurfaceElevationLabel elevationLabel => elevationLabel.TransformationSecondStep(),
                SurfaceSlopeLabel slopeLabel => slopeLabel.TransformationSecondStep(),
                _ => null
              };
              // Only the four types above have a second step; other entities are neither counted
              // nor changed here.
              if (type == null)
                continue;
              TransformResults result = TransformResults(ent.GetType().Name);
              if (ent is not Alignment) //the first step of an alignment counted it already
              {
                if (type == TransformType.Skipped) result.SkipCount++;
                else result.Pass++;
              }
              // Flags are OR'ed, so a later entity or step never clears a flag already set for the
              // class.
              result.Move |= type.Value.HasFlag(TransformType.Move);
              result.Rotate |= type.Value.HasFlag(TransformType.Rotate);
              result.Scale |= type.Value.HasFlag(TransformType.Scale);
            }
            catch (System.Exception ex)
            {
              AlignmentUtilities.WriteLog("TransformModel second step exception=" + ex.Message + ", Entity Type=" + ent.GetType());
              TransformResults(ent.GetType().Name).Fail++;
            }
          }

          // Each surface recorded in MakeTransformation had AutoRebuild forced on. Its saved value
          // is restored here, after the new area and extents are read for the report.
          foreach (KeyValuePair<ObjectId, bool> rebuild in SurfaceRebuild)
          {
            TinSurface tinSurface = tr.GetObject(rebuild.Key, OpenMode.ForWrite, false, true) as TinSurface;
            SurfaceLocations[tinSurface.Name].NewArea = tinSurface.GetTerrainProperties().SurfaceArea3D;
            SurfaceLocations[tinSurface.Name].NewExtents3d = tinSurface.GeometricExtents;
            tinSurface.AutoRebuild = rebuild.Value;
          }

          //Projection: the new locations of the PVIs (a vertical transformation sets them in AdjustPVIsElevationForVerticalTransformation)
          if (flag == TransformFlag.Projection)
          {
            foreach (ObjectId enId in btr)
            {
              // A profile is paired with its stored PVI list by alignment and profile name. If the
              // PVI count changed, the lists cannot be paired in order, so that profile gets no
              // new locations.
              if (tr.GetObject(enId, OpenMode.ForRead) is Profile profile && !profile.IsReferenceObject &&
                  tr.GetObject(profile.AlignmentId, OpenMode.ForRead) is Alignment alignment &&
                  ProfileLocations.TryGetValue(alignment.Name + " " + profile.Name, out AlignmentLocation profileLocation) &&
                  profileLocation.PiList.Count == profile.PVIs.Count)
              {
                // Zip pairs each PVI with its stored entry in list order; equal counts are checked
                // above.
                foreach (var (pvi, pointLocation) in profile.PVIs.Cast<ProfilePVI>().Zip(profileLocation.PiList))
                  SetNewPointLocation(alignment, pvi.RawStation, pvi.Elevation, pointLocation);
              }
            }
          }
          tr.Commit();
        }

        // Runs after the model transaction commits; only non-projection flags write anything.
        SaveTransformInfoToDwg(flag, doc);
      }
    }
  }
}
