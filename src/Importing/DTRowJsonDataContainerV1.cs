using GALMEZA.CommonModels.Interfaces;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.Importing;
/// <summary>
/// One data-table row as written to and read from a versioned JSON file: the key cell value plus
/// the non-key cells keyed by column name.
/// </summary>
public class DTRowJsonDataContainerV1 : IReadableCellData
{
    [JsonProperty("Key")]
    public string Value { get; set; }

    [JsonIgnore]
    IEnumerable<IDataTableCell> IReadableCellData.RowValues => RowValues;
    [JsonIgnore]
    public List<DataTableNonKeyCellV1> RowValues { get; set; }

    /// <summary>
    /// Only this dictionary is serialized; RowValues is rebuilt from it on import, so column order
    /// is not preserved in the file.
    /// </summary>
    [JsonProperty("Values")]
    public Dictionary<string, string> RowValuesDic { get; set; }

    public DTRowJsonDataContainerV1()
    {

    }
    public DTRowJsonDataContainerV1(GALMEZA.TestExecutive.DB.Data keyData)
    {
        Value = keyData.Value;
        // Below is a List because order matters here. When reading back in we'll
        // want to ensure that we are setting values back in the right column
        RowValues = new List<DataTableNonKeyCellV1>();
        // Cells are exported in column position order so RowValues matches the table's column
        // layout.
        foreach(var d in keyData.RowValues.OrderBy(r => r.Column.Position))
        {
            RowValues.Add(new DataTableNonKeyCellV1(d));
        }
        // Must run after RowValues is filled. Duplicate column names would make ToDictionary
        // throw.
        UpdateToExportableData();
    }

    public void UpdateToExportableData()
    {
        RowValuesDic = RowValues.ToDictionary(k => k.ColumnName, v => v.Value);
    }

    /// <summary>
    /// Both checks must pass before RowValues is replaced, so a failed import leaves the previous
    /// list untouched. Requires RowValuesDic to be set.
    /// </summary>
    public void UpdateFromImportableData(IEnumerable<DTColumnJsonDataV1> nonKeyColumns)
    {
        // First run through all defined columns to make certain that we got
        // a value for each.
        foreach(var col in nonKeyColumns)
        {
            if(!RowValuesDic.ContainsKey(col.Name))
            {
                throw new InvalidOperationException($"Could not find any row value for the column '{col.Name}' in row with key '{Value}'.");
            }
        }
        // Throws if two defined columns share a name.
        var colPositionDic = nonKeyColumns.ToDictionary(k => k.Name, v => v.Position);
        // Second let's run through all values that we found in the file. In
        // any where there wasn't a defined column we should error an exit
        foreach(var colName in RowValuesDic.Keys)
        {
            if(!colPositionDic.ContainsKey(colName))
            {
                throw new InvalidOperationException($"Could not find any column with name '{colName}' needed for row with key '{Value}'.");
            }
        }
        RowValues = new List<DataTableNonKeyCellV1>();
        // Restores column order, e.g. file order {B, A} with positions A=0, B=1 gives cells A then
        // B.
        foreach(var (colName, cellValue) in RowValuesDic.OrderBy(kvp => colPositionDic[kvp.Key]))
        {
            RowValues.Add(new DataTableNonKeyCellV1() { Value = cellValue, ColumnName = colName });
        }
    }
}
