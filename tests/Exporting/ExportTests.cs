/*
 * Round-trips methods, data tables, scripts and states through the version 1 exporters. Each test
 * imports fixtures into one database, exports them to files, imports those files into a fresh
 * database and compares text summaries of both. Parameters, Rows and Tree build the summaries, so
 * one string equality covers a whole method, table or step tree, and Out names output paths next
 * to the fixtures. The last two tests check that an unknown name or a cancelled token leaves no
 * file behind.
 */
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Services;
using GALMEZA.TestExecutive.Exporting;
using GALMEZA.TestExecutive.Importing;
using GALMEZA.TestExecutive.Importing.Models;
using GALMEZA.TestExecutive.UnitTests.Importing;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Exporting;

public class ExportTests : ImportTestFiles
{
    /// <summary>
    /// Limit has no minimum or maximum, so its summary ends in two empty fields, as in
    /// "Limit:Double:True:2.5::".
    /// </summary>
    private const string MethodV1 = """
        {
        "Method": { "Name": "Measure", "Parameters": [
            { "Name": "Channel", "DataType": "Int", "IsOptional": false, "DefaultValue": "1", "MinValue": "0", "MaxValue": "8", "Position": 0 },
            { "Name": "Limit", "DataType": "Double", "IsOptional": true, "DefaultValue": "2.5", "Position": 1 } ] },
        "Version": 1
        }
        """;

    /// <summary>
    /// K2 lists Max before Min, but the summaries order cells by column position, so the round trip
    /// must keep the columns' order rather than the JSON's.
    /// </summary>
    private const string TableV1 = """
        {
        "Table": { "Name": "Limits", "Columns": [ { "Name": "Min", "DataType": "Double", "Position": 0 }, { "Name": "Max", "DataType": "Double", "Position": 1 } ],
            "Rows": [ { "Key": "K1", "Values": { "Min": "1.5", "Max": "3" } }, { "Key": "K2", "Values": { "Max": "9", "Min": "0" } } ] },
        "Version": 1
        }
        """;

    // Script Pump: Main > Measure (a literal value and one from table Limits), Enter (calls the state Ready).
    private const string ScriptV0 = """
        {
        "script": { "id": 1, "name": "Pump", "model_Steps": [ { "id": 1, "name": "Main", "is_enabled": true },
            { "id": 2, "step_id_parent": 1, "method_id": 7, "name": "Measure", "is_enabled": true, "max_attempts": 2,
              "stepParameters": [ { "method_parameter_id": 1, "value": "3", "is_user_changeable": true }, { "method_parameter_id": 2, "data_id": 101 } ] },
            { "id": 3, "step_id_parent": 1, "name": "Enter", "position": 1, "is_enabled": true } ] },
        "aux_scripts": [ { "id": 5, "name": "Ready", "model_Steps": [ { "id": 9, "name": "Main", "is_enabled": true },
            { "id": 10, "step_id_parent": 9, "method_id": 7, "name": "M2", "is_enabled": true, "stepParameters": [ { "method_parameter_id": 1, "value": "5" } ] } ] } ],
        "methods": [ { "method": { "id": 7, "name": "Measure", "Method_Parameters": [ { "id": 1, "name": "Channel", "data_type": "Int" }, { "id": 2, "name": "Limit", "data_type": "Double" } ] } } ],
        "data_tables": [
            { "data_table": { "id": 100, "name": "Limits", "columns": [ { "id": 100, "name": "Key" }, { "id": 102, "name": "V", "data_type": "Double" } ] },
              "table_content": [ { "row_content": [ { "column_id": 100, "data_id": 101, "data_content": { "value": "K1" } }, { "column_id": 102, "data_id": 103, "data_content": { "value": "4" } } ] } ] },
            { "data_table": { "id": 200, "name": "ModelParameters", "columns": [ { "id": 200, "name": "Key" }, { "id": 202, "name": "V", "data_type": "Double" } ] },
              "table_content": [ { "row_content": [ { "column_id": 200, "data_id": 201, "data_content": { "value": "Pump" } }, { "column_id": 202, "data_id": 203, "data_content": { "value": "7" } } ] } ] } ],
        "state_relations": [ { "step_id": 3, "model_id": 5 } ]
        }
        """;

