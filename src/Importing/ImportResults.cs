using GALMEZA.CommonModels.Importing;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Enums;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// The result of importing one test method.
    /// </summary>
    public class MethodImportResult : ITEImportResult<Method>
    {
        /// <summary>
        /// The stored method: the new one, or the existing one it was merged with.
        /// </summary>
        public Method ResultObj { get; init; }

        /// <inheritdoc/>
        public ImportResult Result { get; init; }
    }

    /// <summary>
    /// The result of importing one data table.
    /// </summary>
    public class DataTableImportResult : ITEImportResult<DataTable>
    {
        /// <summary>
        /// The stored table: the new one, or the existing one it was merged with.
        /// </summary>
        public DataTable ResultObj { get; init; }

        /// <summary>
        /// The stored table.
        /// </summary>
        public DataTable DataTable => ResultObj;

        /// <inheritdoc/>
        public ImportResult Result { get; init; }

        /// <summary>
        /// The rows a merge stored under another key, with their key in the file.
        /// </summary>
        public DataTableMergedData MergedData { get; init; }
    }

    /// <summary>
    /// The rows of an imported table that a merge stored under another key.
    /// </summary>
    public class DataTableMergedData
    {
        /// <summary>
        /// The key cell of each renamed row, with the row's key in the file.
        /// </summary>
        public Dictionary<Data, string> OriginalNameDataDic { get; } = [];
    }

    /// <summary>
    /// The result of importing one script or state.
    /// </summary>
    public class ScriptImportResult : ITEImportResult<Script>
    {
        /// <summary>
        /// The stored script: the new one, or the equal existing one.
        /// </summary>
        public Script ResultObj { get; init; }

        /// <summary>
        /// The stored script.
        /// </summary>
        public Script Script => ResultObj;

        /// <inheritdoc/>
        public ImportResult Result { get; init; }
    }

    /// <summary>
    /// Tells the import result of a merge.
    /// </summary>
    public static class ImportMergeResultExtensions
    {
        /// <summary>
        /// Gets the import result of an item that merged with an existing one of its name.
        /// </summary>
        public static ImportResult ToImportResult(this ImportMergeResult mergeResult) => mergeResult switch
        {
            ImportMergeResult.Consistent => ImportResult.Reused,
            ImportMergeResult.Compatible => ImportResult.Merged,
            _ => ImportResult.Renamed,
        };
    }
}
