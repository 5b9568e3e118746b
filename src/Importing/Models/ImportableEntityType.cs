namespace GALMEZA.TestExecutive.Importing.Models;

/// <summary>
/// The kinds of items an import file holds.
/// </summary>
public enum ImportableEntityType
{
    /// <summary>
    /// A test method definition.
    /// </summary>
    Method,

    /// <summary>
    /// A data table.
    /// </summary>
    DataTable,

    /// <summary>
    /// A script.
    /// </summary>
    Script,

    /// <summary>
    /// A state.
    /// </summary>
    State,
}
