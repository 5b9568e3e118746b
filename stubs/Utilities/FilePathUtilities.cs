// Stands in for the maker's GALMEZA.Utilities FilePathUtilities: checks whether a text is a file path.
namespace GALMEZA.Utilities;

/// <summary>
/// Checks file path texts.
/// </summary>
public static class FilePathUtilities
{
    /// <summary>
    /// Checks whether a text is a file path: not blank, with no character a path cannot hold and a file name.
    /// </summary>
    /// <param name="value">The text.</param>
    /// <param name="isStrict">Whether the path must also be fully qualified.</param>
    /// <returns>True if the text is a file path, false otherwise.</returns>
    public static bool IsFilePath(string value, bool isStrict)
    {
        if (string.IsNullOrWhiteSpace(value)) return false;

        var path = value.Trim();
        if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) return false;
        if (string.IsNullOrEmpty(Path.GetFileName(path))) return false;
        if (Path.GetFileName(path).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;

        return !isStrict || Path.IsPathFullyQualified(path);
    }
}
