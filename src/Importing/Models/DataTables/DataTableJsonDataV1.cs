using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Extensions;
using GALMEZA.TestExecutive.Importing.Interfaces;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing.Models.DataTables;

/// <summary>
/// A data table of a version 1 file: its name, its non-key columns and its rows, each row a key with
/// the values of the non-key columns by column name.
/// </summary>
public class DataTableJsonDataV1 : JsonImportableItemBase, IImportableDataTable, IJsonContainerItem
{
    [JsonIgnore]
    public override string Filepath { get; set; }

    [JsonIgnore]
    public override int? FileVersion { get; set; }

    [JsonProperty("Name")]
    public override string Name { get; set; }

    [JsonProperty("Columns")]
    public List<DTColumnJsonDataV1> Columns { get; set; } = [];

    [JsonProperty("Rows")]
    public List<DTRowJsonDataContainerV1> Rows { get; set; } = [];

    [JsonIgnore]
    IEnumerable<IColumnData> IImportableDataTable.NonKeyColumnList => Columns;

    [JsonIgnore]
    IEnumerable<IReadableCellData> IImportableDataTable.KeyDataList => Rows;

    public DataTableJsonDataV1() { }

    /// <summary>
    /// Builds the export form of a stored table; its columns, key cells and their rows' cells with
    /// their columns must be loaded. Column positions are renumbered from 0.
    /// </summary>
    public DataTableJsonDataV1(DataTable table)
    {
        ArgumentNullException.ThrowIfNull(table);

        Name = table.Name;
        var position = 0;
        Columns = table.GetNonKeyColumns()
            .Select(c => new DTColumnJsonDataV1(c) { Position = position++ })
            .ToList();
        Rows = table.GetDataKeys().Select(k => new DTRowJsonDataContainerV1(k)).ToList();
    }

    /// <summary>
    /// Rebuilds each row's ordered cells from its values read from the file.
    /// </summary>
    public void UpdateFromImportableData()
    {
        foreach (var row in Rows)
        {
            row.RowValuesDic ??= [];
            row.UpdateFromImportableData(Columns);
        }
    }
}
