/*
 * Reads a version 0 script file, in which steps, methods, parameters, data rows and states point
 * at each other by numeric file ids, and turns it into an importable script bundle that refers to
 * them by name. ToImportableItem first builds id-to-name maps from the methods, tables, states and
 * state relations. It then converts each requested script and each state into a tree of parsed
 * steps rooted at its single main step. Derived containers choose which scripts are converted
 * through GetRequestedScripts. A missing id or a step tree without exactly one main step stops the
 * conversion with an InvalidOperationException.
 */
using System.Collections.Generic;
using GALMEZA.TestExecutive.Importing.Interfaces;
using Newtonsoft.Json;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class ScriptJsonContainerV0 : JsonContainerBase<BasicScriptJsonDataV0, IImportableIndependentScript>
    {
        [JsonProperty("script")] public override BasicScriptJsonDataV0 ParsedItem { get; set; }
        /// <summary>
        /// The states of the file are converted as states, and they also supply the names that
        /// steps are linked to.
        /// </summary>
        [JsonProperty("aux_scripts")] public List<BasicScriptJsonDataV0> States { get; set; }
        [JsonProperty("methods")] public List<MethodJsonContainerV0> Methods { get; set; }
        [JsonProperty("data_tables")] public List<DataTableJsonContainerV0> DataTables { get; set; }
        /// <summary>
        /// Each relation links a step file id to a state file id.
        /// </summary>
        [JsonProperty("state_relations")] public List<StateMapperJsonDataV0> StepStateMappers { get; set; }

        /// <summary>
        /// The scripts the file is imported for.
        /// </summary>
        protected virtual IEnumerable<BasicScriptJsonDataV0> GetRequestedScripts() => [ParsedItem];

        /// <summary>
        /// Builds the importable content with the requested scripts imported as scripts.
        /// </summary>
        public override IImportableIndependentScript ToImportableItem() => ToImportableItem(false);

        /// <summary>
        /// Builds the importable content, turning the file ids that link steps, methods, parameters,
        /// table rows and states into their names.
        /// </summary>
        /// <param name="areStates">Whether the requested scripts are imported as states.</param>
        public IImportableIndependentScript ToImportableItem(bool areStates)
        {
            var methods = new List<IImportableMethod>();
            var methodNameById = new Dictionary<int, string>();
            var parameterNameById = new Dictionary<int, string>();
            foreach (var methodContainer in Methods ?? [])
            {
                // The container's own conversion numbers the parameter positions first. The cast
                // relies on the container returning its MethodJsonDataV0.
                var method = (MethodJsonDataV0)methodContainer.ToImportableItem();
                // The indexer overwrites, so a repeated method or parameter id keeps the last one
                // read.
                methodNameById[method.FileId] = method.Name;
                foreach (var parameter in method.Parameters)
                {
                    parameterNameById[parameter.FileId] = parameter.Name;
                }
                methods.Add(method);
            }

            var tables = new List<IImportableDataTable>();
            var rowByDataId = new Dictionary<int, (string TableName, string Key)>();
            foreach (var tableContainer in DataTables ?? [])
            {
                var table = tableContainer.ToImportableItem();
                // Each data id of the table is mapped to its table name and row key, so a
                // parameter value can name both.
                foreach (var (dataId, key) in tableContainer.GetKeyByDataId())
                {
                    rowByDataId[dataId] = (table.Name, key);
                }
                tables.Add(table);
            }

            // ToDictionary throws when two states share a file id, and the next line throws
            // likewise when two relations share a step id.
            var stateNameById = (States ?? []).ToDictionary(s => s.FileId, s => s.Name);
            // Each relation's state id must name a state of the file, or GetValue throws.
            var stateNameByStepId = (StepStateMappers ?? []).ToDictionary(m => m.StepId, m => GetValue(stateNameById, m.StateId, "state"));

            IImportableScript ToScript(BasicScriptJsonDataV0 script, bool isState)
            {
                var steps = script.Steps ?? [];
                var roots = steps.Where(s => s.FileStepIdParent == null).ToList();
                // Steps without a parent are main steps. Having none, or several such as two
                // top-level steps, stops the import.
                if (roots.Count != 1)
                {
                    throw new InvalidOperationException($"Script '{script.Name}' must have exactly one main step.");
                }
                // A lookup returns an empty sequence for an id with no children, so leaf steps
                // need no special case. A step whose parent id matches no step is never reached.
                var childrenByParentId = steps.Where(s => s.FileStepIdParent != null).ToLookup(s => s.FileStepIdParent.Value);

                // ToStep is recursive: each step builds its children, ordered by Position, before
                // adding its own parameter values.
                ParsedStepJsonDataV0 ToStep(StepJsonDataV0 step)
                {
                    var parsedStep = new ParsedStepJsonDataV0
                    {
                        Name = step.Name,
                        Position = step.Position,
                        Enabled = step.IsEnabled,
                        Timeout = step.Timeout,
                        MaxAttempts = step.MaxAttempts,
                        DiscardGroupOnFail = step.DiscardGroupOnFail,
                        RunUntilPassed = step.RunContinuously,
                        UseChildrenResult = step.UseSubstepsResult,
                        ReportResults = step.ReportResults,
                        ExecuteSubsteps = step.ExecuteSubsteps,
                        ExecuteSubstepsCondition = step.ExecuteSubstepsCond,
                        MethodName = step.FileMethodId == null ? null : GetValue(methodNameById, step.FileMethodId.Value, "method"),
                        StateName = stateNameByStepId.GetValueOrDefault(step.FileId, step.StateName),
                        Children = childrenByParentId[step.FileId].OrderBy(s => s.Position).Select(ToStep).ToList(),
                    };
                    foreach (var value in step.ParameterValues ?? [])
                    {
                        // A value with no data id gets the default tuple, which leaves
                        // DataTableName and DataTableKey null. A data id that matches no known row
                        // throws.
                        var row = value.FileDataId == null ? default : GetValue(rowByDataId, value.FileDataId.Value, "data");
                        parsedStep.ParameterValues.Add(new ParsedParameterValueJsonDataV0
                        {
                            MethodParamName = GetValue(parameterNameById, value.FileMethodParameterId, "method parameter"),
                            RawValue = value.RawValue,
                            DataTableName = row.TableName,
                            DataTableKey = row.Key,
                            ExplicitIsUserVisible = value.IsUserChangeable,
                        });
                    }
                    return parsedStep;
                }

                return new SingleJsonScriptDataV0 { Name = script.Name, IsState = isState, MainStep = ToStep(roots[0]) };
            }

            // Requested scripts take the areStates flag, while the file's states are always
            // converted as states. The bundle takes the first requested script's name, or null
            // when no script is requested.
            var scripts = GetRequestedScripts().Select(s => ToScript(s, areStates)).ToList();
            return new ParsedScriptJsonDataV0
            {
                Name = scripts.FirstOrDefault()?.Name,
                Scripts = scripts,
                States = (States ?? []).Select(s => ToScript(s, true)).ToList(),
                Methods = methods,
                Tables = tables,
            };
        }

        /// <summary>
        /// Looks an id up in one of the maps and names the kind of item in the error when the file
        /// lacks that id.
        /// </summary>
        private static TValue GetValue<TValue>(Dictionary<int, TValue> dic, int fileId, string kind)
        {
            return dic.TryGetValue(fileId, out var value)
                ? value
                : throw new InvalidOperationException($"The file has no {kind} with id {fileId}.");
        }
    }

    /// <summary>
    /// A version 0 file holding several scripts under "scripts", with the same methods, tables and
    /// states as a single-script file.
    /// </summary>
    public class MultiScriptJsonContainerV0 : ScriptJsonContainerV0
    {
        /// <summary>
        /// The scripts of the file.
        /// </summary>
        [JsonProperty("scripts")] public List<BasicScriptJsonDataV0> Scripts { get; set; }

        /// <summary>
        /// Every script of the file is requested.
        /// </summary>
        protected override IEnumerable<BasicScriptJsonDataV0> GetRequestedScripts() => Scripts ?? [];
    }
}
