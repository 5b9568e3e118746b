using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.TestExecutive.Importing.Interfaces
{
    /// <summary>
    /// A data table read from an import file: its non-key columns and its key rows.
    /// </summary>
    public interface IImportableDataTable : IImportableItem
    {
        /// <summary>
        /// The columns other than the key column.
        /// </summary>
        IEnumerable<IColumnData> NonKeyColumnList { get; }

        /// <summary>
        /// The rows: each key value with the cells of its row.
        /// </summary>
        IEnumerable<IReadableCellData> KeyDataList { get; }
    }

    /// <summary>
    /// A column definition of an importable data table.
    /// </summary>
    public interface IColumnData
    {
        /// <summary>
        /// The column name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The type of the column's values.
        /// </summary>
        DataType DataType { get; }

        /// <summary>
        /// The place of the column among the non-key columns.
        /// </summary>
        int Position { get; }
    }
}
