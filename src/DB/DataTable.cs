using System.ComponentModel.DataAnnotations.Schema;
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// A data table: a key column whose values are the rows, and non-key columns holding each row's cells.
/// </summary>
public class DataTable : IKeyData, INameData
{
    /// <summary>
    /// The database key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The unique name of the table.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// All columns of the table, the key column among them.
    /// </summary>
    public ICollection<Column> Columns { get; set; } = new List<Column>();

    /// <summary>
    /// The key column, whose values are the rows of the table. Setting it marks the column as the key and adds it
    /// to <see cref="Columns"/>.
    /// </summary>
    [NotMapped]
    public Column KeyColumn
    {
        get => Columns?.FirstOrDefault(c => c.IsKey);
        set
        {
            ArgumentNullException.ThrowIfNull(value);
            value.IsKey = true;
            value.DataTable = this;
            if (!Columns.Contains(value)) Columns.Add(value);
        }
    }

    /// <summary>
    /// Gets the key cells, one per row; empty when the key column or its values are not loaded.
    /// </summary>
    /// <returns>The key cells.</returns>
    public IEnumerable<Data> GetDataKeys()
    {
        return KeyColumn?.DataValues ?? Enumerable.Empty<Data>();
    }
}
