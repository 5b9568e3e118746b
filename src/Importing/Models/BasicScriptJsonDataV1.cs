using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;
using Newtonsoft.Json;
using System;

namespace GALMEZA.TestExecutive.Importing.Models
{
    /// <summary>
    /// A BasicScript json data class to capture the basic info about a script
    /// </summary>
    /// <seealso cref="JsonImportableItemBase" />
    /// <seealso cref="IImportableScript" />
    public class BasicScriptJsonDataV1 : JsonImportableItemBase, IImportableScript, IJsonContainerItem
    {
        /// <summary>
        /// Gets or sets the filepath the script was exported from
        /// </summary>
        /// <value>
        /// The filepath.
        /// </value>
        [JsonIgnore]
        public override string Filepath { get; set; }

        /// <summary>
        /// Gets or sets the version of the script. Can be null!
        /// </summary>
        /// <value>
        /// The file version.
        /// </value>
        [JsonIgnore]
        public override int? FileVersion { get; set; }

        /// <summary>
        /// Gets or sets the name of the script
        /// </summary>
        /// <value>
        /// The name of the script.
        /// </value>
        [JsonProperty("Name")]
        public override string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IImportableScript"/> is a state. If this is false, it is a sequence
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a state; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("IsState")]
        public bool IsState { get; set; }

        /// <summary>
        /// Gets the main step of the script as an importable step
        /// </summary>
        /// <value>
        /// The importable main step.
        /// </value>
        [JsonIgnore]
        IImportableStep IImportableScript.MainStep => MainStep;

        /// <summary>
        /// Gets or sets the main step of the script
        /// </summary>
        /// <value>
        /// The main step.
        /// </value>
        [JsonProperty("Main")]
        public StepJsonDataV1 MainStep { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicScriptJsonDataV1"/> class.
        /// </summary>
        public BasicScriptJsonDataV1() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicScriptJsonDataV1" /> class.
        /// </summary>
        /// <param name="script">The script.</param>
        public BasicScriptJsonDataV1(Script script)
        {
            // The script must not be null; every property below is read from it.
            if (script == null)
                throw new ArgumentNullException(nameof(script));

            //Set props
            Name = script.Name;
            // A false value here means the script is written out as a sequence, since the file has
            // no separate flag for that.
            IsState = script.IsState;

            //Get the root step from the script
            var rootStep = script.GetRootStep();
            // A script without a root step cannot be exported, because the "Main" entry is the
            // only place its steps are written; failing here stops a file that would import as an
            // empty script.
            if (rootStep == null)
                throw new InvalidOperationException($"Could not get root step from script '{script.Name}'.");

            //Create the root step data
            MainStep = new StepJsonDataV1(rootStep);
        }
    }
}
