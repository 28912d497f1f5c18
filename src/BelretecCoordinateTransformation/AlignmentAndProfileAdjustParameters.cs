/*
 * Holds the before-and-after records of a coordinate transformation (points, alignments, surfaces)
 * and the per-entity alignment adjustment parameters, in a form that System.Text.Json can write
 * and read back. PointLocation keeps latitude/longitude in step with its coordinates: setting
 * OrgLocation or NewLocation recomputes the matching lat/long through the static transforms in
 * PointExtensions, so PointExtensions.SetTransform has to run before these setters are used. The
 * Equals methods compare doubles and points with the tolerance-based EqualsEx, while the hash
 * codes combine the raw values. Extents3dConverter stores an extents box as a flat array of six
 * rounded numbers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BelretecCoordinateTransformation;

/// <summary>
/// One named point with its source and target positions, their latitude/longitude, and its station
/// text before and after the transformation.
/// </summary>
public class PointLocation : IEquatable<PointLocation>
{
    public string Name { get; set; }

    Point3d _OrgLocation;

    [JsonConverter(typeof(Civil.Point3dConverter))]
    public Point3d OrgLocation
    {
        get => _OrgLocation;
        set
        {
            // The field is assigned first so that the lat/long below is derived from the new
            // value; a later assignment to OrgLatLong, such as one read from JSON after
            // OrgLocation, replaces the computed value.
            _OrgLocation = value;
            _OrgLatLong = _OrgLocation.ToLatLongSource();
        }
    }

    /// <summary>
    /// Private auto-property acting as the backing store for OrgLatLong.
    /// </summary>
    private Point2d _OrgLatLong { get; set; }

    [JsonConverter(typeof(Point2dConverter))]
    public Point2d OrgLatLong
    {
        get => _OrgLatLong;
        set => _OrgLatLong = value;
    }

    Point3d _NewLocation;

    [JsonConverter(typeof(Civil.Point3dConverter))]
    public Point3d NewLocation
    {
        get => _NewLocation;
        set
        {
            _NewLocation = value;
            // Uses the target-side lat/long transform, whereas OrgLocation uses the source-side
            // one.
            _NewLatLong = _NewLocation.ToLatLongTarget();
        }
    }

    Point2d _NewLatLong;

    [JsonConverter(typeof(Point2dConverter))]
    public Point2d NewLatLong
    {
        get => _NewLatLong;
        set => _NewLatLong = value;
    }

    public string OrgStation { get; set; }

    /// <summary>
    /// Numeric station kept only in memory and excluded from JSON, so it is not carried over when
    /// the object is deserialized and does not take part in Equals.
    /// </summary>
    [JsonIgnore]
    public double dOrgStation { get; set; }

    public string NewStation { get; set; }

    public bool Equals(PointLocation? other)
    {
        if (other == null)
        {
            return false;
        }

        // Strings are compared exactly and coordinates within the EqualsEx tolerance.
        return Name == other.Name &&
            OrgLocation.EqualsEx(other.OrgLocation) &&
            OrgLatLong.EqualsEx(other.OrgLatLong) &&
             NewLocation.EqualsEx(other.NewLocation) &&
             NewLatLong.EqualsEx(other.NewLatLong) &&
             OrgStation == other.OrgStation &&
             NewStation == other.NewStation;
    }

    public override bool Equals(object? obj)
    {
        return obj is PointLocation other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Combines the same seven members that Equals checks.
        return HashCode.Combine(Name, OrgLocation, OrgLatLong, NewLocation, NewLatLong, OrgStation, NewStation);
    }
}

public class AlignmentEntitySegmentSetValue
{
    public string segmentType { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double orgValue { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double newValue { get; set; }

    /// <summary>
    /// Read-only mirror of segmentType; it is written to JSON but has no setter, so it is ignored
    /// when reading.
    /// </summary>
    public string segmentTypeName => segmentType;

    /// <summary>
    /// Public field defaulting to true; System.Text.Json skips fields unless the serializer options
    /// include them.
    /// </summary>
    public bool setOK = true;
}

public class AlignmentEntityAdjustParameter
{
    /// <summary>
    /// Sentinel meaning "station not set"; StartStation and EndStation start at this value, and
    /// AlignmentInfo.connectionBroken tests for the same kind of marker.
    /// </summary>
    public static readonly double stationInitValue = double.MinValue;

    public Autodesk.Civil.DatabaseServices.AlignmentEntityConstraintType constraintType { get; set; }

    public Autodesk.Civil.DatabaseServices.AlignmentEntityType alignmentEntityType { get; set; }

    /// <summary>
    /// Enum names are exposed as strings for output only; they have no setters.
    /// </summary>
    public string alignmentEntityTypeName => alignmentEntityType.ToString();

    public string constraintTypeName => constraintType.ToString();

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double StartStation { get; set; } = stationInitValue;

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double EndStation { get; set; } = stationInitValue;

    /// <summary>
    /// Public field, so like setOK it is serialized only when fields are included.
    /// </summary>
    public List<AlignmentEntitySegmentSetValue> alignmentEntitySegmentSetValues = [];
}

public class AlignmentAndProfileAdjustParameters
{
    public string AlignmentName { get; set; }

    public List<AlignmentEntityAdjustParameter> AlignmentAdjustParameters = [];

    /// <summary>
    /// Keyed by string, one set of profile adjustment parameters per key.
    /// </summary>
    public Dictionary<string, ProfileEntityAdjustParameters> ProfileAdjustParameters = [];

    public bool IsAlignmentBroken = false;
}

public class AlignmentLocation : IEquatable<AlignmentLocation>
{
    public string Name { get; set; }

    public List<PointLocation> PiList { get; set; } = [];

    public bool Equals(AlignmentLocation? other)
    {
        if (other == null)
        {
            return false;
        }

        // Order-sensitive: both PI lists must hold equal points in the same sequence, using
        // PointLocation.Equals.
        return Name == other.Name && PiList.SequenceEqual(other.PiList);
    }

    public override bool Equals(object? obj)
    {
        return obj is AlignmentLocation other && Equals(other);
    }

    public override int GetHashCode()
    {
        // A null Name contributes 0. Each point then folds in as hash*31 + pointHash; for example,
        // hash 0 followed by point hashes 5 and 7 gives (0*31+5)*31+7 = 162. Overflow wraps in the
        // default unchecked context.
        int hash = Name?.GetHashCode() ?? 0;
        foreach (var point in PiList)
        {
            hash = (hash * 31) + point.GetHashCode();
        }
        return hash;
    }
}

public class SurfaceLocation : IEquatable<SurfaceLocation>
{
    public string Name { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double OrgArea { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double NewArea { get; set; }

    [JsonConverter(typeof(Extents3dConverter))]
    public Extents3d OrgExtents3d { get; set; }

    [JsonConverter(typeof(Extents3dConverter))]
    public Extents3d NewExtents3d { get; set; }

    public int TriangleCount { get; set; } = 0;

    public bool Equals(SurfaceLocation? other)
    {
        if (other == null)
        {
            return false;
        }

        // Same-instance shortcut before the tolerance comparisons.
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Areas and extents are compared within tolerance, and the name and triangle count
        // exactly.
        if (Name == other.Name &&
          OrgArea.EqualsEx(other.OrgArea) &&
          NewArea.EqualsEx(other.NewArea) &&
          OrgExtents3d.EqualsEx(other.OrgExtents3d) &&
          NewExtents3d.EqualsEx(other.NewExtents3d) &&
          TriangleCount.Equals(other.TriangleCount))
        {
            return true;
        }

        return false;

    }

    public override bool Equals(object? obj)
    {
        return obj is SurfaceLocation other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Name, OrgArea, NewArea, OrgExtents3d, NewExtents3d, TriangleCount);
    }
}

public class Extents3dConverter : JsonConverter<Extents3d>
{
    public override Extents3d Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Expects exactly six numbers, min X/Y/Z then max X/Y/Z, for example [0,0,0,10,20,5].
        if (reader.TokenType != JsonTokenType.StartArray)
        {
            throw new JsonException();
        }

        reader.Read();
        double minX = reader.GetDouble();
        reader.Read();
        double minY = reader.GetDouble();
        reader.Read();
        double minZ = reader.GetDouble();
        reader.Read();
        double maxX = reader.GetDouble();
        reader.Read();
        double maxY = reader.GetDouble();
        reader.Read();
        double maxZ = reader.GetDouble();
        // After the sixth number this must land on the closing bracket; a seventh element or a
        // missing one ends in a JsonException or a GetDouble failure.
        reader.Read();

        if (reader.TokenType != JsonTokenType.EndArray)
        {
            throw new JsonException();
        }

        return new Extents3d(new Point3d(minX, minY, minZ), new Point3d(maxX, maxY, maxZ));
    }

    public override void Write(Utf8JsonWriter writer, Extents3d value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        // Each coordinate is rounded to DOUBLE_ROUND decimal places, so a write-then-read round
        // trip loses any precision beyond that.
        writer.WriteNumberValue(Math.Round(value.MinPoint.X, IxteNor.ExtenstionClass.DOUBLE_ROUND));
        writer.WriteNumberValue(Math.Round(value.MinPoint.Y, IxteNor.ExtenstionClass.DOUBLE_ROUND));
        writer.WriteNumberValue(Math.Round(value.MinPoint.Z, IxteNor.ExtenstionClass.DOUBLE_ROUND));
        writer.WriteNumberValue(Math.Round(value.MaxPoint.X, IxteNor.ExtenstionClass.DOUBLE_ROUND));
        writer.WriteNumberValue(Math.Round(value.MaxPoint.Y, IxteNor.ExtenstionClass.DOUBLE_ROUND));
        writer.WriteNumberValue(Math.Round(value.MaxPoint.Z, IxteNor.ExtenstionClass.DOUBLE_ROUND));
        writer.WriteEndArray();
    }
}
