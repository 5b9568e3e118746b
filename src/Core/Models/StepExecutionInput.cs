using System.ComponentModel;

namespace GALMEZA.TestExecutive.Core.Models;

/// <summary>
/// The parameter values of the step a test method runs for, by parameter name. A value bound to a data table
/// already holds the table's value.
/// </summary>
public sealed class StepExecutionInput
{
    private readonly IReadOnlyDictionary<string, string> _parameterValues;

    /// <summary>
    /// Creates the input of one step execution.
    /// </summary>
    /// <param name="stepName">The name of the step.</param>
    /// <param name="parameterValues">The text value of each parameter, by parameter name.</param>
    public StepExecutionInput(string stepName, IDictionary<string, string> parameterValues)
    {
        ArgumentNullException.ThrowIfNull(parameterValues);

        StepName = stepName;
        _parameterValues = new Dictionary<string, string>(parameterValues, StringComparer.Ordinal);
    }

    /// <summary>
    /// Gets the name of the step.
    /// </summary>
    public string StepName { get; }

    /// <summary>
    /// Gets the text value of a parameter, or null when the step has no such parameter.
    /// </summary>
    public string GetStepParameterValue(string parameterName)
    {
        return _parameterValues.TryGetValue(parameterName, out var value) ? value : null;
    }

    /// <summary>
    /// Gets the text value of a parameter.
    /// </summary>
    /// <param name="parameterName">The parameter name.</param>
    /// <param name="required">Whether a missing or empty value throws.</param>
    /// <exception cref="ArgumentException">A required parameter has no value.</exception>
    public string GetStepParameterValue(string parameterName, bool required)
    {
        var value = GetStepParameterValue(parameterName);
        if (required && string.IsNullOrEmpty(value))
            throw new ArgumentException($"Step '{StepName}' has no value for the required parameter '{parameterName}'.", nameof(parameterName));

        return value;
    }

    /// <summary>
    /// Gets the value of a required parameter converted to <typeparamref name="T"/>.
    /// </summary>
    /// <exception cref="ArgumentException">The parameter has no value.</exception>
    /// <exception cref="FormatException">The value cannot be converted.</exception>
    public T GetStepParameterValue<T>(string parameterName)
    {
        return Convert<T>(parameterName, GetStepParameterValue(parameterName, true));
    }

    /// <summary>
    /// Gets the value of a parameter converted to <typeparamref name="T"/>, or the default of
    /// <typeparamref name="T"/> when it has no value.
    /// </summary>
    /// <exception cref="FormatException">The value cannot be converted.</exception>
    public T GetStepParameterValueOrDefault<T>(string parameterName)
    {
        var value = GetStepParameterValue(parameterName);
        return string.IsNullOrEmpty(value) ? default : Convert<T>(parameterName, value);
    }

    private T Convert<T>(string parameterName, string value)
    {
        try
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value.Trim());
        }
        catch (Exception ex) when (ex is not FormatException)
        {
            throw new FormatException($"Value '{value}' of parameter '{parameterName}' in step '{StepName}' is not a valid {typeof(T).Name}.", ex);
        }
    }
}
