using GALMEZA.TestExecutive.Importing.Interfaces;
using GALMEZA.TestExecutive.Importing.Utilities;
using IniParser.Model;

namespace GALMEZA.TestExecutive.Importing.Models.Scripts
{
    /// <summary>
    /// Reads a script or state from an INI file. The first section, [Script] or [State], holds Name
    /// and Version; every further section is a step named by its path from the main step, such as
    /// [Main] and [Main/Measure], in file order, a parent before its children. A step section may
    /// hold Method, State, Enabled, Timeout, MaxAttempts, ReportResults, DiscardGroupOnFail,
    /// RunUntilPassed, UseChildrenResult, ExecuteSubsteps and ExecuteSubstepsCondition (booleans as
    /// 0/1), a literal parameter value as Param.&lt;parameter&gt;=&lt;value&gt; and a table row value as
    /// Data.&lt;parameter&gt;=&lt;table&gt;,&lt;key&gt;. Methods, states and tables are referred to by name.
    /// </summary>
    public class ScriptIniDataParser : IniDataParserBase
    {
        /// <summary>
        /// The name of the first section of a script file.
        /// </summary>
        public const string ScriptSectionName = "Script";

        /// <summary>
        /// The name of the first section of a state file.
        /// </summary>
        public const string StateSectionName = "State";

        private const char StepPathSeparator = '/';
        private const string ParamKeyPrefix = "Param.";
        private const string DataKeyPrefix = "Data.";

        private readonly string _explicitName;
        private readonly bool _isState;

        /// <summary>
        /// The script read by <see cref="Parse"/>.
        /// </summary>
        public ScriptIniData ParsedItem { get; private set; }

        /// <summary>
        /// Whether a file whose first section has this name holds a script.
        /// </summary>
        public static bool HasValidScriptContent(string sectionName) =>
            string.Equals(sectionName, ScriptSectionName, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Whether a file whose first section has this name holds a state.
        /// </summary>
        public static bool HasValidStateContent(string sectionName) =>
            string.Equals(sectionName, StateSectionName, StringComparison.OrdinalIgnoreCase);

        public ScriptIniDataParser(string filepath, bool isState, string explicitName = null) : base(filepath)
        {
            _isState = isState;
            _explicitName = explicitName;
        }

        /// <summary>
        /// Reads the file into <see cref="ParsedItem"/>.
        /// </summary>
        public void Parse()
        {
            var sections = GetSections(s => HasValidScriptContent(s) || HasValidStateContent(s),
                _isState ? StateSectionName : ScriptSectionName);
            var scriptKeys = sections[0].Keys;
            var script = new ScriptIniData(
                _explicitName ?? TEParseUtilities.GetOldModelImportedParsedValue<string>(scriptKeys[NameKey]),
                Filepath, _isState)
            {
                FileVersion = TEParseUtilities.GetOldModelImportedParsedValue(scriptKeys[VersionKey], 0, false),
            };

            var stepsByPath = new Dictionary<string, StepIniData>();
            foreach (var section in sections.Skip(1))
            {
                var path = section.SectionName;
                var separatorIdx = path.LastIndexOf(StepPathSeparator);
                var step = ParseStep(script, path.Substring(separatorIdx + 1), path, section.Keys);
                if (separatorIdx < 0)
                {
                    if (script.MainStep != null) throw new InvalidOperationException($"File with path '{Filepath}' has more than one main step.");
                    script.MainStep = step;
                }
                else
                {
                    var parentPath = path.Substring(0, separatorIdx);
                    if (!stepsByPath.TryGetValue(parentPath, out var parent))
                    {
                        throw new InvalidOperationException($"Step '{path}' comes before its parent step in file with path '{Filepath}'.");
                    }
                    step.Position = parent.Children.Count;
                    parent.Children.Add(step);
                }
                stepsByPath.Add(path, step);
            }

            ParsedItem = script.MainStep != null
                ? script
                : throw new InvalidOperationException($"File with path '{Filepath}' has no step.");
        }

        private StepIniData ParseStep(ScriptIniData script, string name, string path, KeyDataCollection keys)
        {
            var step = new StepIniData(name, path);
            step.MethodName = keys["Method"] ?? step.MethodName;
            step.StateName = keys["State"] ?? step.StateName;
            step.Enabled = TEParseUtilities.GetOldModelImportedParsedValue(keys["Enabled"], step.Enabled, false);
            step.Timeout = TEParseUtilities.GetOldModelImportedParsedValue(keys["Timeout"], step.Timeout, false);
            step.MaxAttempts = TEParseUtilities.GetOldModelImportedParsedValue(keys["MaxAttempts"], step.MaxAttempts, false);
            step.ReportResults = TEParseUtilities.GetOldModelImportedParsedValue(keys["ReportResults"], step.ReportResults, false);
            step.DiscardGroupOnFail = TEParseUtilities.GetOldModelImportedParsedValue(keys["DiscardGroupOnFail"], step.DiscardGroupOnFail, false);
            step.RunUntilPassed = TEParseUtilities.GetOldModelImportedParsedValue(keys["RunUntilPassed"], step.RunUntilPassed, false);
            step.UseChildrenResult = TEParseUtilities.GetOldModelImportedParsedValue(keys["UseChildrenResult"], step.UseChildrenResult, false);
            step.ExecuteSubsteps = TEParseUtilities.GetOldModelImportedParsedValue(keys["ExecuteSubsteps"], step.ExecuteSubsteps, false);
            step.ExecuteSubstepsCondition = TEParseUtilities.GetOldModelImportedParsedValue(keys["ExecuteSubstepsCondition"], step.ExecuteSubstepsCondition, false);

            if (!string.IsNullOrEmpty(step.MethodName)) script.MethodSet.Add(step.MethodName);
            if (!string.IsNullOrEmpty(step.StateName)) script.StateSet.Add(step.StateName);

            foreach (var key in keys)
            {
                if (key.KeyName.StartsWith(ParamKeyPrefix, StringComparison.Ordinal))
                {
                    step.ParameterValues.Add(new ParameterValueIniData(key.KeyName.Substring(ParamKeyPrefix.Length), key.Value));
                }
                else if (key.KeyName.StartsWith(DataKeyPrefix, StringComparison.Ordinal))
                {
                    var tableAndKey = key.Value?.Split(',', 2) ?? [];
                    if (tableAndKey.Length != 2)
                    {
                        throw new InvalidOperationException($"Value '{key.KeyName}' of step '{path}' must be '<table>,<key>'.");
                    }
                    var (tableName, tableKey) = (tableAndKey[0].Trim(), tableAndKey[1].Trim());
                    step.ParameterValues.Add(new ParameterValueIniData(key.KeyName.Substring(DataKeyPrefix.Length), tableName, tableKey));
                    if (!script.DatatableKeyDic.TryGetValue(tableName, out var tableKeys))
                    {
                        script.DatatableKeyDic[tableName] = tableKeys = [];
                    }
                    tableKeys.Add(tableKey);
                }
            }
            return step;
        }
    }
}
