using GALMEZA.CommonModels.Interfaces.Progress;
using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Services;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using Serilog;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Base of the importers: imports the files in chunks into the database of its context manager,
    /// reporting progress and stopping on cancellation as the options say.
    /// </summary>
    public abstract class TEImporterBase<TInput, TResult>
        where TInput : ITEImportParams where TResult : ITEImportResult
    {
        private const int ChunkSize = 50;

        /// <summary>
        /// The name the model-parameters table is stored under.
        /// </summary>
        protected readonly string _modelParametersTableName = TEDatabaseService.ModelParametersTableName;

        /// <summary>
        /// The name, without extension, of a table file that is imported as the model-parameters
        /// table.
        /// </summary>
        protected readonly string _importableModelParametersTableName = "model_parameters";

        private readonly IProgressReporter _progressReporter;
        private readonly CancellationToken _cancellationToken;
        private int _completedCount;

        /// <summary>
        /// The files to import.
        /// </summary>
        public IReadOnlyCollection<TInput> ImportDataList { get; }

        /// <summary>
        /// The context manager that gives the database.
        /// </summary>
        public ITEContextManager ContextManager { get; }

        /// <summary>
        /// The database the items are stored in.
        /// </summary>
        public ITEDatabaseService Context => ContextManager.Context;

        /// <summary>
        /// Whether an item may merge with the existing item of its name.
        /// </summary>
        public bool CanMerge { get; }

        /// <summary>
        /// Whether several files may be parsed at once.
        /// </summary>
        public bool CanImportAsParallel { get; }

        /// <summary>
        /// The conditions that new unique names follow.
        /// </summary>
        public DbNameAddConditions DbConditions { get; }

        /// <summary>
        /// The results of the imported files.
        /// </summary>
        public List<TResult> Results { get; } = [];

        /// <summary>
        /// The file format the importer reads.
        /// </summary>
        public abstract ImportFileType ImportFileExtType { get; }

        /// <summary>
        /// The kind of items the importer stores.
        /// </summary>
        public abstract ImportableEntityType ImportEntityType { get; }

        protected TEImporterBase(IEnumerable<TInput> importDataList, ITEContextManager ctxMgr = null,
            ImportingOptions options = null, DbNameAddConditions conditions = null)
        {
            ImportDataList = importDataList?.ToList() ?? throw new ArgumentNullException(nameof(importDataList));
            ContextManager = ctxMgr ?? new SimpleTEContextManager();
            options ??= ImportingOptions.DefaultOptions;
            CanMerge = options.CanMerge;
            CanImportAsParallel = options.CanImportAsParallel;
            _progressReporter = options.ProgressReporter;
            _cancellationToken = options.CancellationToken;
            DbConditions = conditions ?? DbNameAddConditions.Default;
        }

        /// <summary>
        /// Imports every file, a chunk at a time, until done or cancelled.
        /// </summary>
        public void DoImport()
        {
            _completedCount = 0;
            foreach (var chunk in GetAllowedImportableChunk(ImportDataList))
            {
                if (IsCancellationRequested())
                {
                    Log.Information("Importing of {EntityType} items cancelled.", ImportEntityType);
                    break;
                }
                DoImportChunk(chunk);
            }
            ReportCurrentProgress();
        }

        /// <summary>
        /// Imports one chunk of the files.
        /// </summary>
        protected abstract void DoImportChunk(IEnumerable<TInput> importParams);

        /// <summary>
        /// Tells whether a file's item is imported under a name other than its own.
        /// </summary>
        /// <param name="importData">The file.</param>
        /// <param name="validExplicitName">The name to import the item under, or null.</param>
        /// <returns>True when the item gets the explicit name.</returns>
        public virtual bool ValidateExplicitName(TInput importData, out string validExplicitName)
        {
            validExplicitName = null;
            return false;
        }

        /// <summary>
        /// Gets the name a file's item is imported under instead of its own, or null.
        /// </summary>
        public string GetExplicitElementName(TInput importData)
        {
            return ValidateExplicitName(importData, out var explicitName) ? explicitName : null;
        }

        /// <summary>
        /// Splits items into the chunks that are imported, and staged, together.
        /// </summary>
        protected IEnumerable<IEnumerable<T>> GetAllowedImportableChunk<T>(IEnumerable<T> items)
        {
            return items.Chunk(ChunkSize);
        }

        /// <summary>
        /// Reports the share of files done, in percent.
        /// </summary>
        protected void ReportCurrentProgress()
        {
            var total = ImportDataList.Count;
            _progressReporter?.Report(total == 0 ? 100 : 100.0 * _completedCount / total);
        }

        /// <summary>
        /// Whether the options' cancellation token asks to stop.
        /// </summary>
        protected bool IsCancellationRequested()
        {
            return _cancellationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Counts one more file as done.
        /// </summary>
        protected void IncreaseCompletedCount()
        {
            Interlocked.Increment(ref _completedCount);
        }

        /// <summary>
        /// Saves the items stored so far to the database.
        /// </summary>
        protected void StageChanges()
        {
            Context.SaveChanges();
        }
    }
}
