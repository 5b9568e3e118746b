namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// Marks the item that a JSON container holds under its root node.
    /// </summary>
    public interface IJsonContainerItem
    {
    }

    /// <summary>
    /// A JSON file model with its version node.
    /// </summary>
    public interface IJsonContainer
    {
        /// <summary>
        /// The file version.
        /// </summary>
        int Version { get; set; }
    }

    /// <summary>
    /// A JSON file model whose root node holds an item of type <typeparamref name="TJsonContainerItem"/>.
    /// </summary>
    public interface IJsonContainer<TJsonContainerItem> : IJsonContainer
        where TJsonContainerItem : IJsonContainerItem
    {
        /// <summary>
        /// The item under the root node.
        /// </summary>
        TJsonContainerItem ParsedItem { get; set; }
    }

    /// <summary>
    /// A JSON file model that turns its content into an importable item.
    /// </summary>
    public interface IImportableJsonContainer<out TImportable> : IJsonContainer
    {
        /// <summary>
        /// Builds the importable item from the file content.
        /// </summary>
        TImportable ToImportableItem();
    }
}
