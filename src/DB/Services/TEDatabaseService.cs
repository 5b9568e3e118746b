/*
 * Keeps the test executive's data in a SQLite file through Entity Framework Core. The constructor
 * records the file path before anything touches `Database`, because the first access runs
 * `OnConfiguring`, which reads that path. When the schema is created, the constructor also seeds
 * the model-parameters table. `OnModelCreating` sets the keys and delete behaviours between
 * scripts, steps, methods, parameter values and data-table cells. The `Load…` methods fill
 * navigation collections of entities this context already tracks, and `LoadAllScriptCurrentData`
 * follows step states recursively so a whole script graph can be read afterwards.
 */
using GALMEZA.CommonModels;
using GALMEZA.Settings.Manager;
using GALMEZA.TestExecutive.DB.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace GALMEZA.TestExecutive.DB.Services;

/// <summary>
/// The test executive's database on SQLite. Creates the schema when the file has none.
/// </summary>
public class TEDatabaseService : DbContext, ITEDatabaseService
{
    /// <summary>
    /// The name of the model-parameters table.
    /// </summary>
    public const string ModelParametersTableName = "ModelParameters";

    /// <summary>
    /// Read by OnConfiguring, so it must be set before the first use of Database.
    /// </summary>
    private readonly string _databaseFile;

    /// <summary>The scripts and states.</summary>
    public DbSet<Script> Scripts { get; set; }

    /// <summary>The steps of all scripts.</summary>
    public DbSet<Step> Steps { get; set; }

    /// <summary>The test methods.</summary>
    public DbSet<Method> Methods { get; set; }

    /// <summary>The parameters of all methods.</summary>
    public DbSet<MethodParameter> MethodParameters { get; set; }

    /// <summary>The parameter values of all steps.</summary>
    public DbSet<ParameterValue> ParameterValues { get; set; }

    /// <summary>The data tables.</summary>
    public DbSet<DataTable> DataTables { get; set; }

    /// <summary>The columns of all data tables.</summary>
    public DbSet<Column> Columns { get; set; }

    /// <summary>The cells of all data tables.</summary>
    public DbSet<Data> Data { get; set; }

    /// <summary>
    /// Opens the database file named by the settings.
    /// </summary>
    public TEDatabaseService() : this(SettingsManager.Instance.DatabaseFile)
    {
    }

    /// <summary>
    /// Opens a database file.
    /// </summary>
    /// <param name="databaseFile">The SQLite database file; created when missing.</param>
    public TEDatabaseService(string databaseFile)
    {
        if (string.IsNullOrWhiteSpace(databaseFile)) throw new ArgumentException("Database file cannot be null or empty.", nameof(databaseFile));

        _databaseFile = databaseFile;
        // EnsureCreated returns false when the schema already exists, so the seeding below runs
        // only for a freshly created database.
        if (!Database.EnsureCreated()) return;

        // A new database holds the model-parameters table, empty, so every script has a table for its model row.
        DataTables.Add(new DataTable { Name = ModelParametersTableName, KeyColumn = new Column { Name = "Key", DataType = DataType.String } });
        SaveChanges();
    }

