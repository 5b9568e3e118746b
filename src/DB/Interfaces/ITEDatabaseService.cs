using Microsoft.EntityFrameworkCore;

namespace GALMEZA.TestExecutive.DB.Interfaces;

/// <summary>
/// The test executive's database: scripts, steps, methods and data tables, and the loads of their related items.
/// </summary>
public interface ITEDatabaseService : IDisposable
{
    /// <summary>The scripts and states.</summary>
    DbSet<Script> Scripts { get; }

    /// <summary>The test methods.</summary>
    DbSet<Method> Methods { get; }

    /// <summary>The parameters of all methods.</summary>
    DbSet<MethodParameter> MethodParameters { get; }

    /// <summary>The data tables.</summary>
    DbSet<DataTable> DataTables { get; }

    /// <summary>The cells of all data tables.</summary>
    DbSet<Data> Data { get; }

    /// <summary>
    /// Finds an item by its key.
    /// </summary>
    /// <param name="keyValues">The key.</param>
    /// <returns>The item, or null.</returns>
    TEntity Find<TEntity>(params object[] keyValues) where TEntity : class;

    /// <summary>
    /// Gets the items of a kind.
    /// </summary>
    /// <returns>The items, to be queried.</returns>
    IQueryable<TEntity> Get<TEntity>() where TEntity : class;

    /// <summary>
    /// Gets the model-parameters table: the table whose rows, keyed by script name, hold each model's parameters.
    /// </summary>
    /// <returns>The table, or null when there is none.</returns>
    DataTable GetModelParameterTable();

    /// <summary>
    /// Makes a table an item of this database, found again by its key when it was read through another one.
    /// </summary>
    /// <param name="dataTable">The table; replaced by this database's item.</param>
    void LoadTable(ref DataTable dataTable);

    /// <summary>
    /// Loads the columns of a table.
    /// </summary>
    /// <param name="dataTable">The table.</param>
    void LoadColumnData(DataTable dataTable);

    /// <summary>
    /// Loads the columns of a table and the cells of each column.
    /// </summary>
    /// <param name="dataTable">The table.</param>
    void LoadDataValues(DataTable dataTable);

    /// <summary>
    /// Loads the key cells of a table, the other cells of each row and their columns.
    /// </summary>
    /// <param name="dataTable">The table.</param>
    void LoadKeysRowValues(DataTable dataTable);

    /// <summary>
    /// Loads the steps of a script, in their tree.
    /// </summary>
    /// <param name="script">The script.</param>
    /// <param name="loadStepData">Whether the steps' methods, parameter values and states are loaded too.</param>
    void LoadScriptSteps(Script script, bool loadStepData);

    /// <summary>
    /// Loads all a script needs to run or be exported: its steps, their methods with parameters, their parameter
    /// values with their data-table rows, and their states with all they need in turn.
    /// </summary>
    /// <param name="script">The script.</param>
    void LoadAllScriptCurrentData(Script script);

    /// <summary>
    /// Loads the parameters of a method.
    /// </summary>
    /// <param name="method">The method.</param>
    void LoadMethodParameters(Method method);

    /// <summary>
    /// Saves the changes made to the items.
    /// </summary>
    /// <returns>The number of rows written.</returns>
    int SaveChanges();
}
