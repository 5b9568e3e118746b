using System.ComponentModel.DataAnnotations.Schema;
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// A cell of a data table. A cell of the key column stands for a row and holds the row's other cells in
/// <see cref="RowValues"/>; those cells point back at it through <see cref="Key"/>.
/// </summary>
public class Data : IKeyData, IDataTableCell
{
    /// <summary>
    /// The database key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The cell text.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// The key of the cell's column.
    /// </summary>
    public int ColumnId { get; set; }

    /// <summary>
    /// The cell's column.
    /// </summary>
    public Column Column { get; set; }

    /// <summary>
    /// The name of the cell's column; null when the column is not loaded.
    /// </summary>
    [NotMapped]
    public string ColumnName => Column?.Name;

    /// <summary>
    /// The key of the cell's table.
    /// </summary>
    public int DataTableId { get; set; }

    /// <summary>
    /// The cell's table.
    /// </summary>
    public DataTable DataTable { get; set; }

    /// <summary>
    /// The key of the row's key cell, for a non-key cell.
    /// </summary>
    public int? KeyId { get; set; }

    /// <summary>
    /// The row's key cell, for a non-key cell.
    /// </summary>
    public Data Key { get; set; }

    /// <summary>
    /// The non-key cells of the row, for a key cell.
    /// </summary>
    public ICollection<Data> RowValues { get; set; } = new List<Data>();
}
