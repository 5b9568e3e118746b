using GALMEZA.CommonModels.TestRuns.Transport;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Tests.Results;

namespace GALMEZA.TestExecutive.Tests.Models;

public sealed class FinishedTestResult
{
    private readonly TransportTestRun _reportRun;

    /// <summary>
    /// Copies the run's values at construction so later changes to the run do not alter this
    /// result.
    /// </summary>
    internal FinishedTestResult(
        Guid executionId, TestRun run, StepResultManager results,
        IEnumerable<StateRequestResult> states, bool isDebugExecution)
    {
        // The report copy is taken once here; each CreateReportRun call returns a fresh copy of
        // it, so callers cannot modify the stored one.
        _reportRun = new TransportTestRun(run);
        ExecutionId = executionId;
        IsDebugExecution = isDebugExecution;
        Nest = run.Nest;
        // Whitespace-only serials are reported as null, so consumers test only for null.
        SerialCode = string.IsNullOrWhiteSpace(run.SerialCode) ? null : run.SerialCode;
        ScriptName = run.ScriptName;
        Passed = run.Passed;
        ErrorDetails = run.ErrorDetails;
        StartTime = run.StartTime;
        EndTime = run.EndTime.Value;
        DurationInSeconds = run.DurationInSeconds;
        StepResults = VirtualNestResult.SnapshotResults(results);
        // States are materialized once into a read-only array, so the source sequence is
        // enumerated a single time.
        StateResults = Array.AsReadOnly(states
            .Select(state => new VirtualNestStateResult(state)).ToArray());
    }

    /// <summary>Creates the scoped report copy persisted by the owning test.</summary>
    public TransportTestRun CreateReportRun() => new(_reportRun);

    public Guid ExecutionId { get; }

    public bool IsDebugExecution { get; }

    public int Nest { get; }

    /// <summary>
    /// Gets the serial reported by this run, or null when the run has none.
    /// </summary>
    public string? SerialCode { get; }

    public string ScriptName { get; }

    public bool Passed { get; }

    public string? ErrorDetails { get; }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }

    public double DurationInSeconds { get; }

    public IReadOnlyList<VirtualNestStepResult> StepResults { get; }

    // Persistable state requests captured during this execution.
    public IReadOnlyList<VirtualNestStateResult> StateResults { get; }
}

internal sealed record InspectionStateEvidence(
    object? Identity, int RequestingStepId, StateRequestType RequestType,
    bool? Passed, DateTime StartTime, double DurationInSeconds,
    string? ErrorDetails, IReadOnlyList<VirtualNestStepResult> StepResults)
{
    /// <summary>
    /// Evidence counts as effective unless explicitly set otherwise.
    /// </summary>
    public bool IsEffective { get; init; } = true;
    public int? ScriptId { get; init; }
}

public sealed class InspectionStepResult : GALMEZA.TestExecutive.DB.Models.StepResult
{
    public bool IsShared { get; init; }

    /// <summary>Gets the VirtualNest index, when applicable.</summary>
    public int? VirtualNestIndex { get; init; }

    /// <summary>
    /// Gets the original StepId of the state request encoded by a persisted
    /// Inspection child result.
    /// </summary>
    public int? RequestingStepId { get; init; }

    /// <summary>
    /// Gets whether a persisted Inspection child came from Enter or Exit evidence.
    /// </summary>
    public StateRequestType? RequestType { get; init; }
}
