// Stands in for the maker's GALMEZA.Extensions dictionary extensions.
namespace GALMEZA.Extensions;

/// <summary>
/// Extensions for dictionaries.
/// </summary>
public static class DictionaryExtensions
{
    /// <summary>
    /// Adds a value under a key, replacing the value already stored under it.
    /// </summary>
    /// <param name="dictionary">The dictionary.</param>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        ArgumentNullException.ThrowIfNull(dictionary);
        dictionary[key] = value;
    }
}
