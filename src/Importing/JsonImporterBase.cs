using GALMEZA.Databases.Models;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Base of the importers that read JSON files: the version map picks the file model of each
    /// version and root node.
    /// </summary>
    public abstract class JsonImporterBase<TInput, TResult> : TEImporterBase<TInput, TResult>
        where TInput : ITEImportParams where TResult : ITEImportResult
    {
        public override ImportFileType ImportFileExtType => ImportFileType.Json;

        /// <summary>
        /// The container type of each version and root node name.
        /// </summary>
        public Dictionary<JsonInputTypeData, Type> VersionTypeDic { get; }

        /// <summary>
        /// The JSON parser options.
        /// </summary>
        public JsonParserOptions ParserOptions { get; }

        protected JsonImporterBase(IEnumerable<TInput> importDataList, ITEContextManager ctxMgr = null,
            ImportingOptions options = null, DbNameAddConditions conditions = null, JsonParserOptions parserOptions = null)
            : base(importDataList, ctxMgr, options, conditions)
        {
            ParserOptions = parserOptions ?? JsonParserOptions.DefaultOptions;
            VersionTypeDic = GetVersionTypeDic();
        }

        /// <summary>
        /// Gets the container type of each version and root node name.
        /// </summary>
        public abstract Dictionary<JsonInputTypeData, Type> GetVersionTypeDic();
    }
}
