/*
 * Tests the method and data-table importers of ImportUtilities against a fresh SQLite file per
 * test, using INI, V0 JSON and V1 JSON inputs. Each test imports files and then reads the stored
 * rows back, so the asserts check what was persisted as well as the returned ImportResult. Writing
 * a file again under the same name replaces its text, which is how a test presents a changed
 * version of an item it has already imported.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Importing;
using GALMEZA.TestExecutive.Importing;
using GALMEZA.TestExecutive.Importing.Models;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Importing;

public class MethodAndTableImportTests : ImportTestFiles
{
    /// <summary>
    /// Two parameter sections follow the [Method] section, and the tests expect their order to give
    /// positions 0 and 1, with Channel required and Limit optional.
    /// </summary>
    private const string MethodIni = "[Method]\nName=Measure\n[Channel]\nDataType=Int\nIsOptional=0\nDefaultValue=1\n[Limit]\nDataType=Double\nIsOptional=1\n";

    [Fact]
    public void MethodsAreImportedFromIniAndJsonOfBothVersions()
    {
        using var db = OpenDb();
        var ini = ImportUtilities.ImportMethod(Write("m.ini", MethodIni), db);
        // V0 uses lower-case snake_case keys and a string data type. V1 uses Pascal-case keys, a
        // numeric DataType and a Version field, and the test expects 1 to map to DataType.Int.
        var v0 = ImportUtilities.ImportMethod(Write("m0.json",
            "{\n\"method\": {\"id\": 7, \"name\": \"Relay\", \"Method_Parameters\": [{\"id\": 1, \"name\": \"On\", \"data_type\": \"Bool\", \"is_optional\": true}]}\n}"), db);
        var v1 = ImportUtilities.ImportMethod(Write("m1.json",
            "{\n\"Method\": {\"Name\": \"Wait\", \"Parameters\": [{\"Name\": \"Ms\", \"DataType\": 1, \"MaxValue\": \"9\", \"Position\": 0}]},\n\"Version\": 1\n}"), db);

        Assert.All(new[] { ini, v0, v1 }, r => Assert.Equal(ImportResult.Created, r.Result));
        var methods = db.Methods.Include(m => m.Parameters).AsNoTracking().ToDictionary(m => m.Name);
        Assert.Equal(new[] { ("Channel", DataType.Int, false, 0), ("Limit", DataType.Double, true, 1) },
            methods["Measure"].Parameters.OrderBy(p => p.Position).Select(p => (p.Name, p.DataType, p.IsOptional, p.Position)));
        Assert.Equal((DataType.Bool, true), (methods["Relay"].Parameters.Single().DataType, methods["Relay"].Parameters.Single().IsOptional));
        Assert.Equal((DataType.Int, "9"), (methods["Wait"].Parameters.Single().DataType, methods["Wait"].Parameters.Single().MaxValue));
    }

    [Fact]
    public void AMethodFileImportedTwiceIsReusedAnAddedParameterMergesAChangedOneIsRenamed()
    {
        using var db = OpenDb();
        // Identical text is Reused with the same Id. A new [Range] section is Merged into that
        // method, leaving 3 parameters. Changing Channel from Int to Double stores a new method
        // named Measure_2.
        var first = ImportUtilities.ImportMethod(Write("m.ini", MethodIni), db);
        var again = ImportUtilities.ImportMethod(Write("m.ini", MethodIni), db);
        var added = ImportUtilities.ImportMethod(Write("m.ini", MethodIni + "[Range]\nDataType=String\n"), db);
        var changed = ImportUtilities.ImportMethod(Write("m.ini", MethodIni.Replace("DataType=Int", "DataType=Double")), db);

        Assert.Equal((ImportResult.Reused, first.ResultObj.Id), (again.Result, again.ResultObj.Id));
        Assert.Equal((ImportResult.Merged, first.ResultObj.Id), (added.Result, added.ResultObj.Id));
        Assert.Equal(3, db.MethodParameters.Count(p => p.MethodId == first.ResultObj.Id));
        Assert.Equal((ImportResult.Renamed, "Measure_2"), (changed.Result, changed.ResultObj.Name));
    }

    [Fact]
    public void DataTablesAreImportedFromIniAndJsonOfBothVersionsWithOnlyTheRequestedKeysRenamed()
    {
        using var db = OpenDb();
        var ini = Write("t.ini", "[DataTable]\nName=Limits\n[Columns]\nMin=Double\nMax=Double\n[K1]\nMin=1\nMax=2\n[K2]\nMax=4\nMin=3\n");
        // Only K2 and K3 are requested, so K1 is skipped and K2 is stored under the desired name
        // K9. The missing K3 is created with every cell set to 0.
        ImportUtilities.ImportDataTable(new DtImportParams(ini) { RequestedKeys = ["K2", "K3"], CreateMissingRequestedKeys = true, DesiredKeyNameDic = new() { ["K2"] = "K9" } }, db);
        ImportUtilities.ImportDataTable(Write("t0.json", "{\n\"data_table\": {\"id\": 1, \"name\": \"Gains\", \"columns\": [{\"id\": 10, \"name\": \"Key\"}, {\"id\": 11, \"name\": \"G\", \"data_type\": \"Int\"}]},\n"
            + "\"table_content\": [{\"row_content\": [{\"column_id\": 10, \"data_id\": 1, \"data_content\": {\"key\": \"Key\", \"value\": \"A\"}}, {\"column_id\": 11, \"data_id\": 2, \"data_content\": {\"key\": \"G\", \"value\": \"7\"}}]}]\n}"), db);
        var v1 = Write("t1.json", "{\n\"Table\": {\"Name\": \"Offsets\", \"Columns\": [{\"Name\": \"O\", \"DataType\": \"Double\"}],"
            + " \"Rows\": [{\"Key\": \"X\", \"Values\": {\"O\": \"0.5\"}}, {\"Key\": \"Y\", \"Values\": {\"O\": \"1\"}}]},\n\"Version\": 1\n}");
        // V1 rows carry their key and a map from column name to value, and requesting only Y
        // leaves X out.
        ImportUtilities.ImportDataTable(new DtImportParams(v1) { RequestedKeys = ["Y"] }, db);

        // Cells with a null KeyId are left out so that only row cells are compared, and ordinal
        // ordering fixes the order of the expected list.
        var rows = db.Data.Where(d => d.KeyId != null).Select(d => new { Table = d.DataTable.Name, Key = d.Key.Value, Column = d.Column.Name, d.Value })
            .AsEnumerable().Select(d => $"{d.Table}.{d.Key}.{d.Column}={d.Value}").OrderBy(s => s, StringComparer.Ordinal);
        Assert.Equal(["Gains.A.G=7", "Limits.K3.Max=0", "Limits.K3.Min=0", "Limits.K9.Max=4", "Limits.K9.Min=3", "Offsets.Y.O=1"], rows);
    }

    [Fact]
    public void ATableMergeAddsNewColumnsAndRowsAndRenamesARowWhoseValuesChanged()
    {
        using var db = OpenDb();
        var path = Write("t.ini", "[DataTable]\nName=Limits\n[Columns]\nMin=Double\n[K1]\nMin=1\n");
        ImportUtilities.ImportDataTable(path, db);
        // The second file adds column Max and row K2 and leaves K1's Min unchanged, so it merges
        // into the stored table.
        var merged = ImportUtilities.ImportDataTable(Write("t.ini", "[DataTable]\nName=Limits\n[Columns]\nMin=Double\nMax=Double\n[K1]\nMin=1\nMax=5\n[K2]\nMin=2\nMax=6\n"), db);
        // K1's Min changes from 1 to 9, so the row is stored again as K1_2 in the same table, and
        // the stored K1 keeps its values.
        var changed = ImportUtilities.ImportDataTable(Write("t.ini", "[DataTable]\nName=Limits\n[Columns]\nMin=Double\n[K1]\nMin=9\n"), db);
        // A column whose type changes from Double to Int gives a new table named Limits_2 instead
        // of a merge.
        var retyped = ImportUtilities.ImportDataTable(Write("t.ini", "[DataTable]\nName=Limits\n[Columns]\nMin=Int\n[K1]\nMin=9\n"), db);

        Assert.Equal(ImportResult.Merged, merged.Result);
        Assert.Equal("K1", Assert.Single(changed.MergedData.OriginalNameDataDic, e => e.Key.Value == "K1_2").Value);
        Assert.Equal((ImportResult.Renamed, "Limits_2"), (retyped.Result, retyped.ResultObj.Name));
        // Only the table named Limits is read, so Limits_2 is left out. K1_2 gets Max=0 because
        // the changed file has no Max column.
        var cells = db.Data.Where(d => d.DataTable.Name == "Limits" && d.KeyId != null).Select(d => d.Key.Value + "." + d.Column.Name + "=" + d.Value).ToList();
        Assert.Equal(["K1.Max=5", "K1.Min=1", "K1_2.Max=0", "K1_2.Min=9", "K2.Max=6", "K2.Min=2"], cells.Order(StringComparer.Ordinal));
    }

    [Fact]
    public void TheKindIsReadFromTheFileAndABatchMixingIniAndJsonIsRefused()
    {
        using var db = OpenDb();
        var methodIni = Write("m.ini", MethodIni);
        var tableJson = Write("t.json", "{\n  \"Version\": 1,\n  \"Table\": {\n\"Name\": \"T\"}\n}");
        var stateIni = Write("s.ini", "[State]\nName=Ready\n[Main]\n");

        // The kind is found from the content: a [Method] section, a V1 Table object or a [State]
        // section.
        Assert.Equal(ImportableEntityType.Method, ImportUtilities.ImportIniOrJson(methodIni, db).Item1);
        Assert.IsType<DataTableImportResult>(ImportUtilities.ImportIniOrJson(tableJson, db).Item2);
        var (kind, result) = ImportUtilities.ImportIniOrJson(stateIni, db);
        Assert.Equal(ImportableEntityType.State, kind);
        Assert.True(Assert.IsType<ImportedScriptsData>(result).ScriptResults.Single().Script.IsState);
        // A method batch that mixes .ini and .json throws, and so does an INI whose section is not
        // a known kind.
        Assert.Throws<InvalidOperationException>(() => ImportUtilities.ImportMethods([methodIni, Write("m.json", "{}")], db));
        Assert.Throws<InvalidOperationException>(() => ImportUtilities.ImportIniOrJson(Write("x.ini", "[Other]\n"), db));
    }
}
