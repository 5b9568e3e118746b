using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models.Methodology;

/// <summary>
/// Imports test methods from JSON files: each chunk is parsed first, then uploaded one method at a
/// time through the shared context.
/// </summary>
public class JsonMethodImporter : JsonImporterBase<ImportParams, MethodImportResult>, IMethodImporter
{
    /// <summary>
    /// Import entity type.
    /// </summary>
    public override ImportableEntityType ImportEntityType => ImportableEntityType.Method;

    /// <summary>
    /// Creates a new instance of JsonMethodImporter.
    /// </summary>
    /// <param name="importDataList">Import paramaters.</param>
    /// <param name="ctxMgr">TE Context.</param>
    /// <param name="options">Import options.</param>
    /// <param name="conditions">Db name add conditions.</param>
    /// <param name="parserOptions">Parse options.</param>
    public JsonMethodImporter(IEnumerable<ImportParams> importDataList, SimpleTEContextManager ctxMgr = null,
        ImportingOptions options = null, DbNameAddConditions conditions = null, JsonParserOptions parserOptions = null)
        : base(importDataList, ctxMgr, options, conditions, parserOptions)
    {
    }

    /// <summary>
    /// Results are added and staged only when the whole chunk is uploaded.
    /// </summary>
    protected override void DoImportChunk(IEnumerable<ImportParams> importParams)
    {
        var methodDataList = GetMethodDataList(importParams);
        var chunkResults = new List<MethodImportResult>();
        foreach (var methodData in methodDataList)
        {
            ReportCurrentProgress();
            chunkResults.Add(UploadImportedData(methodData));
            if (IsCancellationRequested())
                return;
            IncreaseCompletedCount();
        }
        Results.AddRange(chunkResults);
        StageChanges();
    }

    /// <summary>
    /// Dictionary of the method file layouts.
    /// </summary>
    public override Dictionary<JsonInputTypeData, Type> GetVersionTypeDic()
    {
        return new()
        {
            { new JsonInputTypeData(0, "method"), typeof(MethodJsonContainerV0) },
            { new JsonInputTypeData(1, "Method"), typeof(MethodJsonContainerV1) },
        };
    }

    private List<IImportableMethod> GetMethodDataList(IEnumerable<ImportParams> importParams)
    {
        // A single file, or files that may not be parsed at once, are parsed on the calling thread.
        if (importParams.Count() <= 1 || !CanImportAsParallel)
            return importParams.Select(GetMethodData).ToList();

        var methodDataArr = new IImportableMethod[importParams.Count()];
        Parallel.ForEach(importParams, (importParam, _, i) =>
        {
            methodDataArr[i] = GetMethodData(importParam);
        });
        return methodDataArr.ToList();
    }

    private IImportableMethod GetMethodData(ImportParams importData)
    {
        var parser = new MethodJsonDataParser(importData.Filepath, VersionTypeDic, GetExplicitElementName(importData), ParserOptions);
        parser.Parse();
        return parser.ParsedItem;
    }

    private MethodImportResult UploadImportedData(IImportableMethod methodData)
    {
        var uploadParams = new UploadParams(CanMerge, DbConditions, ImportFileExtType);
        var uploader = new MethodUploader(Context, methodData, uploadParams);
        uploader.Upload();
        return uploader.Result;
    }
}
