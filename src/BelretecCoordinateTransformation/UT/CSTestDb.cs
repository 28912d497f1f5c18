/*
 * Captures a drawing's state for comparison: the current coordinate system name, a freshly read
 * transform report, info for each model-space entity, and alignment, profile and TIN surface data
 * gathered through CoordinateTransformation. Equals compares two such captures field by field, and
 * the JSON attributes fix how the enum and entity list serialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using BelretecCoordinateTransformation.Civil;

namespace BelretecCoordinateTransformation.UT
{
    public class CSTestDb : IEquatable<CSTestDb>
    {
        public string DrawingCS { set; get; }

        /// <summary>
        /// Serialized by enum name rather than number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TransformFlag TransformType { set; get; }
        public Dictionary<string, AlignmentInfo> AlignmentInfos { set; get; }
        public Dictionary<string, TinSurfaceInfo> TinSurfaceInfos { set; get; }

        /// <summary>
        /// Pins the JSON key so renaming the property does not change stored files.
        /// </summary>
        [JsonPropertyName("DBEntityInfos")]
        public List<DBEntityInfo> DBEntityInfos { set; get; }

        public CSTestReport TransformReport { set; get; }

        public bool Equals(CSTestDb other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // TIN surfaces are compared regardless of dictionary order by sorting both by key,
            // while AlignmentInfos and DBEntityInfos are compared in enumeration order, so a
            // differing order there makes them unequal.
            DictionaryEntryComparer<string, TinSurfaceInfo> comparer = new DictionaryEntryComparer<string, TinSurfaceInfo>(EqualityComparer<TinSurfaceInfo>.Default);
            if (DrawingCS == other.DrawingCS && 
                AlignmentInfos.SequenceEqual(other.AlignmentInfos) && 
                TinSurfaceInfos.ToList().OrderBy(p => p.Key).SequenceEqual(other.TinSurfaceInfos.ToList().OrderBy(p => p.Key), comparer) &&
                DBEntityInfos.SequenceEqual(other.DBEntityInfos))
            {
                // The report is compared only after every other field has matched.
                return TransformReport.Equals(other.TransformReport);
            }
            return false;
        }

        public static CSTestDb ReadCSTestDb(Database db)
        {
            CSTestDb retCSTestDb = new CSTestDb();
            retCSTestDb.DrawingCS = Application.GetSystemVariable("CGEOCS").ToString();
            retCSTestDb.ReadDataForReport();
            // Created before the transaction so an exception mid-loop keeps the entries gathered
            // so far; the exception is logged, not rethrown.
            retCSTestDb.DBEntityInfos = new List<DBEntityInfo>();
            using (var trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    foreach (var id in trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord)
                    {
                        // A null result means the entity is skipped and does not appear in the
                        // list.
                        var dbEntInfo = DBEntityInfo.GetDBEntityInfo(id, trans);
                        if (dbEntInfo != null)
                        {
                            retCSTestDb.DBEntityInfos.Add(dbEntInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    IxteNor.Utils.WriteErrorLine($"ReadCSTestDb with Exception={ex.Message}");
                }
            }

            retCSTestDb.AlignmentInfos = new Dictionary<string, AlignmentInfo>();
            retCSTestDb.TinSurfaceInfos = new Dictionary<string, TinSurfaceInfo>();

            CoordinateTransformation.StoreAlignmentsAndProfileInfo(Application.DocumentManager.GetDocument(db), retCSTestDb.AlignmentInfos, true);
            CoordinateTransformation.StoreTinSurfaceInfos(Application.DocumentManager.GetDocument(db), retCSTestDb.TinSurfaceInfos);
            return retCSTestDb;
        }

        /// <summary>
        /// Replaces any existing report with a new one filled from current data.
        /// </summary>
        internal void ReadDataForReport()
        {
            TransformReport = new CSTestReport();
            TransformReport.ReadData();
        }

    }

}
