using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing;

/// <summary>
/// DataTable json importable data.
/// </summary>
public class DataTableJsonDataV0 : JsonImportableItemBase, IJsonContainerItem
{
    /// <summary>
    /// File version.
    /// </summary>
    [JsonIgnore]
    public override int? FileVersion { get; set; }

    /// <summary>
    /// File path.
    /// </summary>
    [JsonIgnore]
    public override string Filepath { get; set; }

    /// <summary>
    /// File Id.
    /// </summary>
    [JsonProperty("id")]
    public int FileId { get; set; }

    /// <summary>
    /// DataTable name.
    /// </summary>
    [JsonProperty("name")]
    public override string Name { get; set; }

    /// <summary>
    /// DataTable columns.
    /// </summary>
    [JsonProperty("columns")]
    public List<DTColumnJsonDataV0> ColumnList { get; set; }
}

/// <summary>
/// DtCell json data.
/// </summary>
public class DTCellJsonDataV0 
{
    /// <summary>
    /// Column Name.
    /// </summary>
    [JsonProperty("key")]
    public string ColumnName { get; set; }

    /// <summary>
    /// Cell value.
    /// </summary>
    [JsonProperty("value")]
    public string Value { get; set; }
}

/// <summary>
/// <see cref="IColumnData"/> implementation for Json Importing.
/// </summary>
public class DTColumnJsonDataV0 : IColumnData
{
    /// <summary>
    /// File Id.
    /// </summary>
    [JsonProperty("id")]
    public int FileId { get; set; }

    /// <summary>
    /// Column name.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// Data type.
    /// </summary>
    [JsonProperty("data_type")]
    public DataType DataType { get; set; }

    /// <summary>
    /// Position.
    /// </summary>
    [JsonIgnore]
    public int Position { get; set; }
}

/// <summary>
/// Data Table json container class.
/// </summary>
public class DTRowJsonDataContainerV0
{
    /// <summary>
    /// Row's cell' data.
    /// </summary>
    [JsonProperty("row_content")]
    public List<DTRowJsonDataV0> DataList { get; set; }
}

/// <summary>
/// Data Table row Json data class for <see cref="DataTableJsonDataParser"/>
/// </summary>
public class DTRowJsonDataV0
{
    /// <summary>
    /// Cell column's File Id.
    /// </summary>
    [JsonProperty("column_id")]
    public int ColumnFileId { get; set; }

    /// <summary>
    /// Data File Id.
    /// </summary>
    [JsonProperty("data_id")]
    public int DataFileId { get; set; }

    /// <summary>
    /// Cell Content.
    /// </summary>
    [JsonProperty("data_content")]
    public DTCellJsonDataV0 CellContent { get; set; }
}
