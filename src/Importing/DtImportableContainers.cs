/*
 * Holds a parsed data table as plain objects: the table lists its non-key columns and its key
 * rows. Each key row carries cells that point at their column, and all of these are handed out
 * through the shared interfaces.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models;

using Newtonsoft.Json;

using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Importing;

public class ParsedDataTableJsonData : JsonImportableItemBase, IImportableDataTable
{
    public override string Name { get; set; }

    public override int? FileVersion { get; set; }

    public override string Filepath { get; set; }

    public IEnumerable<IColumnData> NonKeyColumnList { get; init; }

    public IEnumerable<IReadableCellData> KeyDataList { get; init; }
}

public class ParsedDtCellJsonData : IDataTableCell
{
    public string Value { get; set; }

    public IColumnData Column { get; set; }

    /// <summary>
    /// Yields null while no column is attached to the cell.
    /// </summary>
    public string ColumnName => Column?.Name;
}

public class ParsedDtKeyJsonData : IReadableCellData
{
    public string Value { get; set; }

    public ICollection<ParsedDtCellJsonData> RowValues { get; set; }

    IEnumerable<IDataTableCell> IReadableCellData.RowValues => RowValues;
}
