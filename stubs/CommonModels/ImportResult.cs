// Stands in for the maker's GALMEZA.CommonModels.Importing ImportResult enum: how an imported item was stored.
namespace GALMEZA.CommonModels.Importing;

/// <summary>
/// The outcome of importing one item.
/// </summary>
public enum ImportResult
{
    /// <summary>Nothing was imported.</summary>
    None,
    /// <summary>The item was stored as a new item.</summary>
    Created,
    /// <summary>An equal item existed and was reused.</summary>
    Reused,
    /// <summary>An existing item was merged with the imported one.</summary>
    Merged,
    /// <summary>The item was stored under another name.</summary>
    Renamed
}
