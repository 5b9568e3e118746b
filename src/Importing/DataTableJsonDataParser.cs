using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Reads a data table from a JSON file, keeping only the requested rows when keys are given.
    /// </summary>
    public class DataTableJsonDataParser : JsonDataTEParser<IImportableDataTable, IJsonContainer>
    {
        private static readonly HashSet<string> _rootNodeNames = ["data_table", "Table"];

        private readonly IEnumerable<string> _requestedKeys;

        /// <summary>
        /// Whether a root node of this name holds a data table.
        /// </summary>
        public static bool HasValidContent(string nodeName) => _rootNodeNames.Contains(nodeName);

        public DataTableJsonDataParser(string filepath, Dictionary<JsonInputTypeData, Type> versionTypeDic,
            string explicitName = null, IEnumerable<string> requestedKeys = null, JsonParserOptions parserOptions = null)
            : base(filepath, versionTypeDic, explicitName, parserOptions)
        {
            _requestedKeys = requestedKeys;
        }

        protected override IImportableDataTable ToImportableItem(IJsonContainer container)
        {
            var table = base.ToImportableItem(container);
            if (_requestedKeys == null)
            {
                return table;
            }

            return new ParsedDataTableJsonData
            {
                Name = table.Name,
                NonKeyColumnList = table.NonKeyColumnList,
                KeyDataList = table.KeyDataList.Where(k => _requestedKeys.Contains(k.Value)).ToList(),
            };
        }
    }
}
