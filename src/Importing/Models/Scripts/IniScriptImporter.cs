using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Core.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models.Scripts;

/// <summary>
/// Imports scripts or states from INI files. They refer to their methods, states and table rows by
/// name, so those must be stored already; states imported earlier in the same batch are found by
/// their name in their file. Files are imported one after another, in the given order.
/// </summary>
public class IniScriptImporter : IniImporterBase<ImportParams, ScriptImportResult>, IScriptImporter
{
    private readonly ScriptResourceMapper _resourceMapper = new();

    /// <summary>
    /// If true, the files hold states.
    /// </summary>
    public bool AreStates { get; }

    public override ImportableEntityType ImportEntityType => AreStates ? ImportableEntityType.State : ImportableEntityType.Script;

    public IniScriptImporter(IEnumerable<ImportParams> importParams,
                             ITEContextManager ctxMgr = null,
                             ScriptImportingOptions options = null,
                             DbNameAddConditions conditions = null)
            : base(importParams, ctxMgr, options, conditions)
    {
        AreStates = (options ?? ScriptImportingOptions.DefaultOptions).AreStates;
    }

    /// <summary>
    /// Each file is parsed, uploaded and staged before the next, so a later file finds the states of
    /// an earlier one.
    /// </summary>
    protected override void DoImportChunk(IEnumerable<ImportParams> importParams)
    {
        foreach (var importParam in importParams)
        {
            ReportCurrentProgress();

            var parser = new ScriptIniDataParser(importParam.Filepath, AreStates, GetExplicitElementName(importParam));
            parser.Parse();
            var uploader = new ScriptUploader(Context, parser.ParsedItem,
                new UploadParams(CanMerge, DbConditions, ImportFileExtType), _resourceMapper);
            uploader.Upload();

            if (AreStates)
            {
                _resourceMapper.StateMapper.AddOrReplaceItem(parser.ParsedItem.Name, uploader.Result.ResultObj);
            }
            Results.Add(uploader.Result);
            StageChanges();

            if (IsCancellationRequested()) return;

            IncreaseCompletedCount();
        }
    }

    /// <summary>
    /// Gets the stored scripts; INI files bring no methods, tables or states of their own.
    /// </summary>
    public ImportedScriptsData GetResultData()
    {
        return new ImportedScriptsData
        {
            ScriptResults = Results,
            Methods = [],
            DataTables = [],
            States = [],
            MethodResultsDic = [],
            DataTableResultsDic = [],
            StateResultsDic = [],
        };
    }
}
