using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Tests;

namespace GALMEZA.TestExecutive.DB.Models;

/// <summary>
/// The result of running one step, in a tree of results that follows the steps.
/// </summary>
public class StepResult : ITEReportableStepResult
{
    /// <summary>
    /// The step run.
    /// </summary>
    public Step Step { get; set; }

    /// <summary>
    /// The step's name.
    /// </summary>
    public string StepName { get; set; }

    /// <summary>
    /// The name of the step's method, if any.
    /// </summary>
    public string MethodName { get; set; }

    /// <summary>
    /// The name of the state the step entered, if any.
    /// </summary>
    public string StateName { get; set; }

    /// <summary>
    /// Whether the step passed.
    /// </summary>
    public bool Passed { get; set; }

    /// <summary>
    /// Why the step failed; null when it passed.
    /// </summary>
    public StepFailType? FailType { get; set; }

    /// <summary>
    /// How many times the step ran.
    /// </summary>
    public int Attempts { get; set; }

    /// <summary>
    /// How many of those runs failed.
    /// </summary>
    public int FailedAttempts { get; set; }

    /// <summary>
    /// The result details or error text.
    /// </summary>
    public string Details { get; set; }

    /// <summary>
    /// When the step started.
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// How long the step took, in milliseconds.
    /// </summary>
    public double DurationInMillis { get; set; }

    /// <summary>
    /// How long the step took, in seconds.
    /// </summary>
    public double DurationInSeconds => DurationInMillis / 1000d;

    /// <summary>
    /// How long the step's method took, in milliseconds.
    /// </summary>
    public double MethodDurationInMillis { get; set; }

    /// <summary>
    /// The time since the last failed attempt, in milliseconds.
    /// </summary>
    public double TimeSinceLastFailedAttemptInMillis { get; set; }

    /// <summary>
    /// How the result stands against the step's time limit.
    /// </summary>
    public StepTimeoutState TimeoutCondition { get; set; }

    /// <summary>
    /// How the result stands against the step's attempt limit.
    /// </summary>
    public StepMaxAttemptsState MaxAttemptsCondition { get; set; }

    /// <summary>
    /// The result of the parent step.
    /// </summary>
    public StepResult Parent { get; set; }

    /// <summary>
    /// The results of the child steps.
    /// </summary>
    public IList<StepResult> Children { get; set; } = new List<StepResult>();

    /// <summary>
    /// The position of the result among its siblings.
    /// </summary>
    public int Position { get; set; }

    /// <summary>
    /// Gets the step's one-line report: its name, PASSED or FAILED, and its details when it has any.
    /// </summary>
    /// <returns>The report line.</returns>
    public string GetMinimalResultReport()
    {
        var report = $"Step \"{StepName ?? Step?.Name}\": {(Passed ? "PASSED" : "FAILED")}";
        if (string.IsNullOrWhiteSpace(Details)) return report;

        var details = string.Join(' ', Details.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        return $"{report} - {details}";
    }
}
