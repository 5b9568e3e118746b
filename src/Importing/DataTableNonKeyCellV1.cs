using Newtonsoft.Json;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Importing;

/// <summary>
/// Class View Model for <see cref="IDataTableCell"/> implementation.
/// </summary>
public class DataTableNonKeyCellV1 : IDataTableCell
{
    /// <summary>
    /// Column name.
    /// </summary>
    [JsonProperty("Column")]
    public string ColumnName { get; set; }

    /// <summary>
    /// Value of json index.
    /// </summary>
    [JsonProperty("Value")]
    public string Value { get; set; }

    /// <summary>
    /// Instance of <see cref="DataTableNonKeyCellV1"/>.
    /// </summary>
    public DataTableNonKeyCellV1() { }

    /// <summary>
    /// Instance of <see cref="DataTableNonKeyCellV1"/>.
    /// </summary>
    public DataTableNonKeyCellV1(Data rowValue)
    {
        // Only the value and the column name are carried over into the cell.
        Value = rowValue.Value;
        ColumnName = rowValue.ColumnName;
    }
}
