using Newtonsoft.Json;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Importing.Models
{
    /// <summary>
    /// A step json data class representing a step of any type
    /// </summary>
    public class StepJsonDataV0
    {

        /// <summary>
        /// Gets or sets the identifier from the exported file
        /// </summary>
        /// <value>
        /// The identifier from the exported file
        /// </value>
        [JsonProperty("id")]
        public int FileId { get; set; }

        /// <summary>
        /// Gets or sets the fileStepId of the container step this step is contained in
        /// </summary>
        /// <value>
        /// The identifier of the container step
        /// </value>
        [JsonProperty("step_id_parent")]
        public int? FileStepIdParent { get; set; }

        /// <summary>
        /// Gets or sets the fileMethodId from the exported file
        /// </summary>
        /// <value>
        /// The identifier of the method
        /// </value>
        [JsonProperty("method_id")]
        public int? FileMethodId { get; set; }


        /// <summary>
        /// Gets or sets the name of the step
        /// </summary>
        /// <value>
        /// The name of the step
        /// </value>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the position of the step
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        [JsonProperty("position")]
        public int Position { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StepJsonDataV0"/> should log errors.
        /// </summary>
        /// <value>
        ///   <c>true</c> if log errors; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("report_errors")]
        public bool ReportErrors { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="StepJsonDataV0"/> should log results.
        /// </summary>
        /// <value>
        ///   <c>true</c> if log results; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("report_results")]
        public bool ReportResults { get; set; }

        /// <summary>
        /// Gets or sets the maximum attempts.
        /// </summary>
        /// <value>
        /// The maximum attempts.
        /// </value>
        [JsonProperty("max_attempts")]
        public int MaxAttempts { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>
        /// The timeout.
        /// </value>
        [JsonProperty("timeout")]
        public int Timeout { get; set; }

        /// <summary>
        /// If a step is of a grouping type (Step tables, for loop, sequence, etc), set when, if this step fails a Discard_On_Fail should occur to the table of inputs to this sequence
        /// </summary>
        /// <value>
        ///   <c>true</c> if discard group on fail; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("discard_on_fail")]
        public bool DiscardGroupOnFail { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("is_deleted")]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets if this step is user changeable
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is user changeable; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("is_user_changeable")]
        public bool IsUserChangeable { get; set; }

        /// <summary>
        /// Gets or sets the name of this step's state, if any
        /// </summary>
        /// <value>
        /// The name of the sequence step's called state
        /// </value>
        [JsonProperty("state")]
        public string StateName { get; set; }



        /// <summary>
        /// Gets or sets a value indicating whether this step should run until it passes.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance should run continuously; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("run_until")]
        public bool RunContinuously { get; set; }

        /// <summary>
        /// Gets or sets a condition to run step until a condition is met
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance should run continuously; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("run_until_cond")]
        public bool RunContinuouslyCond { get; set; }

        /// <summary>
        /// Gets or sets if to execute the substeps of this step.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance should execute substeps; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("exec_substeps")]
        public bool ExecuteSubsteps { get; set; }

        /// <summary>
        /// Gets or sets if to execute the substeps condition.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance should execute substeps; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("exec_substeps_cond")]
        public bool ExecuteSubstepsCond { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether [use substeps result].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use substeps result]; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("use_substeps_result")]
        public bool UseSubstepsResult { get; set; }

        /// <summary>
        /// Gets or sets the parameter values assigned to the step
        /// </summary>
        /// <value>
        /// The parameter values.
        /// </value>
        [JsonProperty("stepParameters")]
        public List<ParameterValueJsonDataV0> ParameterValues { get; set; }
    }
}
