/*
 * Routes import requests for methods, data tables, and scripts or states to a format-specific
 * importer chosen by file extension. Path-only and single-item overloads wrap their input into
 * ImportParams lists and funnel into the list overloads. The list overloads return an empty result
 * for no input, build the importer, call DoImport and then read its results. A batch must share
 * one extension, .ini or .json, or importer selection throws. ImportIniOrJson also opens the file
 * to learn what kind of entity it holds, using the first INI section header or the first JSON node
 * name other than the version node, and dispatches on that.
 */
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using GALMEZA.TestExecutive.Importing.Models.DataTables;
using System.Linq;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using GALMEZA.TestExecutive.Importing.Models.Methodology;
using GALMEZA.TestExecutive.Importing.Models.Scripts;
using GALMEZA.Databases.Models;

namespace GALMEZA.TestExecutive.Importing
{
    public static class ImportUtilities
    {
        /// <summary>
        /// ctx, options and conditions pass through unchanged, so nulls reach the importer
        /// constructors as given.
        /// </summary>
        public static MethodImportResult ImportMethod(string filepath,
            ITEDatabaseService ctx = null,
            ImportingOptions options = null, 
            DbNameAddConditions conditions = null)
        {
            return ImportMethod(new ImportParams(filepath), ctx, options, conditions);
        }

        public static MethodImportResult ImportMethod(ImportParams importParams,
            ITEDatabaseService ctx = null,
            ImportingOptions options = null, DbNameAddConditions conditions = null)
        {
            // Runs a one-item batch and returns its first result, or null if the importer produced
            // none.
            return ImportMethods(new List<ImportParams>() { importParams }, ctx, options, conditions).FirstOrDefault();
        }
        

        public static ICollection<MethodImportResult> ImportMethods(IEnumerable<string> filepaths, ITEDatabaseService ctx = null,
            ImportingOptions options = null, DbNameAddConditions conditions = null)
        {
            List<ImportParams> importParams = new List<ImportParams>();
            foreach (string filepath in filepaths)
            {
                // A null or extensionless path is not rejected here; it fails later in
                // GetImportableFileType when the importer is chosen.
                importParams.Add(new ImportParams(filepath));
            }
            return ImportMethods(importParams, ctx, options, conditions);
        }

        public static ICollection<MethodImportResult> ImportMethods(IEnumerable<ImportParams> importParams,
            ITEDatabaseService ctx = null,
            ImportingOptions options = null, DbNameAddConditions conditions = null)
        {
            // The early return is needed because GetImportableFileType throws on an empty
            // sequence, where the distinct count is 0.
            if (!importParams.Any()) return new List<MethodImportResult>();
            IMethodImporter importer = GetMethodImporter(importParams, ctx, options, conditions);
            // DoImport must run before Results is read, since Results is whatever the importer
            // collected during the import.
            importer.DoImport();
            return importer.Results;
        }

        private static IMethodImporter GetMethodImporter(IEnumerable<ImportParams> importParams, ITEDatabaseService ctx,
            ImportingOptions options, DbNameAddConditions conditions)
        {
            IMethodImporter importer;
            // Throws for a mixed batch, for example a.ini with b.json, because the two distinct
            // types give a count of 2.
            ImportFileType fileType = GetImportableFileType(importParams);
            switch (fileType)
            {
                case ImportFileType.Ini:
                    // A fresh SimpleTEContextManager wraps ctx on each call, even when ctx is
                    // null.
                    importer = new IniMethodImporter(importParams,
                        new SimpleTEContextManager(ctx), options, conditions);
                    break;
                case ImportFileType.Json:
                    importer = new JsonMethodImporter(importParams, new SimpleTEContextManager(ctx), options, 
                        conditions);
                    break;
                default:
                    // Reached for ImportFileType.NotSupported, for example a single file with a
                    // .xml extension.
                    throw new InvalidOperationException(GetInvalidFileTypeMessage(importParams));
            }

            return importer;
        }

        public static DataTableImportResult ImportDataTable(string filepath, ITEDatabaseService ctx = null,
            ImportingOptions options = null, DbNameAddConditions conditions = null)
        {
            // Same flow as ImportMethod, but it builds DtImportParams and yields
            // DataTableImportResult.
            return ImportDataTable(new DtImportParams(filepath), ctx, options, conditions);
        }

        public static DataTableImportResult ImportDataTable(DtImportParams importParams,
            ITEDatabaseService ctx = null, ImportingOptions options = null, DbNameAddConditions conditions = null)
        {
            // Returns null when the batch yields no result.
            return ImportDataTables(new List<DtImportParams>() { importParams }, ctx, options, conditions).FirstOrDefault();
        }

