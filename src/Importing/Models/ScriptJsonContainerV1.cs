using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Models.DataTables;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing.Models
{
    /// <summary>
    /// Version 1 script file: the script under "Script", and beside it everything its steps need,
    /// by name: the states they call ("States"), the methods ("Methods") and the data tables
    /// ("Tables", with the model-parameters table).
    /// </summary>
    public class ScriptJsonContainerV1 : JsonContainerBase<BasicScriptJsonDataV1, IImportableIndependentScript>
    {
        [JsonProperty("Script")]
        public override BasicScriptJsonDataV1 ParsedItem { get; set; }

        [JsonProperty("States")]
        public List<BasicScriptJsonDataV1> States { get; set; } = [];

        [JsonProperty("Methods")]
        public List<MethodJsonDataV1> Methods { get; set; } = [];

        [JsonProperty("Tables")]
        public List<DataTableJsonDataV1> Tables { get; set; } = [];

        [JsonProperty("Version")]
        public override int Version { get; set; } = 1;

        public ScriptJsonContainerV1()
        {
        }

        /// <summary>
        /// Builds the export form of a script, with the states its steps call (and those their
        /// steps call in turn), the methods and the tables their parameter values read, and the
        /// model-parameters table. Everything must be loaded.
        /// </summary>
        public ScriptJsonContainerV1(ScriptExportableDataV1 scriptData)
        {
            ArgumentNullException.ThrowIfNull(scriptData);

            ParsedItem = new BasicScriptJsonDataV1(scriptData.Script);
            var states = new List<Script>();
            var steps = new List<Step>();
            CollectSteps(scriptData.Script, states, steps);

            States = states.Select(s => new BasicScriptJsonDataV1(s)).ToList();
            Methods = steps.Select(s => s.Method).Where(m => m != null).Distinct()
                .Select(m => new MethodJsonDataV1(m)).ToList();
            var tables = steps.SelectMany(s => s.ParameterValues).Select(p => p.Data?.DataTable).Where(t => t != null).ToList();
            if (scriptData.ModelParametersTable != null)
            {
                tables.Add(scriptData.ModelParametersTable);
            }
            Tables = tables.Distinct().Select(t => new DataTableJsonDataV1(t)).ToList();
        }

        /// <summary>
        /// Gathers the steps of a script and of the states it calls, each state once, a called
        /// state before its caller.
        /// </summary>
        private static void CollectSteps(Script script, List<Script> states, List<Step> steps)
        {
            var scriptSteps = script.Steps.Where(s => !s.IsDeleted).ToList();
            foreach (var state in scriptSteps.Select(s => s.State).Where(s => s != null && s != script && !states.Contains(s)).Distinct())
            {
                CollectSteps(state, states, steps);
                states.Add(state);
            }
            steps.AddRange(scriptSteps);
        }

        /// <summary>
        /// Builds the importable content with the requested script imported as a script.
        /// </summary>
        public override IImportableIndependentScript ToImportableItem() => ToImportableItem(false);

        /// <summary>
        /// Builds the importable content.
        /// </summary>
        /// <param name="areStates">Whether the script of the file is imported as a state; a file that holds a
        /// state stays one.</param>
        public IImportableIndependentScript ToImportableItem(bool areStates)
        {
            ParsedItem.IsState |= areStates;
            foreach (var state in States)
            {
                state.IsState = true;
            }
            foreach (var table in Tables)
            {
                table.UpdateFromImportableData();
            }

            return new ParsedScriptJsonDataV0
            {
                Name = ParsedItem.Name,
                Scripts = [ParsedItem],
                States = [.. States],
                Methods = [.. Methods],
                Tables = [.. Tables],
            };
        }
    }
}
