using System.Collections.Generic;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing
{
    public class DataTableJsonContainer : JsonContainerBase<DataTableJsonData>
    {
        /// <summary>
        /// The table header and its rows are read from separate JSON keys.
        /// </summary>
        [JsonProperty("data_table")] public override DataTableJsonData ParsedItem { get; set; }
        [JsonProperty("table_content")] public List<DTRowJsonDataContainer> Rows { get; set; }
    }
}
