/*
 * Tests script imports from three sources: V0 JSON files carrying their own state, method and
 * tables, a V1 file written by the exporter, and INI files that name items already stored. The
 * string builders produce V0 text with fixed ids, so step parameters, state relations and cell
 * references line up. Describe flattens a stored script into one line, so each assert compares the
 * whole step tree, with its methods, states and parameter values, at once.
 */
using GALMEZA.CommonModels.Importing;
using GALMEZA.TestExecutive.DB.Services;
using GALMEZA.TestExecutive.Exporting;
using GALMEZA.TestExecutive.Importing;
using GALMEZA.TestExecutive.Importing.Models;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Importing;

public class ScriptImportTests : ImportTestFiles
{
    // A V0 file: under `root` the script(s); a state "Ready" that the main step enters; method Measure; the
    // table Limits (row K1, whose cell 101 a value refers to) and the model-parameters table (rows Pump, Fan).
    private static string ScriptV0(string root, string scripts, string channel = "3") => "{\n\"" + root + "\": " + scripts.Replace("CH", channel) + ",\n"
        + "\"aux_scripts\": [{\"id\": 5, \"name\": \"Ready\", \"model_Steps\": [{\"id\": 9, \"name\": \"Main\", \"is_enabled\": true}]}],\n"
        + "\"methods\": [{\"method\": {\"id\": 7, \"name\": \"Measure\", \"Method_Parameters\": [{\"id\": 1, \"name\": \"Channel\", \"data_type\": \"Int\"}, {\"id\": 2, \"name\": \"Limit\", \"data_type\": \"Double\"}]}}],\n"
        + "\"data_tables\": [" + TableV0("Limits", 100, "K1") + ", " + TableV0("ModelParameters", 200, "Pump", "Fan") + "],\n"
        + "\"state_relations\": [{\"step_id\": 1, \"model_id\": 5}, {\"step_id\": 11, \"model_id\": 5}]\n}";

    /// <summary>
    /// The key column reuses the table id and the value column is id + 1. Row i gets cell id + 10*i
    /// for its key and id + 10*i + 1 for its value, which holds i. So Limits at 100 puts K1's value
    /// cell at 101, and ModelParameters at 200 gives Pump 200/201 and Fan 210/211.
    /// </summary>
    private static string TableV0(string name, int id, params string[] keys) =>
        $"{{\"data_table\": {{\"id\": {id}, \"name\": \"{name}\", \"columns\": [{{\"id\": {id}, \"name\": \"Key\"}}, {{\"id\": {id + 1}, \"name\": \"V\", \"data_type\": \"Double\"}}]}}, \"table_content\": ["
        + string.Join(", ", keys.Select((k, i) => $"{{\"row_content\": [{{\"column_id\": {id}, \"data_id\": {id + 10 * i}, \"data_content\": {{\"value\": \"{k}\"}}}}, "
            + $"{{\"column_id\": {id + 1}, \"data_id\": {id + 10 * i + 1}, \"data_content\": {{\"value\": \"{i}\"}}}}]}}")) + "]}";

    /// <summary>
    /// The root step Main has id stepId, which matches a state_relations entry for 1 or 11. Its
    /// child runs method 7 with CH as the channel placeholder and links the Limit parameter to cell
    /// 101.
    /// </summary>
    private static string ScriptData(string name, int stepId) => $"{{\"id\": {stepId}, \"name\": \"{name}\", \"model_Steps\": ["
        + $"{{\"id\": {stepId}, \"name\": \"Main\", \"is_enabled\": true, \"max_attempts\": 1}}, "
        + $"{{\"id\": {stepId + 1}, \"step_id_parent\": {stepId}, \"method_id\": 7, \"name\": \"Measure\", \"is_enabled\": true, \"max_attempts\": 2, "
        + "\"stepParameters\": [{\"method_parameter_id\": 1, \"value\": \"CH\", \"is_user_changeable\": true}, {\"method_parameter_id\": 2, \"data_id\": 101}]}]}";

