namespace GALMEZA.TestExecutive.Importing.Models;

/// <summary>
/// Base of the items read from import files.
/// </summary>
public abstract class ImportableItemBase
{
    /// <summary>
    /// The name of the item.
    /// </summary>
    public abstract string Name { get; set; }

    /// <summary>
    /// The path of the file the item was read from.
    /// </summary>
    public abstract string Filepath { get; set; }

    /// <summary>
    /// The version of the file, null when it gives none.
    /// </summary>
    public abstract int? FileVersion { get; set; }
}
