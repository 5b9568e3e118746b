using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Reads a script file with the methods, tables and states its scripts need.
    /// </summary>
    public class ScriptJsonDataParser : JsonDataTEParser<IImportableIndependentScript, IJsonContainer>
    {
        private static readonly HashSet<string> _scriptNodeNames = ["script", "scripts", "Script"];

        /// <summary>
        /// Whether the scripts of the file are imported as states.
        /// </summary>
        public bool AreStates { get; }

        /// <summary>
        /// Whether a root node of this name holds scripts.
        /// </summary>
        public static bool HasValidScriptContent(string nodeName) => _scriptNodeNames.Contains(nodeName);

        /// <summary>
        /// Whether a root node of this name holds states. A JSON file always holds scripts at its
        /// root, with their states beside them; a file is imported as states when the importing
        /// options ask for it, or when it is a version 1 file whose script is a state.
        /// </summary>
        public static bool HasValidStateContent(string nodeName) => false;

        public ScriptJsonDataParser(string filepath, bool areStates, Dictionary<JsonInputTypeData, Type> versionTypeDic,
            string explicitName = null, JsonParserOptions parserOptions = null)
            : base(filepath, versionTypeDic, explicitName, parserOptions)
        {
            AreStates = areStates;
        }

        /// <summary>
        /// Builds the content with the requested scripts as states when <see cref="AreStates"/> is
        /// set, and marks every item of it with the file path and version.
        /// </summary>
        protected override IImportableIndependentScript ToImportableItem(IJsonContainer container)
        {
            var scriptData = container switch
            {
                ScriptJsonContainerV0 v0 => v0.ToImportableItem(AreStates),
                ScriptJsonContainerV1 v1 => v1.ToImportableItem(AreStates),
                _ => base.ToImportableItem(container),
            };

            IEnumerable<IImportableItem> items = [.. scriptData.Scripts, .. scriptData.States, .. scriptData.Methods, .. scriptData.Tables];
            foreach (var item in items)
            {
                item.Filepath = Filepath;
                item.FileVersion = container.Version;
            }
            return scriptData;
        }
    }
}
