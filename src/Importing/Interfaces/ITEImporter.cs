using GALMEZA.CommonModels.Importing;

namespace GALMEZA.TestExecutive.Importing.Interfaces
{
    /// <summary>
    /// What to import: one file.
    /// </summary>
    public interface ITEImportParams
    {
        /// <summary>
        /// The path of the file to import.
        /// </summary>
        string Filepath { get; }
    }

    /// <summary>
    /// The result of importing one item.
    /// </summary>
    public interface ITEImportResult
    {
        /// <summary>
        /// How the item was stored: created, reused, merged or renamed.
        /// </summary>
        ImportResult Result { get; }
    }

    /// <summary>
    /// The result of importing one item, with the entity it was stored as.
    /// </summary>
    public interface ITEImportResult<T> : ITEImportResult
    {
        /// <summary>
        /// The stored entity.
        /// </summary>
        T ResultObj { get; }
    }

    /// <summary>
    /// Imports test methods.
    /// </summary>
    public interface IMethodImporter
    {
        /// <summary>
        /// The result of every imported file.
        /// </summary>
        List<MethodImportResult> Results { get; }

        /// <summary>
        /// Imports every file.
        /// </summary>
        void DoImport();
    }

    /// <summary>
    /// Imports data tables.
    /// </summary>
    public interface IDataTableImporter
    {
        /// <summary>
        /// The result of every imported file.
        /// </summary>
        List<DataTableImportResult> Results { get; }

        /// <summary>
        /// Imports every file.
        /// </summary>
        void DoImport();
    }

    /// <summary>
    /// Imports scripts or states.
    /// </summary>
    public interface IScriptImporter
    {
        /// <summary>
        /// Imports every file.
        /// </summary>
        void DoImport();

        /// <summary>
        /// Gets what the import stored; call when it is done.
        /// </summary>
        ImportedScriptsData GetResultData();
    }
}
