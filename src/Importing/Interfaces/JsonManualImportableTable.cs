/*
 * A data table imported from JSON, described by a name, an optional file path and version, its
 * non-key columns, and its key cell values.
 */
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Importing.Interfaces;

public class JsonManualImportableTable : GALMEZA.TestExecutive.Importing.Models.JsonImportableItemBase, IImportableDataTable
{
    /// <summary>
    /// Name and both lists stay null until they are assigned, even though their types are
    /// non-nullable.
    /// </summary>
    public override string Name { get; set; } = null!;
    public override string? Filepath { get; set; }

    public override int? FileVersion { get; set; }

    public IEnumerable<GALMEZA.TestExecutive.Importing.Interfaces.IColumnData> NonKeyColumnList { get; set; } = null!;
    public IEnumerable<GALMEZA.CommonModels.Interfaces.IReadableCellData> KeyDataList { get; set; } = null!;
}
