namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Shared base for imported JSON containers; each subclass maps ParsedItem to its own JSON key.
    /// </summary>
    public abstract class JsonContainerBase<TJsonContainerItem> : IJsonContainer<TJsonContainerItem>
        where TJsonContainerItem : IJsonContainerItem
    {
        public abstract TJsonContainerItem ParsedItem { get; set; }

        public int Version { get; set; }
        /// <summary>
        /// Exposes the item without its generic type, for callers that handle any container.
        /// </summary>
        public IJsonContainerItem ParsedItemObj => ParsedItem;

        protected JsonContainerBase()
        {
        }
    }
}
