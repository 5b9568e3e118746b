using Newtonsoft.Json;
using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing;

/// <summary>
/// <see cref="IColumnData"/> implementation for Json Importing.
/// </summary>
public class DTColumnJsonDataV1 : IColumnData
{
    /// <summary>
    /// Column name.
    /// </summary>
    [JsonProperty("Name")]
    public string Name { get; set; }

    /// <summary>
    /// Data Type.
    /// </summary>
    [JsonProperty("DataType")]
    public DataType DataType { get; set; }

    /// <summary>
    /// Position.
    /// </summary>
    [JsonProperty("Position")]
    public int Position { get; set; }

    /// <summary>
    /// Creates a new instance of DTColumnJsonDataV1.
    /// </summary>
    public DTColumnJsonDataV1(){}

    /// <summary>
    /// Creates a new instance of DTColumnJsonDataV1.
    /// </summary>
    /// <param name="column"></param>
    public DTColumnJsonDataV1(Column column)
    {
        // Name, data type and position are copied from the column, so the serialized column keeps
        // its place among the others.
        Name = column.Name;
        DataType = column.DataType;
        // Unlike version 0 columns, where Position is ignored by JSON, version 1 writes and reads
        // Position.
        Position = column.Position;
    }
}
