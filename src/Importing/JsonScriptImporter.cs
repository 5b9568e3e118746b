/*
 * Imports JSON script files, or partial state scripts when AreStates is set, into the
 * test-executive database. Each chunk's files are parsed first, in parallel when allowed. Each
 * parsed file then goes through fixed phases: methods and ordinary data tables, then states, then
 * scripts, then the model-parameters table. Cancellation checks and StageChanges calls sit between
 * the phases. CurrentScriptResourceMapper records what each phase uploaded under its file name and
 * is handed to every ScriptUploader; after each file it is joined into AllScriptsResources and
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using Microsoft.EntityFrameworkCore;

namespace GALMEZA.TestExecutive.Importing;

/// <summary>
/// The Json Script Importer.
/// </summary>
public class JsonScriptImporter
    : JsonImporterBase<ImportParams, ScriptImportResult>, IScriptImporter
{
    #region Props

    /// <summary>
    /// Results of all script resources - tables, methods, states.
    /// </summary>
    protected ScriptResourcesManager AllScriptsResources { get; set; }

    /// <summary>
    /// Results of the resources - tables, methods, states - by the last imported script.
    /// </summary>
    protected ScriptResourceMapper CurrentScriptResourceMapper { get; set; }

    /// <summary>
    /// The method mapper.
    /// </summary>
    protected ImportItemMapper<string, Method> MethodMapper => CurrentScriptResourceMapper.MethodMapper;

    /// <summary>
    /// The datatable mapper.
    /// </summary>
    protected ImportItemMapper<string, DataTable> DataTableMapper => CurrentScriptResourceMapper.DataTableMapper;

    /// <summary>
    /// The data cell mapper.
    /// </summary>
    protected ImportItemMapper<(string DataTableName, string DataKey), Data> DataCellMapper
        => CurrentScriptResourceMapper.DataCellMapper;

    /// <summary>
    /// The script mapper.
    /// </summary>
    protected ImportItemMapper<string, Script> StateMapper => CurrentScriptResourceMapper.StateMapper;

    /// <summary>
    /// The method mapper.
    /// </summary>
    protected ImportResultMapper<Method> MethodResultMapper => CurrentScriptResourceMapper.MethodResultMapper;

    /// <summary>
    /// The datatable mapper.
    /// </summary>
    protected ImportResultMapper<DataTable> DataTableResultMapper =>
        CurrentScriptResourceMapper.DataTableResultMapper;

    /// <summary>
    /// The script mapper.
    /// </summary>
    protected ImportResultMapper<Script> StateResultMapper => CurrentScriptResourceMapper.StateResultMapper;

    /// <summary>
    /// The list of all imported methods.
    /// </summary>
    protected ICollection<Method> Methods => AllScriptsResources.Methods.ToList();

    /// <summary>
    /// The list of all imported datatables.
    /// </summary>
    protected ICollection<DataTable> DataTables => AllScriptsResources.Tables.ToList();

    /// <summary>
    /// The list of all imported states.
    /// </summary>
    protected ICollection<Script> States => AllScriptsResources.States.ToList();

    /// <summary>
    /// If true, partial script indication objects are imported.
    /// </summary>
    public bool AreStates { get; protected set; }

    /// <summary>
    /// If true, only needed DT rows are imported (currently only for the key column).
    /// </summary>
    public bool LoadOnlyNeededDtRows { get; protected set; }

    /// <summary>
    /// The import entity type.
    /// </summary>
    public override ImportableEntityType ImportEntityType
        => AreStates
            ? ImportableEntityType.State
            : ImportableEntityType.Script;

    #endregion Props

    #region Ctors

    /// <summary>
    /// Inits a new instance of the script importer CLASS.
    /// </summary>
    /// <param name="importParams"> A list of the import parameters to process. </param>
    /// <param name="ctxMgr"> (Optional) A context manager. </param>
    /// <param name="options"> (Optional) Importer options. </param>
    /// <param name="conditions"> (Optional) Global database item conditions. </param>
    /// <param name="parserOptions"> (Optional) The json file parser options. </param>
    public JsonScriptImporter(IEnumerable<ImportParams> importParams,
        ITEContextManager ctxMgr = null,
        ScriptImportingOptions options = null,
        DbNameAddConditions conditions = null,
        JsonParserOptions parserOptions = null)
        : base(importParams, ctxMgr, options, conditions, parserOptions)
    {
        // Null options fall back to the defaults before AreStates and LoadOnlyNeededDtRows are
        // read; the base constructor still receives the value as passed.
        options ??= ScriptImportingOptions.DefaultOptions;

        // AreStates switches ImportEntityType to State and is handed to every parser, so it shapes
        // both parsing and reporting.
        AreStates = options.AreStates;
        LoadOnlyNeededDtRows = options.LoadOnlyNeededDtRows;
        // The mapper properties dereference this object without null checks, so it has to exist
        // before the first chunk is imported.
        CurrentScriptResourceMapper = new ScriptResourceMapper();
        AllScriptsResources = new ScriptResourcesManager();
    }

    #endregion Ctors

    #region Methods

    /// <summary>
    /// Imports the previously read script data.
    /// </summary>
    /// <param name="importParams"> A chunk of the import parameters to process. </param>
    protected override void DoImportChunk(IEnumerable<ImportParams> importParams)
    {
        // Every file of the chunk is parsed before anything is uploaded, so a parse exception
        // stops the chunk before any of its files reach the context.
        var scriptDataList = GetScriptDataList(importParams);

        if (IsCancellationRequested())
        {
            return;
        }

        foreach (var scriptData in scriptDataList)
        {
            // Methods and tables come first because the script uploader later receives
            // CurrentScriptResourceMapper and can only find what has already been mapped there for
            // this file.
            ImportMethodsAndDataTables(Context, scriptData);

            if (IsCancellationRequested())
            {
                return;
            }

            StageChanges();

            if (IsCancellationRequested())
            {
                return;
            }

            // States are uploaded before the scripts, so their mapped names are already in the
            // shared mapper when the scripts of the same file are uploaded.
            UploadNeededStates(scriptData.States);

            if (IsCancellationRequested())
            {
                return;
            }

            UploadRequestedScripts(scriptData);

            // The per-file results are merged into the accumulated manager first; clearing
            // afterwards makes every duplicate-name check local to one file, so two files may each
            // define a method or table with the same name.
            AllScriptsResources.LeftJoin(CurrentScriptResourceMapper);
            CurrentScriptResourceMapper.CleanMappers();
        }
    }

    /// <summary>
    /// Gets version and type dictionary.
    /// </summary>
    /// <returns> The version/type dictionary. </returns>
    public override Dictionary<JsonInputTypeData, Type> GetVersionTypeDic()
    {
        // Keys pair a file version with its root element name: version 0 accepts a single "script"
        // or a "scripts" collection, and version 1 accepts "Script".
        return new Dictionary<JsonInputTypeData, Type>
        {
            { new JsonInputTypeData(0, "script"), typeof(ScriptJsonContainerV0) },
            { new JsonInputTypeData(0, "scripts"), typeof(MultiScriptJsonContainerV0) },
            { new JsonInputTypeData(1, "Script"), typeof(ScriptJsonContainerV1) },
        };
    }

    /// <summary>
    /// Gets the loaded script results.
    /// </summary>
    /// <returns>The result data, call only when the importing is done.</returns>
    public ImportedScriptsData GetResultData()
    {
        // Call only after importing ends; the per-result dictionaries come from the per-script
        // mappers, whose results are kept across files while their names are cleared after each.
        return new ImportedScriptsData
        {
            ScriptResults = Results,
            Methods = Methods,
            DataTables = DataTables,
            States = States,
            MethodResultsDic = MethodResultMapper.LoadedResultDic,
            DataTableResultsDic = DataTableResultMapper.LoadedResultDic,
            StateResultsDic = StateResultMapper.LoadedResultDic,
        };
    }

    private void ImportMethodsAndDataTables(ITEDatabaseService context, IImportableIndependentScript scriptData)
    {
        UploadMethods(context, scriptData);
        UploadNonModelParamsTables(context, scriptData);
    }

    private void UploadMethods(ITEDatabaseService context, IImportableIndependentScript scriptData)
    {
        foreach (var importableMethod in scriptData.Methods)
        {
            // The method is uploaded before the duplicate check, so a repeated name throws only
            // after the second copy has been handed to the context.
            var importResult = UploadMethod(context, importableMethod);

            if (MethodMapper.IsPreviouslyLoaded(importableMethod.Name))
            {
                throw new InvalidOperationException($"More than one method with the name '{importableMethod.Name}' "
                    + $"is included in the file: '{scriptData.Filepath}' v{scriptData.FileVersion}.");
            }

            // The key is the name written in the file, and the value is the uploaded object, so
            // later lookups by the file's name find the stored method.
            MethodMapper.AddItem(importableMethod.Name, importResult.ResultObj);
            MethodResultMapper.AddResult(importResult);
        }
    }

    private void UploadNonModelParamsTables(ITEDatabaseService context, IImportableIndependentScript scriptData)
    {
        // The model-parameters table is left out here because its keys are script names, which can
        // only be corrected after the scripts are uploaded; UploadModelParametersTable handles it.
        var nonModelParametersTables = scriptData.Tables
            .Where(dt => !dt.Name.Equals(_modelParametersTableName, StringComparison.Ordinal));

        foreach (var importableTable in nonModelParametersTables)
        {
            UploadSingleTable(context, importableTable);
        }
    }

    private void UploadSingleTable(ITEDatabaseService context, IImportableDataTable importableTable)
    {
        var dataTableName = importableTable.Name;
        var importResult = UploadDatatable(context, importableTable);
        var table = importResult.DataTable;

        if (DataTableMapper.IsPreviouslyLoaded(dataTableName))
        {
            throw new InvalidOperationException($"More than one table with the name '{dataTableName}' "
                + $"is included in the file: '{importableTable.Filepath}' v{importableTable.FileVersion}.");
        }

        DataTableMapper.AddItem(dataTableName, importResult.ResultObj);
        DataTableResultMapper.AddResult(importResult);
        // Column data is loaded so that KeyColumn.DataValues is filled before the key rows are
        // walked below.
        context.LoadColumnData(table);

        var mergedData = importResult.MergedData;

        // Each key cell is mapped under (table name, key value); an exception is thrown on a
        // repeated key. Cells listed in OriginalNameDataDic are skipped here and mapped below
        // under their original key.
        foreach (var data in table.KeyColumn.DataValues)
        {
            var dataKey = data.Value;

            if (mergedData?.OriginalNameDataDic != null
                && mergedData.OriginalNameDataDic.ContainsKey(data))
            {
                continue;
            }

            if (DataCellMapper.IsPreviouslyLoaded((dataTableName, dataKey)))
            {
                throw new InvalidOperationException($"More than one data table row with the table '{dataTableName}' "
                    + $"key '{dataKey}' is included in the file: '{importableTable.Filepath}' v{importableTable.FileVersion}.");
            }

            DataCellMapper.AddItem((dataTableName, dataKey), data);
        }

        if (mergedData?.OriginalNameDataDic == null)
        {
            return;
        }

        // For example, if the merge result maps a cell now holding key "R2" to the original key
        // "R1", the mapper gets (table, "R1") -> that cell, so references using the file's key
        // still resolve. AddOrReplaceItem overwrites an existing entry without the duplicate
        // check.
        var keyData = table.KeyColumn.DataValues
            .Where(k => mergedData.OriginalNameDataDic.ContainsKey(k));

        if (!keyData.Any())
        {
            return;
        }

        foreach (var data in keyData)
        {
            var originalDataKey = mergedData.OriginalNameDataDic[data];
            DataCellMapper.AddOrReplaceItem((dataTableName, originalDataKey), data);
        }
    }

    private List<IImportableIndependentScript> GetScriptDataList(IEnumerable<ImportParams> importParams)
    {
        var scriptDataList = new List<IImportableIndependentScript>();

        // Count() enumerates the parameters; with more than one they are parsed as a batch. An
        // empty sequence reaches First() and throws InvalidOperationException.
        if (importParams.Count() > 1)
        {
            scriptDataList.AddRange(CanImportAsParallel
                ? GetScriptsFromFileAsParallel(importParams)
                : GetScriptFromFile(importParams));
        }
        else
        {
            scriptDataList.Add(GetScriptData(importParams.First()));
        }

        return scriptDataList;
    }

    private IEnumerable<IImportableIndependentScript> GetScriptsFromFileAsParallel(IEnumerable<ImportParams> importParams)
    {
        var paramCount = importParams.Count();
        var scriptDataArr = new IImportableIndependentScript[paramCount];

        // The indexed overload writes each result into its own slot, so the array keeps the input
        // order although files are parsed concurrently. Parse exceptions surface wrapped in an
        // AggregateException.
        Parallel.ForEach(importParams, (importParam, _, i) =>
        {
            scriptDataArr[i] = GetScriptData(importParam);
        });

        return scriptDataArr;
    }

    private IEnumerable<IImportableIndependentScript> GetScriptFromFile(IEnumerable<ImportParams> importParams)
    {
        // This iterator is lazy, but AddRange enumerates it at once, so every file is still parsed
        // before uploading starts.
        foreach (var importParam in importParams)
        {
            yield return GetScriptData(importParam);
        }
    }

    private IImportableIndependentScript GetScriptData(ImportParams importParam)
    {
        // Each file gets its own parser, which receives the version/type map, the explicit element
        // name for that parameter and the shared parser options.
        var parser = new ScriptJsonDataParser(importParam.Filepath,
            AreStates,
            VersionTypeDic,
            GetExplicitElementName(importParam),
            ParserOptions);
        parser.Parse();

        return parser.ParsedItem;
    }

    /// <summary>
    /// Alternative uploading function.
    /// </summary>
    public MethodImportResult UploadMethod(
        ITEDatabaseService context,
        IImportableMethod importableMethod)
    {
        // This public path returns the upload result without adding it to MethodMapper or
        // MethodResultMapper; only UploadMethods records results.
        var methodUploader = new MethodUploader(context, importableMethod, GetGlobalUploadParams());
        methodUploader.Upload();
        return methodUploader.Result;
    }

    /// <summary>
    /// Alternative uploading function.
    /// </summary>
    public DataTableImportResult UploadDatatable(
        ITEDatabaseService context,
        IImportableDataTable importableDatatable)
    {
        var tableUploader = new DataTableUploader(context, importableDatatable, GetGlobalUploadParams());
        tableUploader.Upload();
        return tableUploader.Result;
    }

    private void UploadRequestedScripts(IImportableIndependentScript scriptData)
    {
        // Progress is reported once per file before its scripts; IncreaseCompletedCount runs only
        // at the end, so a cancelled file is not counted as completed.
        ReportCurrentProgress();
        var uploadedScriptsList = new List<(IImportableScript, ScriptImportResult)>();

        foreach (var importableScript in scriptData.Scripts)
        {
            // The Scripts set is reloaded into the context before every script upload, including
            // after the previous script was staged.
            Context.Scripts.Load();
            var uploadedScriptData = UploadImportedData(Context, importableScript, DbConditions);

            if (IsCancellationRequested())
            {
                return;
            }

            Results.Add(uploadedScriptData);
            // Input/result pairs are kept so the model-parameters keys can be renamed to the names
            // the scripts were actually stored under.
            uploadedScriptsList.Add((importableScript, uploadedScriptData));
            StageChanges();
        }

        // The model-parameters table is required, and uploaded, only when at least one non-state
        // script is present; a file holding only states skips it entirely.
        if (scriptData.Scripts.Any(s => !s.IsState))
        {
            UploadModelParametersTable(scriptData, uploadedScriptsList);
        }

        StageChanges();
        IncreaseCompletedCount();
    }

    private void UploadModelParametersTable(
        IImportableIndependentScript scriptData,
        IEnumerable<(IImportableScript Input, ScriptImportResult Result)> inputAndResultList)
    {
        var modelParametersTable = scriptData.Tables
                .FirstOrDefault(dt  => dt.Name.Equals(_modelParametersTableName, StringComparison.Ordinal))
            ?? throw new InvalidOperationException("Model parameters table is missing "
                + $"in the file with path '{scriptData.Filepath}'.");

        foreach (var (importableScript, uploadedResult) in inputAndResultList)
        {
            var initialScriptName = importableScript.Name;

            // Scripts stored under their file name need no key change. For example, a script named
            // "ModelA" in the file but stored as "ModelB" has its key "ModelA" rewritten to
            // "ModelB".
            if (initialScriptName.Equals(uploadedResult.ResultObj.Name, StringComparison.Ordinal))
            {
                continue;
            }

            // Only the first key equal to the file's script name is rewritten; if none matches,
            // the whole file fails with an exception.
            var replacedModelParameterKeyData = modelParametersTable.KeyDataList
                .FirstOrDefault(k => k.Value.Equals(initialScriptName))
                ?? throw new InvalidOperationException($"Model parameters table does not contain any key with the model "
                    + $"name '{initialScriptName}' inside file with path '{scriptData.Filepath}'.");

            replacedModelParameterKeyData.Value = uploadedResult.ResultObj.Name;
        }

        // The renamed table goes through the same path as the other tables, including the
        // duplicate checks against DataTableMapper.
        UploadSingleTable(Context, modelParametersTable);
    }

    private void UploadNeededStates(IEnumerable<IImportableScript> stateDataList)
    {
        // A null or empty state list does nothing, so files without states skip this phase.
        if (stateDataList == null || !stateDataList.Any())
        {
            return;
        }

        // States are processed in the chunks returned by GetAllowedImportableChunk; Scripts is
        // reloaded and changes are staged once per chunk, and cancellation is checked only after a
        // whole chunk.
        var chunks = GetAllowedImportableChunk(stateDataList);

        foreach (var chunk in chunks)
        {
            Context.Scripts.Load();

            foreach (var stateData in chunk)
            {
                var initialScriptName = stateData.Name;

                var importResult = UploadImportedData(Context, stateData, DbConditions);
                Context.LoadScriptSteps(importResult.Script, false);

                // As with methods, the state is uploaded and its steps loaded before a repeated
                // name is detected.
                if (StateMapper.IsPreviouslyLoaded(initialScriptName))
                {
                    throw new InvalidOperationException($"More than one state with the name '{initialScriptName}' "
                        + $"is included in the file: '{stateData.Filepath}' " +
                        $"v{stateData.FileVersion}.");
                }

                // Keyed by the name in the file, so scripts uploaded later in this file can
                // resolve the state by that name.
                StateMapper.AddItem(stateData.Name, importResult.ResultObj);
                StateResultMapper.AddResult(importResult);
            }

            if (IsCancellationRequested())
            {
                return;
            }

            StageChanges();
        }
    }

    private ScriptImportResult UploadImportedData(ITEDatabaseService context,
        IImportableScript scriptData,
        DbNameAddConditions conditions)
    {
        // Each call builds fresh UploadParams from CanMerge, the given conditions and the file
        // extension type. The uploader receives the shared per-file mapper, where the earlier
        // phases recorded this file's methods, tables, cells and states.
        var param = new UploadParams(CanMerge, conditions, ImportFileExtType);
        var uploader = new ScriptUploader(context, scriptData, param, CurrentScriptResourceMapper);
        uploader.Upload();

        return uploader.Result;
    }

    private UploadParams GetGlobalUploadParams()
    {
        // Uses the importer-wide DbConditions; UploadImportedData builds the same parameters but
        // takes the conditions as an argument.
        return new UploadParams(CanMerge, DbConditions, ImportFileExtType);
    }

    #endregion Methods
}
