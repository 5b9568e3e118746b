namespace GALMEZA.TestExecutive.Exporting
{
    /// <summary>
    /// The name of an item stored in the database and the file path it is exported to.
    /// </summary>
    public class ExportableItemNameData
    {
        /// <summary>
        /// The name of the item in the database.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The path of the file the item is written to.
        /// </summary>
        public string Filepath { get; }

        public ExportableItemNameData(string name, string filepath)
        {
            Name = name;
            Filepath = filepath;
        }
    }
}
