using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// A column of a data table.
/// </summary>
public class Column : IKeyData
{
    /// <summary>
    /// The database key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The column name, unique in its table.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The type of the column's values.
    /// </summary>
    public DataType DataType { get; set; }

    /// <summary>
    /// The position of the column in its table.
    /// </summary>
    public int Position { get; set; }

    /// <summary>
    /// Whether this is the key column of its table.
    /// </summary>
    public bool IsKey { get; set; }

    /// <summary>
    /// The key of the table.
    /// </summary>
    public int DataTableId { get; set; }

    /// <summary>
    /// The table the column belongs to.
    /// </summary>
    public DataTable DataTable { get; set; }

    /// <summary>
    /// The cells of the column; for the key column these are the rows' keys.
    /// </summary>
    public ICollection<Data> DataValues { get; set; } = new List<Data>();
}
