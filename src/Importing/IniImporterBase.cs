/*
 * Base for importers that read INI files: it reports the file kind as Ini and passes the import
 * list, context manager, options and conditions unchanged to TEImporterBase, leaving the import
 * work to derived types.
 */
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using IniParser;
using IniParser.Model;
using IniParser.Parser;
using Serilog;
using System.Collections.Generic;
using GALMEZA.Databases.Models;

namespace GALMEZA.TestExecutive.Importing
{
    public abstract class IniImporterBase<TInput, TResult> : TEImporterBase<TInput, TResult>
        where TInput : ITEImportParams where TResult : ITEImportResult
    {
        public override ImportFileType ImportFileExtType => ImportFileType.Ini;

        public IniImporterBase(IEnumerable<TInput> importDataList, 
            ITEContextManager ctxMgr = null, ImportingOptions options = null, 
            DbNameAddConditions conditions = null) : base(importDataList, ctxMgr, options, conditions)
        {
        }
    }
}
