using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Extensions;

/// <summary>
/// Extensions of the data table entity.
/// </summary>
public static class DataTableExtensions
{
    /// <summary>
    /// Gets the columns of a table other than its key column, in position order; the columns must be
    /// loaded.
    /// </summary>
    /// <param name="table">The table.</param>
    /// <returns>The non-key columns.</returns>
    public static List<Column> GetNonKeyColumns(this DataTable table)
    {
        return table.Columns.Where(c => !c.IsKey).OrderBy(c => c.Position).ToList();
    }
}
