using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Models.Methodology
{
    /// <summary>
    /// Reads a test method from a JSON file.
    /// </summary>
    public class MethodJsonDataParser : JsonDataTEParser<IImportableMethod, IJsonContainer>
    {
        private static readonly HashSet<string> _rootNodeNames = ["method", "Method"];

        /// <summary>
        /// Whether a root node of this name holds a method.
        /// </summary>
        public static bool HasValidContent(string nodeName) => _rootNodeNames.Contains(nodeName);

        public MethodJsonDataParser(string filepath, Dictionary<JsonInputTypeData, Type> versionTypeDic,
            string explicitName = null, JsonParserOptions parserOptions = null)
            : base(filepath, versionTypeDic, explicitName, parserOptions)
        {
        }
    }
}
