/*
 * Each test gets a fresh SQLite file seeded with a "Limits" table and an "Empty" table that has no
 * rows; each of the two "Limits" rows is keyed by model and carries Min and Max double cells. The
 * tests open a new database service over that file. They check that DatatableRowReader returns the
 * stored keys and a row's cells by column name, and that it throws for missing or case-different
 * names, row lookups on the rowless table and an empty key.
 */
using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Services;
using GALMEZA.TestExecutive.Utilities;
using Microsoft.Data.Sqlite;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Utilities;

public sealed class DataTableRowReaderTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test seeds and deletes its own file.
    /// </summary>
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"te-{Guid.NewGuid():N}.db");

    public DataTableRowReaderTests()
    {
        using var db = new TEDatabaseService(_file);
        var limits = new DataTable { Name = "Limits" };
        limits.KeyColumn = new Column { Name = "Model", DataType = DataType.String };
        var min = new Column { Name = "Min", DataType = DataType.Double, Position = 1, DataTable = limits };
        var max = new Column { Name = "Max", DataType = DataType.Double, Position = 2, DataTable = limits };
        limits.Columns.Add(min);
        limits.Columns.Add(max);
        foreach (var (model, low, high) in new[] { ("Pump", "1.5", "3"), ("Fan", "0", "12") })
        {
            // The key cell holds the model name, and its RowValues hold that row's Min and Max
            // cells.
            var row = new Data { Value = model, Column = limits.KeyColumn, DataTable = limits };
            row.RowValues.Add(new Data { Value = low, Column = min, DataTable = limits });
            row.RowValues.Add(new Data { Value = high, Column = max, DataTable = limits });
            db.Data.Add(row);
        }
        var empty = new DataTable { Name = "Empty" };
        empty.KeyColumn = new Column { Name = "Model", DataType = DataType.String };
        db.DataTables.Add(empty);
        db.SaveChanges();
    }

    public void Dispose()
    {
        // Pooled connections keep the file open, so they are cleared before the delete.
        SqliteConnection.ClearAllPools();
        File.Delete(_file);
    }

    [Fact]
    public void ReadsTheStoredTableAndARowsValuesByColumnName()
    {
        // A separate service instance reads what was saved, not the entities tracked by the
        // seeding one.
        using var db = new TEDatabaseService(_file);
        var reader = new DatatableRowReader(db);

        var table = reader.GetDataTable("Limits");
        var row = reader.GetDataTableRow("Limits", "Pump");

        Assert.Equal(["Fan", "Pump"], table.GetDataKeys().Select(k => k.Value).Order());
        Assert.Equal(["Max", "Min"], row.Keys.Order());
        Assert.Equal("1.5", row["Min"].Value);
        Assert.Equal(DataType.Double, row["Max"].Type);
        Assert.Equal("3", row["Max"].Value);
    }

    [Fact]
    public void ThrowsWhenTheTableOrTheRowIsMissing()
    {
        using var db = new TEDatabaseService(_file);
        var reader = new DatatableRowReader(db);

        Assert.Throws<InvalidOperationException>(() => reader.GetDataTable("limits"));
        Assert.Throws<InvalidOperationException>(() => reader.GetDataTableRow("Missing", "Pump"));
        // Row keys are matched case-sensitively too: "Pump" exists but "pump" does not.
        Assert.Throws<InvalidOperationException>(() => reader.GetDataTableRow("Limits", "pump"));
        Assert.Throws<InvalidOperationException>(() => reader.GetDataTableRow("Empty", "Pump"));
        // An empty key fails with ArgumentException rather than the lookup's
        // InvalidOperationException.
        Assert.Throws<ArgumentException>(() => reader.GetDataTableRow("Limits", ""));
    }
}
