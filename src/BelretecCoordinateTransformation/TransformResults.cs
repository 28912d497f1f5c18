/*
 * Records the outcome of transforming one class of objects. Each record holds pass, fail and skip
 * counts and flags for the kind of change applied, such as move, rotate, scale or datum shift, or
 * why work was skipped. The collection type is a plain list of these records. Equality compares
 * all thirteen members by value, and the hash code covers the same members.
 */
using System.Collections.Generic;

namespace BelretecCoordinateTransformation;

/// <summary>
/// Class used to track the number passed and failed for a given TransformDB class.
/// </summary>
public class TransformResultsCollection : List<TransformResults>
{
}

/// <summary>
/// Class used to track the number passed and failed for a given TransformDB class.
/// </summary>
public class TransformResults : IEquatable<TransformResults>
{
    public string ClassName { get; set; }

    public int Pass { get; set; }

    public int Fail { get; set; }

    public int SkipCount { get; set; }

    public bool Move { get; set; }

    public bool Rotate { get; set; }

    public bool Scale { get; set; }

    public bool Automatic { get; set; }

    public bool Skipped { get; set; }

    public bool NotImplemented { get; set; }

    public bool NotComplete { get; set; }

    public bool DefaultMethod { get; set; }

    public bool DatumShift { get; set; }

    public bool Equals(TransformResults? other)
    {
        if (other == null)
        {
            return false;
        }

        return ClassName == other.ClassName &&
            Pass == other.Pass &&
            Fail == other.Fail &&
            SkipCount == other.SkipCount &&
            Move == other.Move &&
            Rotate == other.Rotate &&
            Scale == other.Scale &&
            Automatic == other.Automatic &&
            Skipped == other.Skipped &&
            NotImplemented == other.NotImplemented &&
            NotComplete == other.NotComplete &&
            DefaultMethod == other.DefaultMethod &&
            DatumShift == other.DatumShift;
    }

    public override bool Equals(object? obj)
    {
        return obj is TransformResults other && Equals(other);
    }

    public override int GetHashCode()
    {
        // HashCode.Combine accepts at most eight values, so the last six flags are combined first
        // and passed in as the eighth value.
        return HashCode.Combine(
            ClassName,
            Pass,
            Fail,
            SkipCount,
            Move,
            Rotate,
            Scale,
            HashCode.Combine(Automatic, Skipped, NotImplemented, NotComplete, DefaultMethod, DatumShift));
    }
}
