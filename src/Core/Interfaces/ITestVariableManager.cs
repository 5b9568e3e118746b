namespace GALMEZA.TestExecutive.Core.Interfaces;

/// <summary>
/// Holds the named text variables that test steps save and read during a run.
/// </summary>
public interface ITestVariableManager
{
    /// <summary>
    /// Adds a variable or replaces the value of an existing one.
    /// </summary>
    void AddVariable(string name, string value);

    /// <summary>
    /// Gets the value of a variable, or null when it does not exist.
    /// </summary>
    string GetValue(string name);

    /// <summary>
    /// Gets a copy of all variables.
    /// </summary>
    IDictionary<string, string> GetVariables();

    /// <summary>
    /// Removes all variables.
    /// </summary>
    void Clear();
}
