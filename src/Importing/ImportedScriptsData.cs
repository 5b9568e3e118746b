/*
 * Holds the results of importing several scripts, together with the methods, data tables, states
 * and per-item result sets they share. Each ImportedScriptData built from it pairs one entry of
 * ScriptResults with these same collection and dictionary instances, so a change made through one
 * view is visible in every other.
 */
using GALMEZA.CommonModels.Importing;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing.Interfaces;

namespace GALMEZA.TestExecutive.Importing;

public class ImportedScriptsData
{
    public required ICollection<Method> Methods { get; init; }
    public required ICollection<DataTable> DataTables { get; init; }
    public required ICollection<Script> States { get; init; }
    public required IList<ScriptImportResult> ScriptResults { get; init; }
    public required Dictionary<Method, HashSet<ITEImportResult<Method>>> MethodResultsDic { get; init; }
    public required Dictionary<DataTable, HashSet<ITEImportResult<DataTable>>> DataTableResultsDic { get; init; }
    public required Dictionary<Script, HashSet<ITEImportResult<Script>>> StateResultsDic { get; init; }

    /// <summary>
    /// Lazily yields one new view per script result, in list order. Enumerating twice builds new
    /// view objects each time.
    /// </summary>
    public IEnumerable<ImportedScriptData> ToImportedScriptDataList()
    {
        foreach (var scriptResult in ScriptResults)
        {
            yield return GetSingleScriptData(scriptResult);
        }
    }

    /// <summary>
    /// Uses only the first script result and ignores the rest. Throws InvalidOperationException
    /// when the list is null or empty.
    /// </summary>
    public ImportedScriptData ToImportedScriptData()
    {
        if (ScriptResults == null || !ScriptResults.Any())
        {
            throw new InvalidOperationException("Script result list is empty.");
        }
        return GetSingleScriptData(ScriptResults.First());
    }

    /// <summary>
    /// Copies nothing: the view keeps references to this object's collections and dictionaries.
    /// </summary>
    private ImportedScriptData GetSingleScriptData(ScriptImportResult scriptResult)
    {
        return new()
        {
            ScriptResult = scriptResult,
            DataTables = DataTables,
            Methods = Methods,
            States = States,
            MethodResultsDic = MethodResultsDic,
            DataTableResultsDic = DataTableResultsDic,
            StateResultsDic = StateResultsDic
        };
    }
}
