/*
 * Compares dictionary key/value pairs, using the default comparer for keys and a supplied comparer
 * for values, so that ordered entry sequences from two dictionaries can be matched with
 * SequenceEqual.
 */
namespace BelretecCoordinateTransformation;

public class DictionaryEntryComparer<TKey, TValue> : IEqualityComparer<KeyValuePair<TKey, TValue>>
{
    private readonly IEqualityComparer<TValue> _valueComparer;

    public DictionaryEntryComparer(IEqualityComparer<TValue> valueComparer)
    {
        // A null comparer falls back to the default equality of the value type.
        _valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;
    }

    public bool Equals(KeyValuePair<TKey, TValue> x, KeyValuePair<TKey, TValue> y)
    {
        return EqualityComparer<TKey>.Default.Equals(x.Key, y.Key) && _valueComparer.Equals(x.Value, y.Value);
    }

    public int GetHashCode(KeyValuePair<TKey, TValue> obj)
    {
        // The 17/31 hash mixing may overflow; unchecked makes it wrap rather than throw even in a
        // checked build.
        unchecked
        {
            int hash = 17;
            hash = (hash * 31) + EqualityComparer<TKey>.Default.GetHashCode(obj.Key);
            hash = (hash * 31) + _valueComparer.GetHashCode(obj.Value);
            return hash;
        }
    }
}