    /// <summary>
    /// Builds lines such as "Pump: Main[1]Ready Measure[2]Measure Channel=3 Limit=Limits/K1". Each
    /// step shows its name, MaxAttempts, method and state, then its parameter values sorted by
    /// name, with a linked cell printed as table/value.
    /// </summary>
    private static string Describe(TEDatabaseService db, string name)
    {
        var script = db.Scripts.Single(s => s.Name == name);
        // The script's current data is loaded before Flatten reads its steps and parameter values.
        db.LoadAllScriptCurrentData(script);
        return $"{script.Name}{(script.IsState ? "(state)" : "")}: " + string.Join(" ", script.Flatten().Select(s =>
            $"{s.Name}[{s.MaxAttempts}]{s.Method?.Name}{s.State?.Name}" + string.Concat(s.ParameterValues.OrderBy(p => p.MethodParameter.Name)
                .Select(p => $" {p.MethodParameter.Name}={(p.Data == null ? p.Value : p.Data.DataTable.Name + "/" + p.Data.Value)}"))));
    }

    /// <summary>
    /// Key-column values of ModelParameters, which the tests expect to gain a row when a script is
    /// stored under a new name.
    /// </summary>
    private static List<string> ModelKeys(TEDatabaseService db) =>
        db.Data.Where(d => d.DataTable.Name == "ModelParameters" && d.Column.IsKey).Select(d => d.Value).AsEnumerable().Order(StringComparer.Ordinal).ToList();

    [Fact]
    public void ScriptsAreImportedFromJsonV0WithTheirStateMethodTablesAndModelRowRenamedWithTheScript()
    {
        using var db = OpenDb();
        var first = ImportUtilities.ImportScript(Write("p.json", ScriptV0("script", ScriptData("Pump", 1))), db);
        var again = ImportUtilities.ImportScript(Write("p.json", ScriptV0("script", ScriptData("Pump", 1))), db);
        var changed = ImportUtilities.ImportScript(Write("p.json", ScriptV0("script", ScriptData("Pump", 1), channel: "4")), db);
        var batch = ImportUtilities.ImportScripts([Write("p3.json", ScriptV0("script", ScriptData("Pump", 1))),
            Write("m.json", ScriptV0("scripts", "[" + ScriptData("Pump", 1) + ", " + ScriptData("Fan", 11) + "]"))], db);

        Assert.Equal("Pump: Main[1]Ready Measure[2]Measure Channel=3 Limit=Limits/K1", Describe(db, "Pump"));
        Assert.Equal("Ready(state): Main[0]", Describe(db, "Ready"));
        Assert.Equal((ImportResult.Reused, first.ScriptResults[0].Script.Id), (again.ScriptResults[0].Result, again.ScriptResults[0].Script.Id));
        Assert.All(again.MethodResultsDic.Values.SelectMany(r => r).Select(r => r.Result).Concat(again.DataTableResultsDic.Values.SelectMany(r => r).Select(r => r.Result))
            .Concat(again.StateResultsDic.Values.SelectMany(r => r).Select(r => r.Result)), r => Assert.Equal(ImportResult.Reused, r));
        // The Reused results cover the one method, the two tables and the one state, which gives
        // the 4 entries. Channel 4 changes a step, so that import is stored as Pump_2.
        Assert.Equal(4, again.MethodResultsDic.Count + again.DataTableResultsDic.Count + again.StateResultsDic.Count);
        Assert.Equal(("Pump_2", ImportResult.Renamed), (changed.ScriptResults[0].Script.Name, changed.ScriptResults[0].Result));
        // The batch holds a single-script file and a file with a scripts array. Both Pumps are
        // Reused, and Fan is Created and tied to Ready through its stepId 11.
        Assert.Equal(new[] { ("Pump", ImportResult.Reused), ("Pump", ImportResult.Reused), ("Fan", ImportResult.Created) },
            batch.ScriptResults.Select(r => (r.Script.Name, r.Result)));
        // Both batch files carry Measure, and the test expects one entry holding two results.
        Assert.Equal(2, batch.MethodResultsDic.Single().Value.Count);
        Assert.Equal("Fan: Main[1]Ready Measure[2]Measure Channel=3 Limit=Limits/K1", Describe(db, "Fan"));
        Assert.Equal(["Fan", "Pump", "Pump_2"], ModelKeys(db));

        // A file holding a table twice is refused, also when the table is stored under another name.
        using var other = OpenDb("other.db");
        ImportUtilities.ImportDataTable(Write("l.ini", "[DataTable]\nName=Limits\n[Columns]\nV=Int\n[K1]\nV=1\n"), other);
        // Puts a second Limits table, with id 300, ahead of the one at 100.
        var twice = ScriptV0("script", ScriptData("Pump", 1)).Replace("\"data_tables\": [", "\"data_tables\": [" + TableV0("Limits", 300, "K9") + ", ");
        Assert.Contains("More than one table", Assert.Throws<InvalidOperationException>(() => ImportUtilities.ImportScript(Write("t.json", twice), other)).Message);
    }

