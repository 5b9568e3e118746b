namespace GALMEZA.TestExecutive.Core.Models;

/// <summary>
/// The outcome a test method returns for one step execution.
/// </summary>
public sealed class StepExecutionResult
{
    private StepExecutionResult(bool passed, string details)
    {
        Passed = passed;
        Details = details;
    }

    /// <summary>
    /// Gets whether the step passed.
    /// </summary>
    public bool Passed { get; }

    /// <summary>
    /// Gets the text the method reports with its outcome.
    /// </summary>
    public string Details { get; }

    /// <summary>
    /// Creates a passed result.
    /// </summary>
    /// <param name="details">The text reported with the result.</param>
    public static StepExecutionResult CreatePassedResult(string details = null) => new(true, details);

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    /// <param name="details">Why the step failed.</param>
    public static StepExecutionResult CreateFailedResult(string details) => new(false, details);
}
