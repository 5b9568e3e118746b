using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing.Models
{
    /// <summary>
    /// A step of a version 1 script file, with its children; the method and state are given by name.
    /// </summary>
    public class StepJsonDataV1 : IImportableStep
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Position")]
        public int Position { get; set; }

        [JsonProperty("Enabled")]
        public bool Enabled { get; set; } = true;

        [JsonProperty("Timeout")]
        public int Timeout { get; set; }

        [JsonProperty("MaxAttempts")]
        public int MaxAttempts { get; set; } = 1;

        [JsonProperty("DiscardGroupOnFail")]
        public bool DiscardGroupOnFail { get; set; }

        [JsonProperty("RunUntilPassed")]
        public bool RunUntilPassed { get; set; }

        [JsonProperty("UseChildrenResult")]
        public bool UseChildrenResult { get; set; }

        [JsonProperty("ReportResults")]
        public bool ReportResults { get; set; } = true;

        [JsonProperty("ExecChildrenCond")]
        public ChildrenExecuteCondition ExecChildrenCond { get; set; }

        /// <summary>
        /// The name of the method the step calls, null for none.
        /// </summary>
        [JsonProperty("Method")]
        public string MethodName { get; set; }

        /// <summary>
        /// The name of the state the step calls, null for none.
        /// </summary>
        [JsonProperty("State")]
        public string StateName { get; set; }

        [JsonProperty("Parameters")]
        public List<ParameterValueJsonDataV1> ParameterValues { get; set; } = [];

        [JsonProperty("Children")]
        public List<StepJsonDataV1> Children { get; set; } = [];

        //Interface accessors
        IEnumerable<IImportableStep> IImportableStep.Children => Children;
        IEnumerable<IImportablePValue> IImportableStep.ParameterValues => ParameterValues;

        public StepJsonDataV1() { }

        /// <summary>
        /// Builds the export form of a stored step and its subtree; the step's method, parameter
        /// values with their rows and tables, state and children must be loaded.
        /// </summary>
        public StepJsonDataV1(Step step)
        {
            ArgumentNullException.ThrowIfNull(step);

            Name = step.Name;
            Position = step.Position;
            Enabled = step.IsEnabled;
            Timeout = step.Timeout;
            MaxAttempts = step.MaxAttempts;
            DiscardGroupOnFail = step.DiscardGroupOnFail;
            RunUntilPassed = step.RunUntilPassed;
            UseChildrenResult = step.UseChildrenResult;
            ReportResults = step.ReportResults;
            ExecChildrenCond = step.ExecChildrenCond;
            MethodName = step.Method?.Name;
            StateName = step.State?.Name;
            ParameterValues = step.ParameterValues.Select(p => new ParameterValueJsonDataV1(p)).ToList();
            Children = step.Children.Where(s => !s.IsDeleted).OrderBy(s => s.Position).Select(s => new StepJsonDataV1(s)).ToList();
        }
    }
}
