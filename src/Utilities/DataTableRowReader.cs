using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Services;
using Serilog;

namespace GALMEZA.TestExecutive.Utilities;

/// <summary>
/// Represents a raw row value and its configured datatable column type.
/// </summary>
public class DataTableRowValue
{
    /// <summary>
    /// The column value type.
    /// </summary>
    public DataType Type { get; }

    /// <summary>
    /// The raw string value of the cell .
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Initializes a new datarow value.
    /// </summary>
    /// <param name="type">The cell value, evaluated from the datatable column datatype.</param>
    /// <param name="value">The cell string value</param>
    public DataTableRowValue(DataType type, string value)
    {
        Type = type;
        Value = value;
    }
}

/// <summary>
/// Allows reading datatable row values, from a TE database context.
/// </summary>
public class DatatableRowReader
{
    /// <summary>
    /// The context used to query the datatable.
    /// </summary>
    public ITEDatabaseService Context { get; private set; }

    /// <summary>
    /// Initializes a new datatable reader.
    /// </summary>
    /// <param name="context">The databse service context. Defaults to TEDatabaseSerrvice if not provided.</param>
    public DatatableRowReader(ITEDatabaseService? context = null)
    {
        // Without an injected service the reader builds its own TEDatabaseService, so every table
        // it loads comes from that instance and not from one shared with the caller.
        Context = context ?? new TEDatabaseService();
    }

    /// <summary>
    /// Returns the loaded datatable session, if any.
    /// </summary>
    /// <param name="tableName">The name of the datatable.</param>
    /// <returns>The referenced datatable.</returns>
    public DataTable GetDataTable(string tableName)
    {
        // LoadTableFromContext returns false only when no table with that name is listed; an empty
        // or null name throws ArgumentException before any lookup.
        if (!LoadTableFromContext(Context, tableName, out var dataTable))
            throw new InvalidOperationException($"Table with name {tableName} does not exist.");
        return dataTable;
    }

    /// <summary>
    /// Returns the values of a row from a datatable loaded in the a TE database context.
    /// </summary>
    /// <param name="tableName">The name of the datatable.</param>
    /// <param name="rowKey">The key value of the row.</param>
    /// <returns>A dictionary of typed values indexed by the column name.</returns>
    public Dictionary<string, DataTableRowValue> GetDataTableRow(string tableName, string rowKey)
    {
        // Each call reloads the table through the context, so reading two rows means two separate
        // loads; nothing is cached between calls.
        if (!LoadDataTableRowFromContext(Context, tableName, rowKey, out var rowValues))
            throw new InvalidOperationException($"Row for table {tableName}, key {rowKey} does not exist.");
        return rowValues;
    }

    /// <summary>
    /// Loads values from a datatable base on the table name and row key.
    /// </summary>
    /// <param name="context">The TE context.</param>
    /// <param name="tableName">The table name.</param>
    /// <param name="rowKey">The row key.</param>
    /// <param name="rowValues">The loaded row values.</param>
    /// <returns>True if the row values were loaded, false otherwise.</returns>
    private static bool LoadDataTableRowFromContext(ITEDatabaseService context, string tableName, string rowKey,
        out Dictionary<string, DataTableRowValue>? rowValues)
    {
        ArgumentNullException.ThrowIfNull(context);

        if (string.IsNullOrEmpty(tableName)) throw new ArgumentException("Table name cannot be null or empty.", nameof(tableName));
        if (string.IsNullOrEmpty(rowKey)) throw new ArgumentException("Table row key cannot be null or empty.", nameof(rowKey));

        // The out value is set to null before the table lookup so that every failing path below
        // leaves it null.
        rowValues = null;
        if (!LoadTableFromContext(context, tableName, out var loadedTable))
        {
            Log.Error("Table with name {TableName} does not exist.", tableName);
            return false;
        }

        var tableKeys = loadedTable.GetDataKeys();
        // A table with no data keys can hold no rows, so it is reported as a failure rather than
        // as a missing key.
        if (!tableKeys.Any())
        {
            Log.Error("DataTable with name {TableName} has no rows.",tableName);
            return false;
        }

        // The key match is ordinal and case-sensitive, and only the first key with this value is
        // used if there are duplicates.
        var dataKey = tableKeys.FirstOrDefault(x => x.Value.Equals(rowKey));
        if (dataKey == null)
        {
            Log.Error("Datatable with name {TableName} does not contain row with key {RowKey}.", tableName,rowKey);
            return false;
        }

        // A key whose row values were not loaded, or that has none, is treated as a missing row
        // rather than as an empty dictionary.
        if (dataKey.RowValues is not { Count: > 0 })
        {
            Log.Error("Data table row with key {RowKey} has no columns loaded.", rowKey);
            return false;
        }

        // ToDictionary throws ArgumentException if two row values share a column name, so column
        // names must be unique within a row.
        rowValues = dataKey.RowValues
            .ToDictionary(
                k => k.ColumnName,
                v => new DataTableRowValue(v.Column.DataType, v.Value)
            );

        return true;
    }

    /// <summary>
    /// Load a datatable by name from the database context.
    /// </summary>
    /// <param name="context">The datatable context.</param>
    /// <param name="tableName">The name of the datatable to load.</param>
    /// <param name="loadedTable">The loaded table, if successful.</param>
    /// <returns>True if the table was successufully loaded, false otherwise.</returns>
    /// <exception cref="ArgumentNullException">Context is null.</exception>
    private static bool LoadTableFromContext(ITEDatabaseService context, string tableName, out DataTable? loadedTable)
    {
        ArgumentNullException.ThrowIfNull(context);
        if (string.IsNullOrEmpty(tableName)) throw new ArgumentException("Value cannot be null or empty.", nameof(tableName));

        loadedTable = null;
        // The name match is exact and case-sensitive; "Limits" and "limits" count as different
        // tables.
        var dataTable = context.DataTables.FirstOrDefault(dt => dt.Name.Equals(tableName));
        if (dataTable == null)
        {
            Log.Error("Data table with name {DataTableName} not found.", tableName);
            return false;
        }

        // These three loads must run in this order: the table first, then its columns, then the
        // key row values that LoadDataTableRowFromContext reads from the columns.
        context.LoadTable(ref dataTable);
        context.LoadColumnData(dataTable);
        context.LoadKeysRowValues(dataTable);
        loadedTable = dataTable;
        return true ;
    }
}