    [Fact]
    public void AScriptExportedAsV1IsImportedAsAStateOrAScript()
    {
        // The file starts empty for the exporter to fill. The using block closes the source
        // database before the fresh one imports.
        var v1 = Write("p1.json", "");
        using (var source = OpenDb("source.db"))
        {
            ImportUtilities.ImportScript(Write("p.json", ScriptV0("script", ScriptData("Pump", 1))), source);
            ExportUtilitesV1.ExportScript(new ScriptExportableItemNameData("Pump", v1), source);
        }

        using var db = OpenDb();
        // With these options the file is stored as a state, as the (state) marker shows.
        // ImportIniOrJson on the same file then gives a Script, which the test expects to be named
        // Pump_2.
        var state = ImportUtilities.ImportScript(v1, db, new ScriptImportingOptions(true, true, false)).ScriptResults.Single();
        var script2 = ImportUtilities.ImportIniOrJson(v1, db);

        Assert.Equal("Pump(state): Main[1]Ready Measure[2]Measure Channel=3 Limit=Limits/K1", Describe(db, state.Script.Name));
        Assert.Equal(ImportableEntityType.Script, script2.Item1);
        Assert.Equal("Pump_2: Main[1]Ready Measure[2]Measure Channel=3 Limit=Limits/K1", Describe(db, "Pump_2"));
        // Only Fan and Pump_2 are expected, so no Pump row is stored with the state.
        Assert.Equal(["Fan", "Pump_2"], ModelKeys(db));
    }

    [Fact]
    public void ScriptsAndStatesAreImportedFromIniReferringToStoredItemsByName()
    {
        using var db = OpenDb();
        // Stores the method Measure, the table Limits and the state Ready, which the INI files
        // refer to by name.
        ImportUtilities.ImportScript(Write("p.json", ScriptV0("script", ScriptData("Pump", 1))), db);
        // Section names are paths from the root step. Method= sets a step's method and Param.X=
        // sets a literal value, while Data.Limit=Limits,K1 names a table and a row key.
        var state = Write("s.ini", "[State]\nName=Init\n[Main]\n[Main/Enter State]\nMethod=Measure\nParam.Channel=1\n[Main/Leave State]\n");
        var script = Write("t.ini", "[Script]\nName=Test\n[Main]\nState=Init\n[Main/Run]\nMethod=Measure\nMaxAttempts=3\nEnabled=0\nParam.Channel=2\nData.Limit=Limits,K1\n");
        var wrong = Write("w.ini", "[Script]\nName=Wrong\n[Main]\nState=Missing\n");

        ImportUtilities.ImportScript(state, db, new ScriptImportingOptions(true, true, false));
        var result = ImportUtilities.ImportScript(script, db).ScriptResults.Single();

        // Steps without MaxAttempts show 1, and Enabled=0 leaves Run disabled. An unknown state
        // name throws with that name in the message.
        Assert.Equal("Init(state): Main[1] Enter State[1]Measure Channel=1 Leave State[1]", Describe(db, "Init"));
        Assert.Equal("Test: Main[1]Init Run[3]Measure Channel=2 Limit=Limits/K1", Describe(db, "Test"));
        Assert.False(result.Script.Flatten().Last().IsEnabled);
        Assert.Contains("Missing", Assert.Throws<InvalidOperationException>(() => ImportUtilities.ImportScript(wrong, db)).Message);
    }
}
