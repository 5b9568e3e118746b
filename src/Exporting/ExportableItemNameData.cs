namespace GALMEZA.TestExecutive.Exporting
{
    /// <summary>
    /// The name of an item stored in the database and the file path it is exported to.
    /// </summary>
    public class ExportableItemNameData
    {
        public string Name { get; }
        public string Filepath { get; }

        public ExportableItemNameData(string name, string filepath)
        {
            Name = name;
            Filepath = filepath;
        }
    }
}
