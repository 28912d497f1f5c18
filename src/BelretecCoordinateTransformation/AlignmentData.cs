/*
 * Defines JSON-serializable records for alignment and profile entities, and the extension methods
 * and comparer they use to test equality within a tolerance. Doubles, points and extents are
 * compared with EqualsEx rather than exactly. Point2dConverter writes points as rounded X/Y
 * objects and reads them back. GetStationStringWithEquationsNoException limits a raw station to
 * the alignment's range before formatting it, and returns an empty string when it fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using IxteNor;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace BelretecCoordinateTransformation;

/// <summary>
/// Converts a Point2d to and from a JSON object with numeric "X" and "Y" properties.
/// </summary>
public class Point2dConverter : JsonConverter<Point2d>
{
    /// <summary>
    /// Accepts only an object token; any other starting token throws JsonException.
    /// </summary>
    public override Point2d Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException();
        }

        // A property missing from the JSON leaves its coordinate at 0, so {"Y":2} reads as (0, 2).
        double x = 0, y = 0;

        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject)
                return new Point2d(x, y);

            if (reader.TokenType == JsonTokenType.PropertyName)
            {
                string propertyName = reader.GetString();
                // Moves from the property name to its value token before the value is read. Names
                // other than "X" and "Y" are skipped by the switch.
                reader.Read();
                switch (propertyName)
                {
                    case "X":
                        x = reader.GetDouble();
                        break;
                    case "Y":
                        y = reader.GetDouble();
                        break;
                }
            }
        }

        // Reached only when input ends before the closing brace of the object.
        throw new JsonException();
    }

    public override void Write(Utf8JsonWriter writer, Point2d value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        // Rounds each coordinate to IxteNor.ExtenstionClass.DOUBLE_ROUND decimal places, so a
        // write followed by a read can differ slightly from the original point.
        writer.WriteNumber("X", Math.Round(value.X, IxteNor.ExtenstionClass.DOUBLE_ROUND));
        writer.WriteNumber("Y", Math.Round(value.Y, IxteNor.ExtenstionClass.DOUBLE_ROUND));
        writer.WriteEndObject();
    }
}

public class AlignmentEntityInfo
{
    /// <summary>
    /// Sentinel for a station that has not been set; both station properties start with this value.
    /// </summary>
    public static readonly double stationInitValue = -double.MaxValue;

    public int Index { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double StartStation { get; set; } = stationInitValue;
    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double EndStation { get; set; } = stationInitValue;

    public AlignmentEntityType Type { get; set; }

    public string NameA { get; set; } = string.Empty;

    public string NameB { get; set; } = string.Empty;

    public string NameC { get; set; } = string.Empty;

    [JsonConverter(typeof(Point2dConverter))]
    public Point2d PointA { get; set; }

    [JsonConverter(typeof(Point2dConverter))]
    public Point2d PointB { get; set; }

    [JsonConverter(typeof(Point2dConverter))]
    public Point2d PointC { get; set; }

    public string SubEntName { get; set; } = string.Empty;

    /// <summary>
    /// Serialized under a capitalized name while the C# property stays lower-case.
    /// </summary>
    [JsonPropertyName("ListArcRadiusAndSpiralLen")]
    public List<double> listArcRadiusAndSpiralLen { get; set; } = new List<double>();

    /// <summary>
    /// Compares stations and points with EqualsEx tolerance and names exactly. The radius/spiral
    /// list must match in length and order, element by element through DoubleComparer; a null
    /// argument gives false.
    /// </summary>
    public bool Equals(AlignmentEntityInfo other)
    {
        if (other == null)
            return false;

        return Index == other.Index &&
               StartStation.EqualsEx(other.StartStation) &&
               EndStation.EqualsEx(other.EndStation) &&
               Type == other.Type &&
               NameA == other.NameA &&
               NameB == other.NameB &&
               NameC == other.NameC &&
               PointA.EqualsEx(other.PointA) &&
               PointB.EqualsEx(other.PointB) &&
               PointC.EqualsEx(other.PointC) &&
               SubEntName == other.SubEntName &&
               listArcRadiusAndSpiralLen.SequenceEqual(other.listArcRadiusAndSpiralLen, new DoubleComparer());
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as AlignmentEntityInfo);
    }

    /// <summary>
    /// Hashes the scalar fields through an anonymous type's value-based hash and adds only the
    /// count of the list, not its contents.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(new { Index, StartStation, EndStation, Type, NameA, NameB, NameC, PointA, PointB, PointC, SubEntName }.GetHashCode(),
                                listArcRadiusAndSpiralLen.Count);
    }
}

public class ProfileEntityInfo : IEquatable<ProfileEntityInfo>
{
    public int Index { get; set; }

    public uint EntityId { get; set; }

    /// <summary>
    /// EntityType is written as its enum name; the two constraint enums use the serializer's
    /// default numeric form.
    /// </summary>
    [JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public ProfileEntityType EntityType { get; set; }

    public ProfileEntityConstraintType Constraint1 { get; set; }

    public EntityVerticalConstraintType Constraint2 { get; set; }
    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double StartStation { get; set; }
    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double StartElevation { get; set; }
    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double EndStation { get; set; }
    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double EndElevation { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double Length { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double ArcRadius { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double ParabolaKValue { get; set; }

    /// <summary>
    /// Integer and enum fields must match exactly, and every double must match within EqualsEx
    /// tolerance.
    /// </summary>
    public bool Equals(ProfileEntityInfo other)
    {
        if (other == null)
            return false;

        return Index == other.Index &&
                EntityId == other.EntityId &&
                EntityType == other.EntityType &&
                Constraint1 == other.Constraint1 &&
                Constraint2 == other.Constraint2 &&
                StartStation.EqualsEx(other.StartStation) &&
                StartElevation.EqualsEx(other.StartElevation) &&
                EndStation.EqualsEx(other.EndStation) &&
                EndElevation.EqualsEx(other.EndElevation) &&
                Length.EqualsEx(other.Length) &&
                ArcRadius.EqualsEx(other.ArcRadius) &&
                ParabolaKValue.EqualsEx(other.ParabolaKValue);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as ProfileEntityInfo);
    }

    public override int GetHashCode()
    {
        return new { Index, EntityId, EntityType, Constraint1, Constraint2, StartStation, StartElevation, EndStation, EndElevation, Length, ArcRadius, ParabolaKValue }.GetHashCode();
    }
}

/// <summary>
/// Holds one profile's entity list for serialization; profileId and profileName exist only at run
/// time and are excluded from JSON.
/// </summary>
public class ProfileEntityInfos : IEquatable<ProfileEntityInfos>
{
    [JsonIgnore]
    public ObjectId profileId { get; set; }

    [JsonIgnore]
    public string profileName { get; set; }

    public string profileDescription { get; set; }
    public List<ProfileEntityInfo> profileEntityInfoList { get; set; }

    public ProfileEntityInfos()
    {
        profileEntityInfoList = new List<ProfileEntityInfo>();
    }

    public bool Equals(ProfileEntityInfos other)
    {
        if (other == null)
            return false;

        // Entities are compared in order through ProfileEntityInfo.Equals, and the description is
        // compared exactly. profileId and profileName play no part, so two different profiles with
        // the same content count as equal.
        bool eqProfileInfos = this.profileEntityInfoList.SequenceEqual(other.profileEntityInfoList) &&
                this.profileDescription == other.profileDescription;

        return eqProfileInfos;
    }
    public override bool Equals(object obj)
    {
        return obj is ProfileEntityInfos other && Equals(other);
    }
}

public class ProfileEntityAdjustParameter
{
    public static readonly double stationInitValue = -double.MaxValue;

    public ProfileEntityType Type { get; set; }

    public ProfileEntityConstraintType Constraint1 { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double FromValue { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double ToValue { get; set; }

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double StartStation { get; set; } = stationInitValue;

    [JsonConverter(typeof(Civil.DoubleConverter))]
    public double EndStation { get; set; } = stationInitValue;

    /// <summary>
    /// Gives the display label of the adjustable value for the entity type: "Radius" for circular
    /// curves, "K Value" for either parabola. Any other type is logged as an error and gives an
    /// empty string.
    /// </summary>
    public string ParameterName
    {
        get
        {
            switch (Type)
            {
                case ProfileEntityType.Circular:
                    return "Radius";
                case ProfileEntityType.ParabolaSymmetric:
                case ProfileEntityType.ParabolaAsymmetric:
                    return "K Value";
                default:
                    AlignmentUtilities.WriteLog("ERROR: ProfileEntityAdjustParameter: ProfileEntityType is wrong.");
                    return "";
            }
        }
    }
}

public class ProfileEntityAdjustParameters : List<ProfileEntityAdjustParameter>
{
}

public static class ExtenstionClass
{
    /// <summary>
    /// Converts degrees to radians, for example 180 becomes π.
    /// </summary>
    public static double ToRadian(this double deg)
    {
        return deg * Math.PI / 180.0;
    }

    /// <summary>
    /// True only when the difference is strictly below IxteNor's TOLORENCE, so a difference exactly
    /// equal to it counts as unequal.
    /// </summary>
    public static bool EqualsEx(this double value, double toValue)
    {
        return Math.Abs(value - toValue) < IxteNor.ExtenstionClass.TOLORENCE;
    }

    /// <summary>
    /// Compares each coordinate on its own, not the distance between the points; the 3D overload
    /// does the same for Z.
    /// </summary>
    public static bool EqualsEx(this Point2d value, Point2d toValue)
    {
        return value.X.EqualsEx(toValue.X) && value.Y.EqualsEx(toValue.Y);
    }

    public static bool EqualsEx(this Point3d value, Point3d toValue)
    {
        return value.X.EqualsEx(toValue.X) && value.Y.EqualsEx(toValue.Y) && value.Z.EqualsEx(toValue.Z);
    }

    /// <summary>
    /// Extents match when both their minimum and maximum corners match.
    /// </summary>
    public static bool EqualsEx(this Extents3d value, Extents3d toValue)
    {
        return value.MinPoint.EqualsEx(toValue.MinPoint) && value.MaxPoint.EqualsEx(toValue.MaxPoint);
    }

    /// <summary>
    /// Formats a station with station equations without throwing. A null alignment or any exception
    /// is logged and gives an empty string.
    /// </summary>
    public static string GetStationStringWithEquationsNoException(this Alignment alignment, double rawStation)
    {
        if (alignment == null)
        {
            Utils.WriteErrorLine("GetStationStringWithEquationsNoException alignment is null.");
            return string.Empty;
        }

        // Limits the station to the alignment's range first; with stations 0 to 1000, an input of
        // 1200 is formatted as 1000.
        if (rawStation > alignment.EndingStation)
            rawStation = alignment.EndingStation;
        if (rawStation < alignment.StartingStation)
            rawStation = alignment.StartingStation;
        try
        {
            return alignment.GetStationStringWithEquations(rawStation);
        }
        catch (System.Exception e)
        {
            Utils.WriteErrorLine($"GetStationStringWithEquationsNoException exception={e.Message}");
            return string.Empty;
        }
    }
}

/// <summary>
/// Lets LINQ methods such as SequenceEqual compare doubles within EqualsEx tolerance.
/// </summary>
public class DoubleComparer : IEqualityComparer<double>
{
    public bool Equals(double x, double y)
    {
        return x.EqualsEx(y);
    }

    public int GetHashCode(double obj)
    {
        return obj.GetHashCode();
    }
}
