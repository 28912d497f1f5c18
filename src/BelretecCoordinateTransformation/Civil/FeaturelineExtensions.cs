/*
 * Sorts Civil 3D feature lines for the transform and rebuilds a feature line from its base curve.
 * Transformation compares the runtime type name: automatic and corridor feature lines report
 * Automatic, survey figures and ids listed in newfl are skipped, and all others go through
 * RigidBody. ConvertSurveyFigures uses two transactions. The first copies the base curve into
 * model space, saves the style and name, and erases the original. The second creates a new feature
 * line from that curve and gives it the saved style and name.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;

using BelretecCoordinateTransformation.AutoCAD;

using AD = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AecBaseMgd = Autodesk.Aec.DatabaseServices;
using CA = Autodesk.Civil.ApplicationServices.CivilApplication;
namespace BelretecCoordinateTransformation.Civil
{
    public static class FeaturelineExtensions
    {
        /// <summary>
        /// https://help.autodesk.com/view/OARX/2024/ENU/?guid=OARX-ManagedRefGuide-Autodesk_Civil_DatabaseServices_FeatureLine
        /// </summary>
        /// <param name="fl"></param>
        /// <returns></returns>
        public static TransformType Transformation(this FeatureLine fl) 
        {
            if (newfl.Contains(fl.ObjectId)) { return TransformType.Skipped; }
            string? typeName = fl.GetType().FullName;
            // The check compares full type-name strings, so only these exact runtime types match,
            // not subclasses of them.
            if (typeName == "Autodesk.Civil.DatabaseServices.AutoCorridorFeatureLine" ||
                typeName == "Autodesk.Civil.DatabaseServices.AutoFeatureLine")
            { return TransformType.Automatic; }


            if (typeName == "Autodesk.Civil.DatabaseServices.SurveyFigure") { return TransformType.Skipped; }


            try 
            {
                // If this call succeeds, the line is reported as a rigid-body transform.
                fl.RigidBody();
                return TransformType.RigidBody;
            }
            catch (CivilException ex) { IxteNor.Utils.WriteLine(ex.Message); }
            // This is reached only after RigidBody has thrown a CivilException; any other
            // exception type propagates to the caller.
            return TransformType.Move | TransformType.Rotate | TransformType.Scale;
        }

        private static List<ObjectId> newfl = new List<ObjectId>();

        public static void ConvertSurveyFigures(ObjectId oId)
        {
            ObjectId curveId = ObjectId.Null;
            ObjectId styleId = ObjectId.Null;
            string flName = "";

            var doc = AD.DocumentManager.MdiActiveDocument;
            using (var tx = doc.TransactionManager.StartTransaction())
            {
                using (BlockTable bt = (BlockTable)tx.GetObject(doc.Database.BlockTableId, OpenMode.ForRead))
                {
                    using (BlockTableRecord btr = (BlockTableRecord)tx.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite))
                    {
                        // If the id does not open as a FeatureLine, nothing is committed and
                        // curveId stays Null, so the method ends at the validity check below.
                        if (tx.GetObject(oId, OpenMode.ForWrite) is FeatureLine fl)
                        {
                            AecBaseMgd.Entity entity = fl;
                            Curve curve = entity.BaseCurve;
                            btr.AppendEntity(curve);
                            tx.AddNewlyCreatedDBObject(curve, true);
                            curveId = curve.ObjectId;
                            styleId = entity.StyleId;
                            flName = fl.Name;
                            // The commit sits inside the type check, so the appended curve and the
                            // erase are saved together or not at all.
                            fl.Erase();
                            tx.Commit();
                        }
                    }
                }
            }
            // The second step needs the committed curve, so it runs only when the first
            // transaction produced one.
            if (!curveId.IsValid) return;
            using (var tx = doc.TransactionManager.StartTransaction())
            {
                // The line is created with an empty name and renamed below to the name saved from
                // the erased line.
                ObjectId newFlId = FeatureLine.Create("", curveId);
                if (tx.GetObject(newFlId, OpenMode.ForWrite) is FeatureLine newFeatureLine)
                {
                    ((AecBaseMgd.Entity)newFeatureLine).StyleId = styleId;
                    newFeatureLine.Name = flName;
                }
                tx.Commit();
            }
        }
    }
}