        public static ICollection<DataTableImportResult> ImportDataTables(IEnumerable<string> filepaths,
            ITEDatabaseService ctx = null, ImportingOptions options = null, DbNameAddConditions conditions = null)
        {
            List<DtImportParams> importParams = new List<DtImportParams>();
            foreach (string filepath in filepaths)
            {
                importParams.Add(new DtImportParams(filepath));
            }

            return ImportDataTables(importParams, ctx, options, conditions);
        }

        public static ICollection<DataTableImportResult> ImportDataTables(IEnumerable<DtImportParams> importParams,
            ITEDatabaseService ctx = null, ImportingOptions options = null, DbNameAddConditions conditions = null)
        {
            // As with methods, the early return keeps an empty batch away from
            // GetImportableFileType, which would throw.
            if (!importParams.Any()) return new List<DataTableImportResult>();
            IDataTableImporter importer = GetDataTableImporter(importParams, ctx, options, conditions);
            importer.DoImport();
            return importer.Results;
        }

        private static IDataTableImporter GetDataTableImporter(IEnumerable<DtImportParams> importParams, ITEDatabaseService ctx,
            ImportingOptions options, DbNameAddConditions conditions)
        {
            IDataTableImporter importer;
            ImportFileType fileType = GetImportableFileType(importParams);
            switch (fileType)
            {
                case ImportFileType.Ini:
                    // Data-table importers also get a new SimpleTEContextManager around ctx,
                    // whether or not ctx is null.
                    importer = new IniDataTableImporter(importParams, new SimpleTEContextManager(ctx), options, conditions);
                    break;
                case ImportFileType.Json:
                    importer = new JsonDataTableImporter(importParams, 
                        new SimpleTEContextManager(ctx), options, conditions);
                    break;
                default:
                    throw new InvalidOperationException(GetInvalidFileTypeMessage(importParams));
            }
            return importer;
        }

        public static ImportedScriptsData ImportScript(string filepath,
            ITEDatabaseService ctx = null, ScriptImportingOptions options = null,
            DbNameAddConditions conditions = null)
        {
            // Unlike methods and data tables, scripts turn the service into a context manager up
            // front; a null ctx yields MultipleTEContextManager instead of a wrapper around null.
            return ImportScript(new ImportParams(filepath), GetValidScriptContextManager(ctx), options, conditions);
        }

        public static ImportedScriptsData ImportScript(ImportParams importParams,
            ITEContextManager ctxMgr = null, ScriptImportingOptions options = null,
            DbNameAddConditions conditions = null)
        {
            // Scripts produce one combined ImportedScriptsData for the whole batch, so the
            // single-item overload returns the batch result directly.
            return ImportScripts(new List<ImportParams>() { importParams }, ctxMgr, options, conditions);
        }

        public static ImportedScriptsData ImportScripts(IEnumerable<string> filepaths,
            ITEDatabaseService ctx = null, ScriptImportingOptions options = null,
            DbNameAddConditions conditions = null)
        {
            List<ImportParams> importParams = new List<ImportParams>();
            foreach (string filepath in filepaths)
            {
                importParams.Add(new ImportParams(filepath));
            }
            return ImportScripts(importParams, GetValidScriptContextManager(ctx), options, conditions);
        }

        public static ImportedScriptsData ImportScripts(IEnumerable<ImportParams> importParams,
            ITEContextManager ctxMgr = null, ScriptImportingOptions options = null, 
            DbNameAddConditions conditions = null)
        {
            // An empty batch gets an object whose seven collections are all initialised empty
            // rather than null, so callers can enumerate them without null checks.
            if(!importParams.Any())  return new ImportedScriptsData
            {
                Methods = [], DataTables = [], States = [], ScriptResults = [],
                MethodResultsDic = [], DataTableResultsDic = [], StateResultsDic = [],
            };
            IScriptImporter importer = GetScriptImporter(importParams, ctxMgr, options, conditions);
            importer.DoImport();
            // GetResultData is read only after DoImport has run.
            return importer.GetResultData();
        }

