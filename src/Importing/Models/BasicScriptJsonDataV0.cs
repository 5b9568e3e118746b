/*
 * Target for reading one script from JSON with Newtonsoft.Json. The "id", "name" and "model_Steps"
 * keys fill FileId, Name and Steps. FileVersion and Filepath are ignored by the serializer, so
 * they stay unset after reading.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class BasicScriptJsonDataV0 : JsonImportableItemBase, IJsonContainerItem
    {
        [JsonIgnore]
        public override int? FileVersion { get; set; }
        [JsonIgnore]
        public override string Filepath { get; set; }
        [JsonProperty("id")]
        public int FileId { get; set; }

        [JsonProperty("name")]
        public override string Name { get; set; }

        [JsonProperty("model_Steps")]
        public List<StepJsonDataV0> Steps { get; set; }
    }
}
