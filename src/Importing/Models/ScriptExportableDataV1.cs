/*
 * Pairs a script with its model parameters table for export, and exposes the script's name through
 * INameData.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Importing.Models;

public class ScriptExportableDataV1 : INameData
{
    public Script Script { get; set; }
    public DataTable? ModelParametersTable { get; set; }

    /// <summary>
    /// Reads and writes go straight to Script.Name, so renaming this object renames the wrapped
    /// script.
    /// </summary>
    public string Name
    {
        get
        {
            return Script.Name;
        }
        set
        {
            Script.Name = value;
        }
    }

    public ScriptExportableDataV1(Script script, DataTable? modelParametersTable)
    {
        Script = script ?? throw new ArgumentNullException(nameof(script));

        // Only state scripts may come without a parameters table; any other script with a null
        // table is rejected.
        if (!Script.IsState && modelParametersTable == null)
        {
            throw new ArgumentNullException(nameof(modelParametersTable));
        }

        this.ModelParametersTable = modelParametersTable;
    }
}
