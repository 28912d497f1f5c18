using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace BelretecCoordinateTransformation
{
    /// <summary>
    /// Helpers that read the active drawing (CSTestUtils.CurDoc) in their own read-only
    /// transactions.
    /// </summary>
    public static class TransformationUtilities
    {
        /// <summary>
        /// Reads back the vertical transformation that SaveTransformInfoToDwg stored in the XData of the drawing's GeoLocationData.
        /// Without it: model Ellipsoid, interpolation -1, scale 1.0.
        /// </summary>
        public static bool GetLatestVerticalCSTransFromDrawing(out string modelName, out short interpolation, out double scale)
        {
            // These defaults are what the caller gets whenever the method returns false.
            modelName = CoordinateTransformation.Ellipsoid;
            interpolation = -1;
            scale = 1.0;

            Database db = CSTestUtils.CurDoc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                GeoLocationData geoData;
                try
                {
                    geoData = tr.GetObject(db.GeoDataObject, OpenMode.ForRead) as GeoLocationData;
                }
                catch (Autodesk.AutoCAD.Runtime.Exception)
                {
                    // No geolocation data assigned to the drawing
                    return false;
                }
                // With no geolocation or no XData this is empty, so the lookup below fails and
                // false is returned.
                TypedValue[] values = geoData?.XData?.AsArray() ?? [];
                // Group code 1001 holds the XData application name. The three entries after it are
                // read as model name, scale and interpolation, in that order.
                int i = Array.FindIndex(values, v => v.TypeCode == 1001 && (string)v.Value == CoordinateTransformation.CSToolApplicationName);
                // Three values must follow the marker, e.g. a marker at index 2 needs at least 6
                // values.
                if (i < 0 || i + 3 >= values.Length)
                {
                    return false;
                }

                // An empty stored name keeps the Ellipsoid default.
                if (!string.IsNullOrEmpty((string)values[i + 1].Value))
                {
                    modelName = (string)values[i + 1].Value;
                }
                // The casts require a double and a short in these slots; other types throw
                // InvalidCastException.
                scale = (double)values[i + 2].Value;
                interpolation = (short)values[i + 3].Value;
                return true;
            }
        }

        /// <summary>
        /// Model-space extents of the active drawing; an empty drawing gives an empty Extents3d.
        /// </summary>
        public static Extents3d FindExtents()
        {
            Extents3d extents = new Extents3d();
            bool empty = true;
            Database db = CSTestUtils.CurDoc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                foreach (ObjectId id in tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord)
                {
                    try
                    {
                        // Non-entities give null and entities without extents throw; both land in
                        // the catch and are skipped.
                        Extents3d entExtents = (tr.GetObject(id, OpenMode.ForRead) as Entity).GeometricExtents;
                        if (empty)
                        {
                            // a new Extents3d lies at the origin: start from the first entity
                            extents = entExtents;
                            empty = false;
                        }
                        // Repeating the first entity's own corners leaves the extents unchanged.
                        extents.AddPoint(entExtents.MinPoint);
                        extents.AddPoint(entExtents.MaxPoint);
                    }
                    catch
                    {
                        // Entities without extents
                    }
                }
            }
            return extents;
        }
    }
}
