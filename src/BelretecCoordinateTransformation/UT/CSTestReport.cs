/*
 * Gathers the results of a coordinate transformation run into one report object that can be
 * serialized and compared with another report. ReadData takes the results, point, surface and
 * adjustment data from the static CoordinateTransformation members. It takes profile locations for
 * a vertical transform and alignment locations otherwise, so on a new report only one of the two
 * is set. Equals compares each collection regardless of insertion order. DBEntityInfo records an
 * entity's type name, Civil name and extent corners, is built by GetDBEntityInfo inside the
 * caller's transaction, and compares extents with a tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Autodesk.Civil.DatabaseServices;

namespace BelretecCoordinateTransformation.UT
{
    public class CSTestReport : IEquatable<CSTestReport?>
    {
        public TransformResultsCollection? ResultsCollection { get; set; }
        public Dictionary<uint, PointLocation>? PointLocations { get; set; }
        public Dictionary<string, AlignmentLocation>? AlignmentLocations { get; set; }

        /// <summary>
        /// JsonIgnore keeps the adjustment parameters out of the serialized report, and Equals does
        /// not compare them either.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, AlignmentAndProfileAdjustParameters>? AlignmentAdjustParameters { get; set; }
        public Dictionary<string, AlignmentLocation>? ProfileLocations { get; set; }
        public Dictionary<string, SurfaceLocation>? SurfaceLocations { get; set; }
        internal void ReadData()
        {
            ResultsCollection = CoordinateTransformation.ResultsCollection;
            PointLocations = CoordinateTransformation.PointLocations;
            AlignmentAdjustParameters = CoordinateTransformation.AlignmentAdjustParameters;
            SurfaceLocations = CoordinateTransformation.SurfaceLocations;
            // The branch not taken leaves its property as it was, which is null on a fresh report.
            if (CTSettings.IsVerticalTransform)
                ProfileLocations = CoordinateTransformation.ProfileLocations;
            else
                AlignmentLocations = CoordinateTransformation.AlignmentLocations;
        }

        public bool Equals(CSTestReport? other)
        {
            if (other == null) return false;
            // Without an operator overload, == is reference equality here and short-circuits
            // comparing a report with itself.
            if (this == other) return true;
            // Each collection is sorted by ClassName or by key before SequenceEqual, so two
            // reports built in different insertion orders still match, and dictionary entries
            // compare as key and value pairs.
            if (ResultsCollection.OrderBy(result => result.ClassName).SequenceEqual(other.ResultsCollection.OrderBy(result => result.ClassName)))
                if (PointLocations.OrderBy(kv => kv.Key).SequenceEqual(other.PointLocations.OrderBy(kv => kv.Key)))
                    if (AlignmentLocations == other.AlignmentLocations || AlignmentLocations != null && other.AlignmentLocations != null && AlignmentLocations.OrderBy(kv => kv.Key).SequenceEqual(other.AlignmentLocations.OrderBy(kv => kv.Key)))
                        if (ProfileLocations == other.ProfileLocations || ProfileLocations != null && other.ProfileLocations != null && ProfileLocations.OrderBy(kv => kv.Key).SequenceEqual(other.ProfileLocations.OrderBy(kv => kv.Key)))
                            return SurfaceLocations.OrderBy(kv => kv.Key).SequenceEqual(other.SurfaceLocations.OrderBy(kv => kv.Key));

            return false;
        }
        public override bool Equals(object? obj) => Equals(obj as CSTestReport);
        /// <summary>
        /// The ?.Count form contributes null for a missing collection, so reports with a missing
        /// collection and reports with an empty one hash differently.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(ResultsCollection?.Count, PointLocations?.Count, AlignmentLocations?.Count, ProfileLocations?.Count, SurfaceLocations?.Count);
    }

    public class DBEntityInfo : IEquatable<DBEntityInfo?>
    {
        public string? EntityType { get; set; }
        public string? CivilEntityName { get; set; }
        [JsonConverter(typeof(BelretecCoordinateTransformation.Civil.Point3dConverter))]
        public Autodesk.AutoCAD.Geometry.Point3d MinPoint { get; set; }
        [JsonConverter(typeof(BelretecCoordinateTransformation.Civil.Point3dConverter))]
        public Autodesk.AutoCAD.Geometry.Point3d MaxPoint { get; set; }

        public bool Equals(DBEntityInfo? other)
        {
            if (other == null) return false;
            if (this == other) return true;
            // Extent corners are compared with EqualsEx, so small floating-point drift after a
            // round trip does not break equality.
            if (EntityType == other.EntityType
                && (CivilEntityName == other.CivilEntityName || CivilEntityName == other.CivilEntityName)
                && MinPoint.EqualsEx(other.MinPoint) && MaxPoint.EqualsEx(other.MaxPoint)) 
                return true;
            return false;
        }

        public static DBEntityInfo? GetDBEntityInfo(Autodesk.AutoCAD.DatabaseServices.ObjectId oid, Autodesk.AutoCAD.DatabaseServices.Transaction tr)
        {
            // Objects that are not entities give null rather than a partial record.
            if (tr.GetObject(oid, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) is not Autodesk.AutoCAD.DatabaseServices.Entity entity)
                return null;

                try
                {
                    if (entity is AutoFeatureLabelGroup) return null; // Cannot obtain extents before transform.

                    var result = new DBEntityInfo();
                    result.EntityType = entity.GetType().Name;
                    // A failure reading extents drops into the catch below, is logged with the
                    // entity type, and the method returns null.
                    result.MinPoint = entity.GeometricExtents.MinPoint;
                    result.MaxPoint = entity.GeometricExtents.MaxPoint;

                    if (entity is Autodesk.Civil.DatabaseServices.Entity civilEntity)
                    {
                        // A failure reading the Civil name is swallowed, so the record keeps its
                        // extents with CivilEntityName left null.
                        try
                        {
                            result.CivilEntityName = civilEntity.Name;
                        }
                        catch
                        {
                        }
                    }
                   
                    return result;
                }
                catch (Exception ex)
                {
                     IxteNor.Utils.WriteLine($"GetDBEntityInfo Entity type={entity.GetType().Name} with Exception={ex.Message} ");
                }

                return null;
        }
    }
}
