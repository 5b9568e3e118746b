namespace GALMEZA.TestExecutive.Exporting
{
    /// <summary>
    /// An item to export together with the file path it is written to.
    /// </summary>
    public class ExportableItemData<T> : IExportableItemData
    {
        /// <summary>
        /// The item to export.
        /// </summary>
        public T Item { get; }

        /// <summary>
        /// The path of the file the item is written to.
        /// </summary>
        public string Filepath { get; }

        object IExportableItemData.Item => Item;

        public ExportableItemData(T item, string filepath)
        {
            Item = item;
            Filepath = filepath;
        }

        /// <summary>
        /// Splits the data into the item and its target file path.
        /// </summary>
        public void Deconstruct(out T item, out string filepath)
        {
            item = Item;
            filepath = Filepath;
        }
    }
}