        private static IScriptImporter GetScriptImporter(IEnumerable<ImportParams> importParams, ITEContextManager ctxMgr,
            ScriptImportingOptions options, DbNameAddConditions conditions)
        {
            IScriptImporter importer;
            ImportFileType fileType = GetImportableFileType(importParams);
            switch (fileType)
            {
                case ImportFileType.Ini:
                    // ctxMgr is passed as given, so callers of the ImportParams overloads may hand
                    // a null manager through to the importer.
                    importer = new IniScriptImporter(importParams, ctxMgr, options, conditions);
                    break;
                case ImportFileType.Json:
                    importer = new JsonScriptImporter(importParams, ctxMgr, options, conditions);
                    break;
                default:
                    throw new InvalidOperationException(GetInvalidFileTypeMessage(importParams));
            }
            return importer;
        }
        public static (ImportableEntityType, object) ImportIniOrJson(string filepath,
            ITEDatabaseService ctx = null, ImportingOptions options = null,
            DbNameAddConditions conditions = null)
        {
            // Defaulting before the switch gives every branch non-null options, including the
            // ScriptImportingOptions built below.
            if (options == null) options = ImportingOptions.DefaultOptions;
            // Reads the file itself to classify its content, so a missing file or unrecognised
            // content throws before any importer is created.
            ImportableEntityType importType = GetImportType(filepath);
            object res;
            switch (importType)
            {
                case ImportableEntityType.Method:
                    res = ImportMethod(filepath, ctx, options, conditions);
                    break;
                case ImportableEntityType.DataTable:
                    res = ImportDataTable(filepath, ctx, options, conditions);
                    break;
                case ImportableEntityType.Script:
                case ImportableEntityType.State:
                    // Script and State share one path; only this flag differs, and it becomes the
                    // first ScriptImportingOptions argument while the other arguments stay as
                    // shown.
                    bool isState = importType == ImportableEntityType.State;
                    ScriptImportingOptions scriptOptions = new ScriptImportingOptions(isState, true, options);
                    // Goes through the path-based ImportScript, so a null ctx leads to a
                    // MultipleTEContextManager.
                    res = ImportScript(filepath, ctx, scriptOptions, conditions);
                    break;
                default:
                    // The message calls GetImportType again, which reopens and rereads the file to
                    // name the type.
                    throw new InvalidOperationException($"Importing for import type {GetImportType(filepath)} is not supported.");
            }
            return (importType, res);
        }

        public static ImportableEntityType GetImportType(string filepath)
        {
            // The extension alone decides which content reader classifies the file; other
            // extensions throw.
            ImportFileType fileType = GetImportableFileType(filepath);
            ImportableEntityType importType;
            switch (fileType)
            {
                case ImportFileType.Ini:
                    importType = GetIniFileType(filepath);
                    break;
                case ImportFileType.Json:
                    importType = GetJsonFileType(filepath);
                    break;
                default:
                    throw new InvalidOperationException(GetInvalidFileTypeMessage(filepath));
            }
            return importType;
        }

        private static ImportableEntityType GetIniFileType(string iniFilepath)
        {
            if (string.IsNullOrEmpty(iniFilepath)) throw new ArgumentException($"'{nameof(iniFilepath)}' cannot be null or empty.", nameof(iniFilepath));
            // An existing but unreadable file still throws when the stream opens below.
            if (!File.Exists(iniFilepath)) throw new ArgumentException($"File with path '{iniFilepath}' does not exist.");

            using (FileStream fs = new FileStream(iniFilepath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs))
                { 
                    //find the first section header line
                    string line;
                    // Skips blank lines and any line not wrapped in brackets, such as comments or
                    // keys before the first section, so classification uses only the first section
                    // header.
                    do
                    {
                        // A file that ends before any bracketed header has no importable kind.
                        line = (sr.ReadLine() ?? throw new InvalidOperationException($"Could not get importable file type.")).Trim();
                    } while (string.IsNullOrEmpty(line) || (!line.StartsWith('[') || !line.EndsWith(']')));
                    // Strips the brackets from the already trimmed line, so "[Abc]" gives "Abc";
                    // spaces inside the brackets are kept.
                    string sectionName = line.Substring(1, line.Length - 2);
                    // The checks run in order and the first match wins, so a name accepted by
                    // several checkers is classified by the earliest one.
                    if (MethodIniDataParser.HasValidContent(sectionName)) return ImportableEntityType.Method;
                    if (DataTableIniDataParser.HasValidContent(sectionName)) return ImportableEntityType.DataTable;
                    if (ScriptIniDataParser.HasValidScriptContent(sectionName)) return ImportableEntityType.Script;
                    if (ScriptIniDataParser.HasValidStateContent(sectionName)) return ImportableEntityType.State;
                    throw new InvalidOperationException($"Could not get importable file type.");
                }
            }
        }

