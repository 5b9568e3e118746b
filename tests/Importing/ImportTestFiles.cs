using GALMEZA.TestExecutive.DB.Services;
using Microsoft.Data.Sqlite;

namespace GALMEZA.TestExecutive.UnitTests.Importing;

/// <summary>
/// A temporary folder for the import files of a test, and a SQLite database file in it.
/// </summary>
public abstract class ImportTestFiles : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("te-import-").FullName;

    protected TEDatabaseService OpenDb(string name = "te.db") => new(Path.Combine(_folder, name));

    protected string Write(string fileName, string text)
    {
        var path = Path.Combine(_folder, fileName);
        File.WriteAllText(path, text);
        return path;
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }
}
