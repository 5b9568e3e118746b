using System.Collections.Generic;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ScriptJsonContainer : JsonContainerBase<ScriptJsonData>
    {
        [JsonProperty("script")] public override ScriptJsonData ParsedItem { get; set; }
        /// <summary>
        /// Auxiliary scripts from "aux_scripts" are held here as States.
        /// </summary>
        [JsonProperty("aux_scripts")] public List<ScriptJsonData> States { get; set; }
        [JsonProperty("methods")] public List<MethodJsonContainer> Methods { get; set; }
        [JsonProperty("data_tables")] public List<DataTableJsonContainer> DataTables { get; set; }
        /// <summary>
        /// Step-to-state mappings come from the "state_relations" key; any list stays null when its
        /// key is absent.
        /// </summary>
        [JsonProperty("state_relations")] public List<StateMapperJsonData> StepStateMappers { get; set; }
    }
}
