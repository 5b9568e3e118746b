using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Importing
{
    /// <summary>
    /// The methods, tables, table rows and states a script file brought in, by their names in the
    /// file, so that its scripts find them; and the import results of all of them.
    /// </summary>
    public class ScriptResourceMapper
    {
        /// <summary>
        /// The methods, by their name in the file.
        /// </summary>
        public ImportItemMapper<string, Method> MethodMapper { get; } = new();

        /// <summary>
        /// The tables, by their name in the file.
        /// </summary>
        public ImportItemMapper<string, DataTable> DataTableMapper { get; } = new();

        /// <summary>
        /// The key cells of the rows, by the table name and key in the file.
        /// </summary>
        public ImportItemMapper<(string DataTableName, string DataKey), Data> DataCellMapper { get; } = new();

        /// <summary>
        /// The states, by their name in the file.
        /// </summary>
        public ImportItemMapper<string, Script> StateMapper { get; } = new();

        /// <summary>
        /// The import results of the methods.
        /// </summary>
        public ImportResultMapper<Method> MethodResultMapper { get; } = new();

        /// <summary>
        /// The import results of the tables.
        /// </summary>
        public ImportResultMapper<DataTable> DataTableResultMapper { get; } = new();

        /// <summary>
        /// The import results of the states.
        /// </summary>
        public ImportResultMapper<Script> StateResultMapper { get; } = new();

        /// <summary>
        /// The methods of the file.
        /// </summary>
        public IEnumerable<Method> Methods => MethodMapper.LoadedValues;

        /// <summary>
        /// The tables of the file.
        /// </summary>
        public IEnumerable<DataTable> Tables => DataTableMapper.LoadedValues;

        /// <summary>
        /// The states of the file.
        /// </summary>
        public IEnumerable<Script> States => StateMapper.LoadedValues;

        /// <summary>
        /// Forgets the names of the file, before the next file; the import results are kept for the
        /// whole import.
        /// </summary>
        public void CleanMappers()
        {
            MethodMapper.ClearLoadedItems();
            DataTableMapper.ClearLoadedItems();
            DataCellMapper.ClearLoadedItems();
            StateMapper.ClearLoadedItems();
        }
    }
}
