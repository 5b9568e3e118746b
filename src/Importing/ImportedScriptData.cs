/*
 * Bundles one script's import result with the imported methods, data tables and states, plus a set
 * of import results for each of those items.
 */
using GALMEZA.CommonModels.Importing;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing;

public class ImportedScriptData()
{
    /// <summary>
    /// Reads through ScriptResult: if it is null, Result is ImportResult's default value and Script
    /// is null.
    /// </summary>
    public ImportResult Result { get => ScriptResult?.Result ?? default; }
    public Script? Script { get => ScriptResult?.Script; }
    public required ScriptImportResult ScriptResult { get; init; }
    public required ICollection<Method> Methods { get; init; }
    public required ICollection<DataTable> DataTables { get; init; }
    public required ICollection<Script> States { get; init; }
    public required Dictionary<Method, HashSet<ITEImportResult<Method>>> MethodResultsDic { get; init; }
    public required Dictionary<DataTable, HashSet<ITEImportResult<DataTable>>> DataTableResultsDic { get; init; }
    public required Dictionary<Script, HashSet<ITEImportResult<Script>>> StateResultsDic { get; init; }

}