    /// <summary>
    /// Writes an empty .keep file only to learn the fixtures' folder; the named output file is not
    /// created here, so tests can check whether an export wrote it.
    /// </summary>
    private string Out(string name) => Path.Combine(Path.GetDirectoryName(Write(".keep", ""))!, name);

    /// <summary>
    /// Summarises each parameter as name:type:optional:default:min:max in position order, after
    /// loading the parameters; a missing bound prints as nothing.
    /// </summary>
    private static string Parameters(TEDatabaseService db, string name)
    {
        var method = db.Methods.Single(m => m.Name == name);
        db.LoadMethodParameters(method);
        return string.Join(" ", method.Parameters.OrderBy(p => p.Position)
            .Select(p => $"{p.Name}:{p.DataType}:{p.IsOptional}:{p.DefaultValue}:{p.MinValue}:{p.MaxValue}"));
    }

    /// <summary>
    /// Summarises each row as key=column:value pairs, with rows ordered by key and cells by column
    /// position, for example "K1=Min:1.5,Max:3".
    /// </summary>
    private static string Rows(TEDatabaseService db, string name)
    {
        var table = db.DataTables.Single(t => t.Name == name);
        db.LoadKeysRowValues(table);
        return string.Join(" ", table.GetDataKeys().OrderBy(k => k.Value)
            .Select(k => k.Value + "=" + string.Join(",", k.RowValues.OrderBy(c => c.Column.Position).Select(c => $"{c.Column.Name}:{c.Value}"))));
    }

    /// <summary>
    /// Prefixes the script's IsState flag, then writes each flattened step as parent&gt;name[max
    /// attempts] with its method and state names and its parameter values by name, each either a
    /// literal or table/key.
    /// </summary>
    private static string Tree(TEDatabaseService db, string name)
    {
        var script = db.Scripts.Single(s => s.Name == name);
        db.LoadAllScriptCurrentData(script);
        return $"{script.IsState}:" + string.Join(" ", script.Flatten().Select(s => $"{s.Parent?.Name}>{s.Name}[{s.MaxAttempts}]{s.Method?.Name}{s.State?.Name}"
            + string.Concat(s.ParameterValues.OrderBy(p => p.MethodParameter.Name)
                .Select(p => $" {p.MethodParameter.Name}={(p.Data == null ? p.Value : p.Data.DataTable.Name + "/" + p.Data.Value)}"))));
    }

    [Fact]
    public void MethodsAndTablesExportedByNameImportBackTheSame()
    {
        var (method, table) = (Out("m.json"), Out("t.json"));
        using (var source = OpenDb("source.db"))
        {
            ImportUtilities.ImportMethod(Write("in-m.json", MethodV1), source);
            ImportUtilities.ImportDataTable(Write("in-t.json", TableV1), source);
            ExportUtilitesV1.ExportMethod(new ExportableItemNameData("Measure", method), source);
            // The false argument is the parallel flag that the last test varies.
            ExportUtilitesV1.ExportDataTables([new("Limits", table)], source, new ExportingOptions(false));
        }
        // Enums are written by name and null members are left out, as the exporter's serializer says.
        Assert.Contains("\"DataType\": \"Double\"", File.ReadAllText(method));
        Assert.DoesNotContain("null", File.ReadAllText(method));

        using var copy = OpenDb("copy.db");
        ImportUtilities.ImportMethod(method, copy);
        ImportUtilities.ImportDataTable(table, copy);
        // Channel keeps its 0 to 8 bounds, while Limit, which had none, keeps empty bounds.
        Assert.Equal("Channel:Int:False:1:0:8 Limit:Double:True:2.5::", Parameters(copy, "Measure"));
        Assert.Equal("K1=Min:1.5,Max:3 K2=Min:0,Max:9", Rows(copy, "Limits"));
    }

