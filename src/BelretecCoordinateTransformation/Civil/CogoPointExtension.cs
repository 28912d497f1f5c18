/*
 * Moves Civil 3D COGO points through the shared point transform and can replace a survey point
 * with an ordinary COGO point. Transformation skips survey points, and it skips locked points
 * unless the unlock setting is on. Otherwise it writes the transformed easting, northing and
 * elevation back and records the new location under the point number. CopySurveyPoint runs under a
 * document lock and one transaction: it adds a point at the same place, copies the style, swaps
 * object ids with the original, erases the original and then restores the saved name and number.
 */
using IxteNor;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using AD = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using CA = Autodesk.Civil.ApplicationServices.CivilApplication;

using System;

namespace BelretecCoordinateTransformation.Civil
{
    /// <summary>
    /// https://help.autodesk.com/view/OARX/2024/ENU/?guid=OARX-ManagedRefGuide-Autodesk_Civil_DatabaseServices_CogoPoint
    /// </summary>
    public static class CogoPointExtension
    {
        public static TransformType Transformation(this CogoPoint pt)
        {

            if (pt.IsSurveyPoint) return TransformType.Skipped;
            if (pt.IsLocked && !CoordinateTransformation.Settings.Transform_UnlockCogoPoints) { return TransformType.Skipped; }
            // Only the point is mapped, so the result is always reported as a plain move.
            var pn = PointExtensions.Transform(pt.Location);
            pt.Easting = pn.X;
            pt.Northing = pn.Y;
            pt.Elevation = pn.Z;

            // The entry for this point number is looked up and updated after the move, using the
            // location read back from the point.
            CoordinateTransformation.PointLocations[pt.PointNumber].NewLocation = pt.Location;
            return TransformType.Move;
        }

        public static void CopySurveyPoint(ObjectId ptId)
        {
            Document doc = AD.DocumentManager.MdiActiveDocument;

            using (DocumentLock docLock = doc.LockDocument())
            {
                using (Transaction tx = doc.TransactionManager.StartTransaction())
                {
                    Autodesk.Civil.ApplicationServices.CivilDocument civDoc = CA.ActiveDocument;
                    CogoPoint pt = tx.GetObject(ptId, OpenMode.ForWrite, false) as CogoPoint;

                    if (pt != null)
                    {
                        Point3d insPoint = pt.Location;
                        // The second argument is passed as false to CogoPoints.Add; nothing else
                        // is set on the point at creation.
                        ObjectId newPtId = civDoc.CogoPoints.Add(insPoint, false);

                        // Returning here leaves the transaction uncommitted, so nothing is
                        // written.
                        if (newPtId == ObjectId.Null) { return; }

                        //Set new CogoPoint with the same properties.
                        uint n = pt.PointNumber;
                        // Name and number are read before the original is erased, so they can
                        // still be given to the new point afterwards.
                        string name = pt.PointName;
                        CogoPoint newPt = tx.GetObject(newPtId, OpenMode.ForWrite, false) as CogoPoint;

                        if (newPt != null)
                        {
                            newPt.StyleId = pt.StyleId;
                            try { newPt.SwapIdWith(ptId, true, true); }
                            catch (Exception ex) { Utils.WriteLine(ex.Message); return; } //keep the original point: the transaction is not committed

                            //Erase original point
                            pt.UpgradeOpen();
                            pt.Erase();

                            // The name and number are assigned only after the original has been
                            // erased.
                            newPt.PointName = name;
                            newPt.PointNumber = n;
                        }
                    }

                    tx.Commit();
                }
            }
        }

    }
}
