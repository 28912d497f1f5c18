/*
 * Describes one alignment's stored state (its entity list, profiles keyed by name, profile views,
 * event points, layer and description) and compares two such snapshots member by member.
 * connectionBroken marks an alignment in which any entity still carries the unset station
 * sentinel. Equality treats profile views as a set keyed by name, but it compares the other
 * collections in their stored order.
 */
using System.Text.Json.Serialization;
using BelretecCoordinateTransformation.UT;

namespace BelretecCoordinateTransformation;

public class AlignmentInfo : IEquatable<AlignmentInfo>
{
    /// <summary>
    /// True as soon as one entity's start or end station equals the sentinel within tolerance; this
    /// value is computed and never written to JSON.
    /// </summary>
    [JsonIgnore]
    public bool connectionBroken => alignmentEntInfos.Find(x =>
        ExtenstionClass.EqualsEx(x.StartStation, AlignmentEntityInfo.stationInitValue) ||
        ExtenstionClass.EqualsEx(x.EndStation, AlignmentEntityInfo.stationInitValue)) != null;

    public List<AlignmentEntityInfo> alignmentEntInfos { get; set; }

    public Dictionary<string, ProfileEntityInfos> profileInfos
    {
        get;
        set;
    }

    public Dictionary<string, DBEntityInfo> profileViewInfoDict { get; set; }

    public Civil.AlignmentEventPoints alignmentEventPoints { get; set; }

    public string layerName { get; set; }

    public string description { get; set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as AlignmentInfo);
    }

    public bool Equals(AlignmentInfo? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Compares each key with default equality and each DBEntityInfo with its own default
        // equality.
        var profileViewInfoComparer = new DictionaryEntryComparer<string, DBEntityInfo>(EqualityComparer<DBEntityInfo>.Default);


        if (alignmentEntInfos.SequenceEqual(other.alignmentEntInfos) &&
            profileInfos.SequenceEqual(other.profileInfos) &&
            profileViewInfoDict.ToList().OrderBy(p => p.Key).SequenceEqual(other.profileViewInfoDict.ToList().OrderBy(p => p.Key), profileViewInfoComparer)
            && alignmentEventPoints.Equals(other.alignmentEventPoints) &&
            layerName == other.layerName &&
            description == other.description)
        {
            return true;
        }

        return false;
    }
}
