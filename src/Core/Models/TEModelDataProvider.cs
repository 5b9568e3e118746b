using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Utilities;
using Serilog;

namespace GALMEZA.TestExecutive.Core.Models;

/// <summary>
/// Provides the parameters of the current product model: the row of the model-parameters table whose
/// key is the name of the script loaded on the nest.
/// </summary>
public class TEModelDataProvider : ITEModelDataProvider
{
    private readonly ITEContextManager _contextManager;

    /// <param name="contextManager">Hands out the context the model-parameters table is read from.</param>
    public TEModelDataProvider(ITEContextManager contextManager)
    {
        _contextManager = contextManager ?? throw new ArgumentNullException(nameof(contextManager));
    }

    /// <summary>
    /// Gets the current model's parameters by column name; empty when the table has no row for it.
    /// </summary>
    public IReadOnlyDictionary<string, DataTableRowValue> Parameters { get; private set; } =
        new Dictionary<string, DataTableRowValue>();

    /// <summary>
    /// Makes the script's model the current one and selects its row of the model-parameters table.
    /// </summary>
    /// <param name="script">The loaded script.</param>
    public void SetCurrentModel(Script script)
    {
        ArgumentNullException.ThrowIfNull(script);
        Parameters = new Dictionary<string, DataTableRowValue>();
        var context = _contextManager.Context;
        var table = context.GetModelParameterTable();
        if (table is null)
        {
            Log.Warning("No model parameters table; model '{ModelName}' has no parameters.", script.Name);
            return;
        }

        try
        {
            Parameters = new DatatableRowReader(context).GetDataTableRow(table.Name, script.Name);
        }
        catch (InvalidOperationException ex)
        {
            Log.Warning("Model '{ModelName}' has no row in the model parameters table: {Error}", script.Name, ex.Message);
        }
    }
}
