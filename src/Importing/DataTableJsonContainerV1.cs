using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models.DataTables;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing;

/// <summary>
/// Version 1 wrapper that puts the table under "Table" beside a "Version" number.
/// </summary>
public class DataTableJsonContainerV1 : JsonContainerBase<DataTableJsonDataV1, IImportableDataTable>
{
    [JsonProperty("Table")]
    public override DataTableJsonDataV1 ParsedItem { get; set; }

    [JsonProperty("Version")]
    public override int Version { get; set; } = 1;

    public DataTableJsonContainerV1()
    {
    }

    /// <summary>
    /// Builds the export form of a stored table; see <see cref="DataTableJsonDataV1(DataTable)"/>.
    /// </summary>
    public DataTableJsonContainerV1(DataTable table)
    {
        ParsedItem = new DataTableJsonDataV1(table);
    }

    public override IImportableDataTable ToImportableItem()
    {
        ParsedItem.UpdateFromImportableData();
        return ParsedItem;
    }
}
