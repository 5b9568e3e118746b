using GALMEZA.TestExecutive.Importing.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Reads a JSON import file: the version node and the name of the first other node select the
    /// container type from the version map, and the container builds the importable item.
    /// </summary>
    public abstract class JsonDataTEParser<TItem, TContainer> : TEDataParserBase
        where TItem : class, IImportableItem
        where TContainer : IJsonContainer
    {
        /// <summary>
        /// The name of the node holding the file version; a file without it is version 0.
        /// </summary>
        public static string VersionNodeName => "Version";

        /// <summary>
        /// The container type of each version and root node name.
        /// </summary>
        protected Dictionary<JsonInputTypeData, Type> VersionTypeDic { get; }

        /// <summary>
        /// The name the item is imported under instead of its own, or null.
        /// </summary>
        protected string ExplicitName { get; }

        /// <summary>
        /// The JSON parser options.
        /// </summary>
        protected JsonParserOptions ParserOptions { get; }

        /// <summary>
        /// The item read by <see cref="Parse"/>.
        /// </summary>
        public TItem ParsedItem { get; protected set; }

        public override ImportFileType ImportFileExtType => ImportFileType.Json;

        protected JsonDataTEParser(string filepath, Dictionary<JsonInputTypeData, Type> versionTypeDic,
            string explicitName = null, JsonParserOptions parserOptions = null) : base(filepath)
        {
            VersionTypeDic = versionTypeDic ?? throw new ArgumentNullException(nameof(versionTypeDic));
            ExplicitName = explicitName;
            ParserOptions = parserOptions ?? JsonParserOptions.DefaultOptions;
        }

        /// <summary>
        /// Reads the file into <see cref="ParsedItem"/>.
        /// </summary>
        public void Parse()
        {
            if (!File.Exists(Filepath)) throw new InvalidOperationException($"File with path '{Filepath}' does not exist.");

            var root = JObject.Parse(File.ReadAllText(Filepath));
            var versionNode = root.Properties()
                .FirstOrDefault(p => string.Equals(p.Name, VersionNodeName, StringComparison.OrdinalIgnoreCase));
            var version = versionNode?.Value.Value<int>() ?? 0;
            var rootNode = root.Properties()
                .FirstOrDefault(p => !string.Equals(p.Name, VersionNodeName, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException($"File with path '{Filepath}' has no root node.");

            if (!VersionTypeDic.TryGetValue(new JsonInputTypeData(version, rootNode.Name), out var containerType))
            {
                throw new InvalidOperationException($"File with path '{Filepath}' has an unknown layout: "
                    + $"version {version} with root node '{rootNode.Name}'.");
            }

            var container = (TContainer)root.ToObject(containerType, JsonSerializer.Create(ParserOptions.Settings));
            var item = ToImportableItem(container);
            item.Filepath = Filepath;
            item.FileVersion = version;
            if (!string.IsNullOrEmpty(ExplicitName))
            {
                item.Name = ExplicitName;
            }
            ParsedItem = item;
        }

        /// <summary>
        /// Builds the importable item from the container read from the file.
        /// </summary>
        protected virtual TItem ToImportableItem(TContainer container)
        {
            if (container is not IImportableJsonContainer<TItem> importableContainer)
            {
                throw new InvalidOperationException($"File with path '{Filepath}' does not hold a {typeof(TItem).Name}.");
            }
            return importableContainer.ToImportableItem();
        }
    }
}
