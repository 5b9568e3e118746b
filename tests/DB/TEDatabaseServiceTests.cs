/*
 * Round-trips a script tree through a temporary SQLite file. One service saves a script whose
 * child step calls a method and takes a parameter from a table row. A second service over the same
 * file loads it back and checks that the method, parameter name, row value and table come back.
 */
using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Services;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.DB;

public class TEDatabaseServiceTests
{
    [Fact]
    public void StoredScriptTreeLoadsWithItsMethodsAndTableRows()
    {
        // A unique file name per run keeps each run on an empty database.
        var file = Path.Combine(Path.GetTempPath(), $"te-{Guid.NewGuid():N}.db");
        try
        {
            using (var db = new TEDatabaseService(file))
            {
                var table = new DataTable { Name = "Limits" };
                table.KeyColumn = new Column { Name = "Key", DataType = DataType.String };
                var min = new Column { Name = "Min", DataType = DataType.Double, Position = 1, DataTable = table };
                table.Columns.Add(min);
                var row = new Data { Value = "Pump", Column = table.KeyColumn, DataTable = table };
                row.RowValues.Add(new Data { Value = "1.5", Column = min, DataTable = table });
                var method = new Method { Name = "Measure" };
                method.Parameters.Add(new MethodParameter { Name = "Min", DataType = DataType.Double });
                var script = new Script { Name = "Pump" };
                var root = new Step { Name = "Main", Script = script };
                var child = new Step { Name = "Measure", Script = script, Parent = root, Method = method, Position = 0 };
                // The value's own text is empty and it points at the row, so the asserted 1.5 can
                // only come through the row's values.
                child.ParameterValues.Add(new ParameterValue { MethodParameter = method.Parameters.First(), Data = row, Value = "" });
                script.Steps.Add(root);
                script.Steps.Add(child);
                db.Scripts.Add(script);
                db.Data.Add(row);
                db.SaveChanges();
            }

            // The writing service is disposed first, so the checks go through a new instance over
            // the same file.
            using var read = new TEDatabaseService(file);
            var loaded = read.Scripts.Single(s => s.Name == "Pump");
            read.LoadAllScriptCurrentData(loaded);

            var step = loaded.GetRootStep().Children.Single();
            var value = step.ParameterValues.Single();
            Assert.Equal("Measure", step.Method.Name);
            Assert.Equal("Min", value.MethodParameter.Name);
            Assert.Equal("1.5", value.Data.RowValues.Single().Value);
            Assert.Equal("Limits", value.Data.DataTable.Name);
        }
        finally
        {
            // Microsoft.Data.Sqlite pools connections, and a pooled connection can keep the file
            // open so that the delete fails.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(file);
        }
    }
}
