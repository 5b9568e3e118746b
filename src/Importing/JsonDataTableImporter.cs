/*
 * Imports data tables from JSON files one chunk at a time: each chunk's import parameters are
 * parsed into importable tables, then each table is uploaded to the context and its result
 * collected. Parsing picks a container type from the map of format version and element name, and
 * with more than one file it may parse in parallel. A chunk's results are added and its changes
 * staged only after every table in it is uploaded, so a cancellation mid-chunk keeps none of that
 * chunk's results.
 */
using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Extensions;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;

namespace GALMEZA.TestExecutive.Importing;

/// <summary>
/// Json Data Table Importer class.
/// </summary>
public class JsonDataTableImporter : JsonImporterBase<DtImportParams, DataTableImportResult>, IDataTableImporter
{
    /// <summary>
    /// Import entity type.
    /// </summary>
    public override ImportableEntityType ImportEntityType => ImportableEntityType.DataTable;

    /// <summary>
    /// Creates a new instance of JsonDataTableImporter.
    /// </summary>
    /// <param name="importDataList">Import paramaters.</param>
    /// <param name="ctxMgr">TE Context.</param>
    /// <param name="options">Import options.</param>
    /// <param name="conditions">Db name add conditions.</param>
    /// <param name="parserOptions">Parse options.</param>
    public JsonDataTableImporter(IEnumerable<DtImportParams> importDataList, SimpleTEContextManager ctxMgr = null, ImportingOptions options = null, DbNameAddConditions conditions = null, JsonParserOptions parserOptions = null) :
        base(importDataList, ctxMgr, options, conditions, parserOptions)
    {

    }

    /// <summary>
    /// Actual importing method.
    /// </summary>
    /// <param name="importParams">List of importing external data entities.</param>
    protected override void DoImportChunk(IEnumerable<DtImportParams> importParams)
    {
        var tableDataList = GetDataTableList(importParams);
        var chunkResults = new List<DataTableImportResult>();
        foreach (var item in tableDataList)
        {
            // Progress is reported before each upload, while cancellation is checked only after
            // it, so the table just uploaded is not counted as completed and the early return
            // skips both the result list and staging.
            ReportCurrentProgress();
            chunkResults.Add(UploadImportedData(item));
            if (IsCancellationRequested())
                return;
            IncreaseCompletedCount();
        }
        Results.AddRange(chunkResults);
        StageChanges();
    }

    /// <summary>
    /// Dictionary of available json For import.
    /// </summary>
    /// <returns>Total Possible types.</returns>
    public override Dictionary<JsonInputTypeData, Type> GetVersionTypeDic()
    {
        // Each key pairs a format version with a root element name: version 0 files use
        // "data_table" and version 1 files use "Table".
        return new()
        {
            { new JsonInputTypeData(0,"data_table"), typeof(DataTableJsonContainerV0) },
            { new JsonInputTypeData(1,"Table"), typeof(DataTableJsonContainerV1) },
        };
    }

    private List<IImportableDataTable> GetDataTableList(IEnumerable<DtImportParams> importParams)
    {
        if (importParams == null)
            throw new ArgumentNullException(nameof(importParams));

        if (!importParams.Any())
            return new List<IImportableDataTable>();

        var dataTableList = new List<IImportableDataTable>();
        // A lone parameter is parsed directly, which skips both the parallel path and the deferred
        // enumeration.
        if (importParams.Count() > 1)
        {
            dataTableList.AddRange(CanImportAsParallel ? ParseFromFileAsParallel(importParams) : ParseFromFile(importParams));
        }
        else
        {
            var importParam = importParams.First();
            dataTableList.Add(GetDataTableData(importParam));
        }

        return dataTableList;
    }

    private IEnumerable<IImportableDataTable> ParseFromFileAsParallel(IEnumerable<DtImportParams> importParams)
    {
        // Each parse writes to the index that Parallel.ForEach passes in, so the array keeps the
        // input order even though files are parsed concurrently.
        var dataTableArr = new IImportableDataTable[importParams.Count()];
        Parallel.ForEach(importParams, (importParam, _, i) =>
        {
            dataTableArr[i] = GetDataTableData(importParam);
        });
        return dataTableArr;
    }

    private IEnumerable<IImportableDataTable> ParseFromFile(IEnumerable<DtImportParams> importParams)
    {
        foreach (var importParam in importParams)
        {
            // Deferred: each file is parsed only when AddRange enumerates this sequence, one file
            // after another.
            yield return GetDataTableData(importParam);
        }
    }

    private IImportableDataTable GetDataTableData(DtImportParams importData)
    {
        // The explicit element name and requested keys come from each parameter, and ParsedItem is
        // read only after Parse has run.
        var parser = new DataTableJsonDataParser(importData.Filepath, VersionTypeDic, GetExplicitElementName(importData), importData.RequestedKeys, ParserOptions);
        parser.Parse();
        return parser.ParsedItem;
    }

    private DataTableImportResult UploadImportedData(IImportableDataTable importableDataTable)
    {
        // Each upload builds fresh parameters from the importer's merge flag, database conditions
        // and file extension type.
        var uploadParams = new UploadParams(CanMerge, DbConditions, ImportFileExtType);
        var uploader = new DataTableUploader(Context, importableDataTable, uploadParams);
        uploader.Upload();
        return uploader.Result;
    }
}
