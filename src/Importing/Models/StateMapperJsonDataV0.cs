using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing.Models
{
    /// <summary>
    /// A StateMapper json data class representing state mapping in modular steps. This maps the calling sequences state to the actual
    /// sequence / state that is being used. Meaning it is calling this sequence from this state
    /// </summary>
    public class StateMapperJsonDataV0
    {
        /// <summary>
        /// The step id
        /// </summary>
        [JsonProperty("step_id")]
        public int StepId { get; set; }

        /// <summary>
        /// The state id
        /// </summary>
        [JsonProperty("model_id")]
        public int StateId { get; set; }
    }
}
