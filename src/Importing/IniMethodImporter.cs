/*
 * Imports INI files as methods. DoImportChunk parses every import parameter of a chunk into an
 * importable method, in parallel when there is more than one file and parallel import is allowed,
 * and then uploads each method through the shared context. Progress is reported before each upload
 * and the completed count rises after it. If cancellation is seen, the chunk ends before its
 * results are added to Results and before StageChanges runs.
 */
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALMEZA.TestExecutive.Importing;

public class IniMethodImporter : IniImporterBase<ImportParams, MethodImportResult>,
                                 IMethodImporter
{
    #region Properties

    public override ImportableEntityType ImportEntityType => ImportableEntityType.Method;

    #endregion



    #region Constructors

    /// <summary>
    /// A null context manager is replaced with a new SimpleTEContextManager before the base
    /// constructor runs.
    /// </summary>
    public IniMethodImporter(IEnumerable<ImportParams> importParams,
                             SimpleTEContextManager ctxMgr               = null,
                             ImportingOptions options                    = null,
                             Databases.Models.DbNameAddConditions conditions = null)
            : base(importParams, ctxMgr ?? new SimpleTEContextManager(),
                   options, conditions) { }

    #endregion



    #region Methods

    protected override void DoImportChunk(IEnumerable<ImportParams> importParams)
    {
        var methodDataList = GetMethodDataList(importParams);
        List<MethodImportResult> importResults = [];

        foreach (IImportableMethod methodData in methodDataList)
        {
            ReportCurrentProgress();

            importResults.Add(UploadImportedData(methodData));

            if (IsCancellationRequested()) return;

            IncreaseCompletedCount();
        }
        Results.AddRange(importResults);

        StageChanges();
    }

    private List<IImportableMethod> GetMethodDataList(IEnumerable<ImportParams> importParams)
    {
        if (importParams is null) throw new ArgumentNullException(nameof(importParams));

        // The input is enumerated by Any, then Count, then First or a parse path. Empty input
        // returns an empty list, one item is parsed directly, and two or more take the parallel or
        // iterator path.
        if (!importParams.Any()) return [];

        List<IImportableMethod> methodsData = [];

        if (importParams.Count() > 1) 
            methodsData.AddRange(CanImportAsParallel ? ParseFromFileAsParallel(importParams) : ParseFromFile(importParams));
        else
        {
            ImportParams importParam = importParams.First();

            methodsData.Add(GetMethodData(importParam));
        }

        return methodsData;
    }

    private IEnumerable<IImportableMethod> ParseFromFileAsParallel(IEnumerable<ImportParams> importParams)
    {
        IImportableMethod[] methodsDataArr = new IImportableMethod[importParams.Count()];

        // Writing by the loop index keeps the methods in input order even though parsing runs
        // concurrently.
        Parallel.ForEach(importParams, (importParam, _, i) => {
            methodsDataArr[i] = GetMethodData(importParam);
        });

        return methodsDataArr;
    }

    private IEnumerable<IImportableMethod> ParseFromFile(IEnumerable<ImportParams> importParams)
    {
        foreach (ImportParams importParam in importParams)
        {
            yield return GetMethodData(importParam);
        }
    }

    private IImportableMethod GetMethodData(ImportParams importData)
    {
        // Unlike the data table parser, this one gets only the file path and the explicit element
        // name. Parse fills ParsedItem, so it must be called first.
        var parser = new MethodIniDataParser(importData.Filepath, GetExplicitElementName(importData));

        parser.Parse();

        return parser.ParsedItem;
    }

    private MethodImportResult UploadImportedData(IImportableMethod methodData)
    {
        // Each method gets its own UploadParams built from the base's merge flag, naming
        // conditions and file type.
        UploadParams uploadParams = new (CanMerge, DbConditions, ImportFileExtType);
        MethodUploader uploader = new (Context, methodData, uploadParams);

        uploader.Upload();

        return uploader.Result;
    }



    #endregion
}
