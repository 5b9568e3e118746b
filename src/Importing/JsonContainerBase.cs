using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Shared base for imported JSON containers; each subclass maps ParsedItem to its own JSON key.
    /// </summary>
    public abstract class JsonContainerBase<TJsonContainerItem> : IJsonContainer<TJsonContainerItem>
        where TJsonContainerItem : IJsonContainerItem
    {
        public abstract TJsonContainerItem ParsedItem { get; set; }

        public virtual int Version { get; set; }
        /// <summary>
        /// Exposes the item without its generic type, for callers that handle any container.
        /// </summary>
        [JsonIgnore]
        public IJsonContainerItem ParsedItemObj => ParsedItem;

        protected JsonContainerBase()
        {
        }
    }

    /// <summary>
    /// A JSON container that turns its content into an importable item of type
    /// <typeparamref name="TImportable"/>.
    /// </summary>
    public abstract class JsonContainerBase<TJsonContainerItem, TImportable> : JsonContainerBase<TJsonContainerItem>,
        IImportableJsonContainer<TImportable>
        where TJsonContainerItem : IJsonContainerItem
    {
        /// <summary>
        /// Builds the importable item from the file content.
        /// </summary>
        public abstract TImportable ToImportableItem();
    }
}
