using System.Collections.Concurrent;
using GALMEZA.TestExecutive.Core.Interfaces;

namespace GALMEZA.TestExecutive.Core.Variable;

/// <summary>
/// Keeps test variables in memory; safe to use from several units at once.
/// </summary>
public class TestVariableManager : ITestVariableManager
{
    private readonly ConcurrentDictionary<string, string> _variables = new(StringComparer.Ordinal);

    /// <summary>
    /// Creates an empty variable set.
    /// </summary>
    public TestVariableManager()
    {
    }

    /// <summary>
    /// Creates a variable set holding a copy of the given variables.
    /// </summary>
    public TestVariableManager(IDictionary<string, string> variables)
    {
        ArgumentNullException.ThrowIfNull(variables);
        foreach (var variable in variables)
            _variables[variable.Key] = variable.Value;
    }

    /// <inheritdoc/>
    public void AddVariable(string name, string value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        _variables[name] = value;
    }

    /// <inheritdoc/>
    public string GetValue(string name)
    {
        return name != null && _variables.TryGetValue(name, out var value) ? value : null;
    }

    /// <inheritdoc/>
    public IDictionary<string, string> GetVariables() => new Dictionary<string, string>(_variables, StringComparer.Ordinal);

    /// <inheritdoc/>
    public void Clear() => _variables.Clear();
}
