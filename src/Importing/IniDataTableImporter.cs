/*
 * Imports INI files as data tables. DoImportChunk first parses a whole chunk of import parameters
 * into importable tables, one by one or in parallel, and only then uploads each table through the
 * shared context using the base class's merge flag, naming conditions and file type. Progress is
 * reported before each upload and the completed count rises after it. The chunk's results are then
 * appended to Results and the changes are staged.
 */
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;




namespace GALMEZA.TestExecutive.Importing;

public class IniDataTableImporter : IniImporterBase<DtImportParams, DataTableImportResult>,
                                    IDataTableImporter
{
    #region Properties

    public override ImportableEntityType ImportEntityType => ImportableEntityType.DataTable;

    #endregion



    #region Constructors

    /// <summary>
    /// A null context manager is replaced with a new SimpleTEContextManager, so the base
    /// constructor always receives one.
    /// </summary>
    public IniDataTableImporter(IEnumerable<DtImportParams> importParams,
                                SimpleTEContextManager ctxMgr               = null,
                                ImportingOptions options                    = null,
                                Databases.Models.DbNameAddConditions conditions = null)
            : base(importParams, ctxMgr ?? new SimpleTEContextManager(),
                   options, conditions) { }

    #endregion



    #region Methods

    protected override void DoImportChunk(IEnumerable<DtImportParams> importParams)
    {
        List<IImportableDataTable>     tableDataList = GetTableDataList(importParams);
        List<DataTableImportResult> importResults    = [];

        foreach (IImportableDataTable tableData in tableDataList)
        {
            ReportCurrentProgress();

            importResults.Add(UploadImportedData(tableData));

            // Cancellation is checked after each upload. Returning here skips
            // IncreaseCompletedCount for that table, and the chunk's collected results never reach
            // Results or StageChanges.
            if (IsCancellationRequested()) return;

            IncreaseCompletedCount();
        }

        Results.AddRange(importResults);

        StageChanges();
    }

    public override bool ValidateExplicitName(DtImportParams importData, out string validExplicitName)
    {
        validExplicitName = null;

        // Only a file whose name without extension exactly equals
        // _importableModelParametersTableName (ordinal, case-sensitive) gets an explicit name. The
        // assignment inside the condition copies _modelParametersTableName out, and the method
        // still returns false if that field is null.
        return string.Equals(Path.GetFileNameWithoutExtension(importData.Filepath), _importableModelParametersTableName) &&
               ((validExplicitName = _modelParametersTableName) is not null);
    }



    private List<IImportableDataTable> GetTableDataList(IEnumerable<DtImportParams> importParams)
    {
        if (importParams is null) throw new ArgumentNullException(nameof(importParams));

        // An empty sequence returns an empty list without parsing. A single item is parsed
        // directly, skipping both the iterator and the parallel path.
        if (!importParams.Any()) return [];

        List<IImportableDataTable> tableDataList = new();

        if (importParams.Count() > 1)
            tableDataList.AddRange(CanImportAsParallel ? ParseFromFileAsParallel(importParams)
                                                       : ParseFromFile(importParams));
        else
        {
            DtImportParams dtImportParams = importParams.First();

            tableDataList.Add(GetDataTableData(dtImportParams));
        }

        return tableDataList;
    }

    private IEnumerable<IImportableDataTable> ParseFromFileAsParallel(IEnumerable<DtImportParams> importParams)
    {
        IImportableDataTable[] dataTableDataArr = new IImportableDataTable[importParams.Count()];

        // The loop index i stores each table at its input position, so the array keeps input order
        // even though files are parsed concurrently.
        Parallel.ForEach(importParams, (importParam, _, i) => {
            dataTableDataArr[i] = GetDataTableData(importParam);
        });

        return dataTableDataArr;
    }

    private IEnumerable<IImportableDataTable> ParseFromFile(IEnumerable<DtImportParams> importParams)
    {
        foreach (DtImportParams importParam in importParams)
        {
            // Lazy: each file is parsed only when AddRange enumerates this iterator.
            yield return GetDataTableData(importParam);
        }
    }

    private IImportableDataTable GetDataTableData(DtImportParams importData)
    {
        // Along with the path and explicit name, the parser receives the requested keys, whether
        // missing requested keys are created, and a dictionary of desired key names.
        var parser = new DataTableIniDataParser
        (
            importData.Filepath, GetExplicitElementName(importData),
            importData.RequestedKeys,
            importData.CreateMissingRequestedKeys,
            importData.DesiredKeyNameDic
        );

        // Parse must run before ParsedItem is read.
        parser.Parse();

        return parser.ParsedItem;
    }

    private DataTableImportResult UploadImportedData(IImportableDataTable importableDataTable)
    {
        // Each table gets its own UploadParams and uploader, while all of them share the same
        // Context.
        UploadParams         uploadParams = new (CanMerge, DbConditions, ImportFileExtType);
        DataTableUploader uploader  = new (Context, importableDataTable, uploadParams);

        uploader.Upload();

        return uploader.Result;
    }
    #endregion
}
