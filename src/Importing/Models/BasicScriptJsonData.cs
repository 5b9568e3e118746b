/*
 * Plain data shapes that Newtonsoft.Json fills from a script's JSON: a script holds a flat list of
 * steps, and each step holds its parameter values. Steps refer to a parent step and a method by
 * id, not by nested objects, so every id here is the one carried in the JSON. The classes hold no
 * logic; the attributes alone decide which JSON key feeds each property.
 */
using System.Collections.Generic;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.Importing.Interfaces;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class BasicScriptJsonData : IJsonContainerItem, IImportableItem, INameData
    {

        /// <summary>
        /// Excluded from serialization both ways, so it stays null until code sets it after
        /// deserializing, and it is never written back out.
        /// </summary>
        [JsonIgnore]
        public int? FileVersion { get; set; }
        [JsonIgnore]
        public string Filepath { get; set; }

        [JsonProperty("id")]
        public int FileId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; } // name
        [JsonProperty("description")]
        public string Description { get; set; } // description

        /// <summary>
        /// Newtonsoft leaves this null, not empty, when the key is absent, so check for null before
        /// iterating.
        /// </summary>
        [JsonProperty("model_Steps")]
        public List<StepJsonData> Steps { get; set; }
    }


    public class ParameterValueJsonData
    {
        [JsonProperty("method_parameter_id")]
        public int FileMethodParameterId { get; set; }
        [JsonProperty("value")]
        public string RawValue { get; set; }
        [JsonProperty("is_user_changeable")]
        public bool IsUserChangeable { get; set; }

        /// <summary>
        /// Nullable, so a JSON null or a missing key gives null rather than 0.
        /// </summary>
        [JsonProperty("data_id")]
        public int? FileDataId { get; set; }
    }


    public class StateMapperJsonData
    {
        [JsonProperty("step_id")]
        public int StepId { get; set; }
        /// <summary>
        /// The JSON key "model_id" fills StateId; only the attribute string has to match the file,
        /// not the property name.
        /// </summary>
        [JsonProperty("model_id")]
        public int StateId { get; set; }
    }

    public class StepJsonData
    {
        [JsonProperty("id")]
        public int FileId { get; set; }
        /// <summary>
        /// Null marks a step with no parent; otherwise it holds a step id, which lets a flat step
        /// list describe nesting.
        /// </summary>
        [JsonProperty("step_id_parent")]
        public int? FileStepIdParent { get; set; }
        [JsonProperty("method_id")]
        public int? FileMethodId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("position")]
        public int Position { get; set; }
        [JsonProperty("report_errors")]
        public bool ReportErrors { get; set; }
        [JsonProperty("report_results")]
        public bool ReportResults { get; set; }
        [JsonProperty("max_attempts")]
        public int MaxAttempts { get; set; }
        [JsonProperty("timeout")]
        public int Timeout { get; set; }
        [JsonProperty("discard_on_fail")]
        public bool DiscardGroupOnFail { get; set; }
        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }
        [JsonProperty("is_deleted")]
        public bool IsDeleted { get; set; }
        [JsonProperty("is_user_changeable")]
        public bool IsUserChangeable { get; set; }

        /// <summary>
        /// The state arrives as a name in text, not as an id.
        /// </summary>
        [JsonProperty("state")]
        public string StateName { get; set; }
        [JsonProperty("run_until")]
        public bool RunContinuously { get; set; }
        [JsonProperty("run_until_cond")]
        public bool RunContinuouslyCond { get; set; }
        [JsonProperty("exec_substeps")]
        public bool ExecuteSubsteps { get; set; }
        [JsonProperty("exec_substeps_cond")]
        public bool ExecuteSubstepsCond { get; set; }
        [JsonProperty("use_substeps_result")]
        public bool UseSubstepsResult { get; set; }

        [JsonProperty("stepParameters")]
        public List<ParameterValueJsonData> ParameterValues { get; set; }
    }
}
