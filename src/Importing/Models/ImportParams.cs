using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models;

/// <summary>
/// What to import: one file.
/// </summary>
public class ImportParams : ITEImportParams
{
    /// <summary>
    /// The path of the file to import.
    /// </summary>
    public string Filepath { get; }

    public ImportParams(string filepath)
    {
        Filepath = filepath;
    }
}

/// <summary>
/// What to import from a data table file: the file, and optionally only some of its rows.
/// </summary>
public class DtImportParams : ImportParams
{
    /// <summary>
    /// The keys of the rows to import; null imports every row.
    /// </summary>
    public IEnumerable<string> RequestedKeys { get; set; }

    /// <summary>
    /// Whether a requested key missing in the file gets a row of default values.
    /// </summary>
    public bool CreateMissingRequestedKeys { get; set; }

    /// <summary>
    /// New names of keys, by their name in the file.
    /// </summary>
    public Dictionary<string, string> DesiredKeyNameDic { get; set; }

    public DtImportParams(string filepath) : base(filepath)
    {
    }
}

/// <summary>
/// How an uploader stores an item: whether it may merge with an existing item, the naming
/// conditions of new items, and the format the item came from.
/// </summary>
public class UploadParams
{
    /// <summary>
    /// Whether an item may be merged with the existing item of the same name.
    /// </summary>
    public bool CanMerge { get; }

    /// <summary>
    /// The conditions that new unique names follow.
    /// </summary>
    public DbNameAddConditions Conditions { get; }

    /// <summary>
    /// The format of the file the item came from.
    /// </summary>
    public ImportFileType FileType { get; }

    public UploadParams(bool canMerge, DbNameAddConditions conditions, ImportFileType fileType)
    {
        CanMerge = canMerge;
        Conditions = conditions;
        FileType = fileType;
    }
}