    [Fact]
    public void AScriptAndAStateExportedInParallelImportBackWithTheSameStepTree()
    {
        var (script, state) = (Out("pump.json"), Out("ready.json"));
        string pump, ready;
        using (var source = OpenDb("source.db"))
        {
            ImportUtilities.ImportScript(Write("in.json", ScriptV0), source);
            // Both items go out in one parallel call, with Ready marked as a state, and the source
            // summaries are taken before the database is closed.
            ExportUtilitesV1.ExportScripts([new("Pump", script), new("Ready", state, isState: true)], source, new ExportingOptions(true));
            (pump, ready) = (Tree(source, "Pump"), Tree(source, "Ready"));
        }
        // Traced from ScriptV0: the root has no parent, Measure keeps max_attempts 2 and Channel's
        // literal 3, Limit's data_id 101 is key K1 of Limits, and Enter gets state Ready from the
        // state_relations entry for step 3.
        Assert.Equal("False:>Main[0] Main>Measure[2]Measure Channel=3 Limit=Limits/K1 Main>Enter[0]Ready", pump);

        using (var copy = OpenDb("copy.db"))
        {
            ImportUtilities.ImportScript(script, copy);
            // Only the script file is imported here, yet the copy must also hold Ready and the
            // Limits row K1 with V 4.
            Assert.Equal((pump, ready, "K1=V:4"), (Tree(copy, "Pump"), Tree(copy, "Ready"), Rows(copy, "Limits")));
        }
        using var stateCopy = OpenDb("state.db");
        // The state file alone, through the INI-or-JSON import, must rebuild the same Ready tree.
        ImportUtilities.ImportIniOrJson(state, stateCopy);
        Assert.Equal(ready, Tree(stateCopy, "Ready"));
    }

    [Fact]
    public void AScriptAndAStateImportedFromIniExportAndImportBack()
    {
        var file = Out("init.json");
        string init;
        using (var source = OpenDb("source.db"))
        {
            ImportUtilities.ImportMethod(Write("in-m.json", MethodV1), source);
            // State Init has one step, Enter, which calls Measure with Channel 1.
            ImportUtilities.ImportIniOrJson(Write("s.ini", "[State]\nName=Init\n[Main]\n[Main/Enter]\nMethod=Measure\nParam.Channel=1\n"), source);
            // Script Run's step Go calls Measure and enters state Init.
            ImportUtilities.ImportIniOrJson(Write("t.ini", "[Script]\nName=Run\n[Main]\n[Main/Go]\nMethod=Measure\nState=Init\n"), source);
            ExportUtilitesV1.ExportScript(new ScriptExportableItemNameData("Run", file), source);
            init = Tree(source, "Init") + Tree(source, "Run");
        }

        using var copy = OpenDb("copy.db");
        // Only Run was exported, yet both trees must match, so the exported file brings Init
        // along.
        ImportUtilities.ImportIniOrJson(file, copy);
        Assert.Equal(init, Tree(copy, "Init") + Tree(copy, "Run"));
    }

    [Fact]
    public void AnUnknownNameIsReportedAndNothingIsWritten()
    {
        var files = new[] { Out("a.json"), Out("b.json"), Out("c.json") };
        using var db = OpenDb();
        ImportUtilities.ImportScript(Write("in.json", ScriptV0), db);

        // Measure exists and Nope does not, and the exception message must name Nope.
        var error = Assert.Throws<InvalidOperationException>(() =>
            ExportUtilitesV1.ExportMethods([new("Measure", files[0]), new("Nope", files[1])], db));
        Assert.Contains("'Nope'", error.Message);
        // The name must match exactly, and a script is not found among the states.
        Assert.Throws<InvalidOperationException>(() => ExportUtilitesV1.ExportScript(new ScriptExportableItemNameData("pump", files[2]), db));
        Assert.Throws<InvalidOperationException>(() => ExportUtilitesV1.ExportScript(new ScriptExportableItemNameData("Pump", files[2], isState: true), db));
        // Even the file for the known Measure is absent, so every name is checked before any file
        // is written.
        Assert.All(files, f => Assert.False(File.Exists(f)));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ACancelledExportWritesNoFile(bool parallel)
    {
        using var cancellation = new CancellationTokenSource();
        // The token is cancelled before any work starts, in both parallel and sequential mode.
        cancellation.Cancel();
        var options = new ExportingOptions(parallel, cancellationToken: cancellation.Token);
        var files = new[] { Out("a.json"), Out("b.json") };
        using var db = OpenDb();
        ImportUtilities.ImportMethod(Write("in-m.json", MethodV1), db);
        var method = db.Methods.Single();
        db.LoadMethodParameters(method);

        // The exporter class and the by-name utility each get the cancelled options, and neither
        // may write a file.
        new JsonMethodExporterV1(files.Select(f => new ExportableItemData<Method>(method, f)), options).DoExport();
        ExportUtilitesV1.ExportMethods(files.Select(f => new ExportableItemNameData("Measure", f)), db, options);

        Assert.All(files, f => Assert.False(File.Exists(f)));
    }
}