        private static ImportableEntityType GetJsonFileType(string jsonFilepath)
        {
            if (string.IsNullOrEmpty(jsonFilepath)) throw new ArgumentException($"'{nameof(jsonFilepath)}' cannot be null or empty.", nameof(jsonFilepath));
            if (!File.Exists(jsonFilepath)) throw new ArgumentException($"File with path '{jsonFilepath}' does not exist.");


            using (FileStream fs = new FileStream(jsonFilepath, FileMode.Open, FileAccess.Read))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    //find the first node name other than the version node
                    string line;
                    int firstQuotedFieldIdx, lastQuotedFieldIdx;
                    string nodeName;
                    do
                    {
                        // Reset on each pass so a skipped line leaves null, which keeps the loop
                        // reading.
                        nodeName = null;
                        // A file that ends before a node other than the version node has no
                        // importable kind.
                        line = (sr.ReadLine() ?? throw new InvalidOperationException($"Could not get importable file type.")).Trim();
                        if (string.IsNullOrEmpty(line)) continue;
                        // With no quote, firstQuotedFieldIdx is -1 and the second search starts at
                        // 0 and also returns -1; with one quote, the second search returns -1.
                        // Either way the line is skipped.
                        firstQuotedFieldIdx = line.IndexOf('\"');
                        lastQuotedFieldIdx = line.IndexOf('\"', firstQuotedFieldIdx + 1);
                        if (firstQuotedFieldIdx < 0 || lastQuotedFieldIdx < 0 || lastQuotedFieldIdx <= firstQuotedFieldIdx)
                        {
                            continue;
                        }
                        // Takes the text between the first quote on the line and the next one, so
                        // for "Methods": [ it yields Methods, and for "Version": "1", Version.
                        nodeName = line.Substring(firstQuotedFieldIdx + 1, lastQuotedFieldIdx - (firstQuotedFieldIdx + 1));
                    } while (nodeName == null || string.Equals(nodeName,
                        JsonDataTEParser<IImportableMethod, IJsonContainer>.VersionNodeName,
                        StringComparison.OrdinalIgnoreCase));
                    
                    // As for INI, the checks run in order and the first matching checker decides
                    // the kind.
                    if (MethodJsonDataParser.HasValidContent(nodeName)) return ImportableEntityType.Method;
                    if (DataTableJsonDataParser.HasValidContent(nodeName)) return ImportableEntityType.DataTable;
                    if (ScriptJsonDataParser.HasValidScriptContent(nodeName)) return ImportableEntityType.Script;
                    if (ScriptJsonDataParser.HasValidStateContent(nodeName)) return ImportableEntityType.State;
                    throw new InvalidOperationException($"Could not get importable file type.");
                }
            }
        }

        public static ImportFileType GetImportableFileType(IEnumerable<ImportParams> importParams)
        {
            // Distinct collapses the files to their set of types, e.g. two .ini files and one .INI
            // file give just Ini; the query is lazy and runs again for Count and First.
            IEnumerable<ImportFileType> fileTypes =
                importParams.Select(x => GetImportableFileType(x.Filepath)).Distinct();
            int count = fileTypes.Count();
            // Only an empty batch gives a count of 0, since every path maps to some type or
            // throws.
            if (count == 0) throw new InvalidOperationException("Could not get any import file type.");
            if (count > 1) throw new InvalidOperationException("There is more than one import file type.");
            return fileTypes.First();
        }

        public static ImportFileType GetImportableFileType(string filepath)
        {
            if (string.IsNullOrEmpty(filepath))
                throw new ArgumentException($"'{nameof(filepath)}' cannot be null or empty.", nameof(filepath));
            // The extension includes the leading dot, and the case-insensitive comparison below
            // also accepts ".INI" or ".Json".
            string ext = Path.GetExtension(filepath);
            if (string.IsNullOrEmpty(ext))
                throw new ArgumentException($"Could not get extension for file path '{filepath}'");
            if (string.Equals(ext, ".ini", StringComparison.OrdinalIgnoreCase)) return ImportFileType.Ini;
            if (string.Equals(ext, ".json", StringComparison.OrdinalIgnoreCase)) return ImportFileType.Json;
            // An unknown extension is not an error here; the callers throw when they meet
            // NotSupported.
            return ImportFileType.NotSupported;
        }

        private static ITEContextManager GetValidScriptContextManager(ITEDatabaseService ctx = null)
        {
            ITEContextManager ctxMgr;
            // A given service is wrapped for single-context use, otherwise the multiple-context
            // manager is used.
            if (ctx is not null) ctxMgr = new SimpleTEContextManager(ctx);
            else ctxMgr = new MultipleTEContextManager();
            return ctxMgr;
        }

        private static string GetInvalidFileTypeMessage(string filepath) =>
            $"File with path '{filepath}' is invalid. Only .json or .ini file extensions are supported.";
        private static string GetInvalidFileTypeMessage(IEnumerable<ImportParams> importParams)
        {
            // Names the file only for a one-item batch; larger or empty batches get the generic
            // message.
            if (importParams.Count() != 1) return "One or more files are invalid. Only .json or .ini file extensions are supported.";
            return GetInvalidFileTypeMessage(importParams.First().Filepath);
            
        }
    }
}
