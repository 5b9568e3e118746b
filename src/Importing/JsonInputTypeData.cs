namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Identifies a JSON file layout by its version and the name of its root node; used as the key
    /// of an importer's version map.
    /// </summary>
    /// <param name="Version">The value of the version node, 0 when the file has none.</param>
    /// <param name="RootNodeName">The name of the first node other than the version node.</param>
    public record JsonInputTypeData(int Version, string RootNodeName);
}
