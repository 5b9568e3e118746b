// Replaces the maker's GALMEZA.Settings.Extensions lookup of a barcode parser's regular expression.
namespace GALMEZA.Settings.Extensions;

/// <summary>
/// Reads the barcode parsers of the settings.
/// </summary>
public static class ParserExtensions
{
    /// <summary>
    /// Gets the regular expression of a barcode part; a part with no parser takes the whole barcode.
    /// </summary>
    public static string GetRegexPattern(this IDictionary<string, string> parsers, string key)
    {
        return parsers != null && parsers.TryGetValue(key, out var pattern) ? pattern : ".*";
    }
}