    /// <inheritdoc/>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The path goes straight into the connection string; SQLite creates the file when it is
        // missing.
        optionsBuilder.UseSqlite($"Data Source={_databaseFile}");
    }

    /// <inheritdoc/>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Script>(script =>
        {
            script.HasIndex(s => s.Name);
            // Every step of a script, root and descendants alike, hangs on ScriptId; the tree
            // itself is built from StepIdParent.
            script.HasMany(s => s.Steps).WithOne(s => s.Script).HasForeignKey(s => s.ScriptId);
        });

        modelBuilder.Entity<Step>(step =>
        {
            // A null StepIdParent marks a root step, as Script.GetRootStep expects.
            step.HasOne(s => s.Parent).WithMany(s => s.Children).HasForeignKey(s => s.StepIdParent);
            step.HasOne(s => s.Method).WithMany().HasForeignKey(s => s.MethodId);
            // Restrict makes deleting a state script fail while any step still enters it, instead
            // of removing those steps.
            step.HasOne(s => s.State).WithMany().HasForeignKey(s => s.StateId).OnDelete(DeleteBehavior.Restrict);
            step.HasMany(s => s.ParameterValues).WithOne(p => p.Step).HasForeignKey(p => p.StepId);
        });

        modelBuilder.Entity<Method>(method =>
        {
            method.HasIndex(m => m.Name);
            method.HasMany(m => m.Parameters).WithOne(p => p.Method).HasForeignKey(p => p.MethodId);
        });

        modelBuilder.Entity<ParameterValue>(value =>
        {
            value.HasOne(p => p.MethodParameter).WithMany().HasForeignKey(p => p.MethodParameterId);
            // Deleting a data cell clears DataId on the parameter values that used it rather than
            // deleting those values.
            value.HasOne(p => p.Data).WithMany().HasForeignKey(p => p.DataId).OnDelete(DeleteBehavior.SetNull);
        });

        modelBuilder.Entity<DataTable>(table =>
        {
            table.HasIndex(t => t.Name);
            table.HasMany(t => t.Columns).WithOne(c => c.DataTable).HasForeignKey(c => c.DataTableId);
        });

        modelBuilder.Entity<Column>(column =>
        {
            column.HasMany(c => c.DataValues).WithOne(d => d.Column).HasForeignKey(d => d.ColumnId);
        });

        modelBuilder.Entity<Data>(data =>
        {
            // Restrict means a data table cannot be deleted while cells still point at it
            // directly.
            data.HasOne(d => d.DataTable).WithMany().HasForeignKey(d => d.DataTableId).OnDelete(DeleteBehavior.Restrict);
            // Each cell points to the key cell of its row through KeyId; the key cell's RowValues
            // are the other cells of that row.
            data.HasOne(d => d.Key).WithMany(d => d.RowValues).HasForeignKey(d => d.KeyId);
        });
    }

    /// <inheritdoc/>
    public IQueryable<TEntity> Get<TEntity>() where TEntity : class
    {
        // Returns the set as an untracked-until-enumerated query; callers filter it, as
        // TEEntityLoaderBase does by name.
        return Set<TEntity>();
    }

    /// <inheritdoc/>
    public DataTable GetModelParameterTable()
    {
        // Returns null in a database that lacks the table; the constructor seeds it only into a
        // newly created schema.
        return DataTables.FirstOrDefault(t => t.Name == ModelParametersTableName);
    }

    /// <inheritdoc/>
    public void LoadTable(ref DataTable dataTable)
    {
        ArgumentNullException.ThrowIfNull(dataTable);
        // A table already tracked here is used as is. A detached one is swapped, through ref, for
        // the instance this context tracks or reads by Id.
        if (Entry(dataTable).State != EntityState.Detached) return;

        dataTable = DataTables.Find(dataTable.Id) ?? throw new InvalidOperationException($"Table '{dataTable.Name}' is not stored.");
    }

    /// <inheritdoc/>
    public void LoadColumnData(DataTable dataTable)
    {
        ArgumentNullException.ThrowIfNull(dataTable);
        Entry(dataTable).Collection(t => t.Columns).Load();
    }

    /// <inheritdoc/>
    public void LoadDataValues(DataTable dataTable)
    {
        ArgumentNullException.ThrowIfNull(dataTable);
        LoadColumnData(dataTable);
        foreach (var column in dataTable.Columns)
        {
            Entry(column).Collection(c => c.DataValues).Load();
        }
    }

    /// <inheritdoc/>
    public void LoadKeysRowValues(DataTable dataTable)
    {
        ArgumentNullException.ThrowIfNull(dataTable);
        LoadColumnData(dataTable);
        var keyColumn = dataTable.KeyColumn;
        if (keyColumn == null) return;

        // Loads the key column's cells together with each row's other cells and their columns, so
        // a row can be read from its key cell alone.
        Entry(keyColumn).Collection(c => c.DataValues).Query().Include(d => d.RowValues).ThenInclude(d => d.Column).Load();
    }

    /// <inheritdoc/>
    public void LoadScriptSteps(Script script, bool loadStepData)
    {
        ArgumentNullException.ThrowIfNull(script);
        // The query covers all steps of the script; once loaded, relationship fix-up links Parent
        // and Children, so the whole tree appears without loading children one level at a time.
        var steps = Entry(script).Collection(s => s.Steps).Query();
        if (loadStepData)
        {
            steps = steps
                .Include(s => s.Method).ThenInclude(m => m.Parameters)
                .Include(s => s.ParameterValues).ThenInclude(p => p.MethodParameter)
                .Include(s => s.ParameterValues).ThenInclude(p => p.Data).ThenInclude(d => d.DataTable)
                .Include(s => s.ParameterValues).ThenInclude(p => p.Data).ThenInclude(d => d.Column)
                .Include(s => s.ParameterValues).ThenInclude(p => p.Data).ThenInclude(d => d.RowValues).ThenInclude(d => d.Column)
                .Include(s => s.State);
        }
        // Without step data, only the steps themselves are loaded, enough to walk the tree.
        steps.Load();
    }

    /// <inheritdoc/>
    public void LoadAllScriptCurrentData(Script script)
    {
        ArgumentNullException.ThrowIfNull(script);
        // The visited set is per call, so a later call loads again and picks up changes.
        LoadAllScriptCurrentData(script, []);
    }

    /// <summary>
    /// Scripts are compared by reference. Example: if script A's steps enter state S and S's steps
    /// enter S again, S is loaded once and the recursion stops at the second visit.
    /// </summary>
    private void LoadAllScriptCurrentData(Script script, HashSet<Script> loaded)
    {
        // A state is loaded once even when several steps, or the states themselves, refer to it.
        if (!loaded.Add(script)) return;

        LoadScriptSteps(script, true);
        // A state's own steps may enter further states, so each one is loaded with full step data
        // in turn.
        foreach (var state in script.Steps.Select(s => s.State).Where(s => s != null).ToList())
        {
            LoadAllScriptCurrentData(state, loaded);
        }
    }

    /// <inheritdoc/>
    public void LoadMethodParameters(Method method)
    {
        ArgumentNullException.ThrowIfNull(method);
        Entry(method).Collection(m => m.Parameters).Load();
    }
}
