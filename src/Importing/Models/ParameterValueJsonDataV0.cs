/*
 * Parameter value as stored in version-0 JSON. It links to a method parameter by numeric id, not
 * by name.
 */
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ParameterValueJsonDataV0
    {
        [JsonProperty("method_parameter_id")]
        public int FileMethodParameterId { get; set; }

        [JsonProperty("value")]
        public string RawValue { get; set; }

        [JsonProperty("is_user_changeable")]
        public bool IsUserChangeable { get; set; }

        /// <summary>
        /// Nullable, so it is null when the JSON has no "data_id" or holds null there.
        /// </summary>
        [JsonProperty("data_id")]
        public int? FileDataId { get; set; }
    }
}
