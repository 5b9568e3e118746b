namespace GALMEZA.TestExecutive.Importing.Interfaces
{
    /// <summary>
    /// An item read from an import file.
    /// </summary>
    public interface IImportableItem
    {
        /// <summary>
        /// The name of the item.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The path of the file the item was read from.
        /// </summary>
        string Filepath { get; set; }

        /// <summary>
        /// The version of the file, null when it gives none.
        /// </summary>
        int? FileVersion { get; set; }
    }
}
