/*
 * Snapshots one physical nest's run from a PanelContext into read-only copies of its groups,
 * boundaries, virtual nest results, variables, lifecycle states and step results. The end time is
 * stamped when the snapshot is built. Passed folds every nested step and state verdict together
 * with the error text.
 */
using GALMEZA.CommonModels.TestRuns.Panel;
using GALMEZA.TestExecutive.Core.Interfaces;
using System.Collections.ObjectModel;

namespace GALMEZA.TestExecutive.Tests.Models;

public sealed class PanelResult
{
    /// <summary>
    /// Recursive: a step fails if it or any descendant fails.
    /// </summary>
    private static bool HasFailure(VirtualNestStepResult result) =>
        !result.Passed || result.Children.Any(HasFailure);

    private static bool HasStateFailure(VirtualNestStateResult state) =>
        !state.Passed || state.StepResults.Any(HasFailure);

    internal PanelResult(PanelContext context)
    {
        // Each group record is cloned with its index lists copied, so later changes to the
        // context's lists do not show here.
        Groups = Array.AsReadOnly(context.GroupResults.Select(group =>
            group with
            {
                UnitIndices = Array.AsReadOnly(group.UnitIndices.ToArray()),
                AdmittedUnitIndices = group.AdmittedUnitIndices == null
                    ? null : Array.AsReadOnly(group.AdmittedUnitIndices.ToArray())
            }).ToArray());
        Boundaries = Array.AsReadOnly(context.BoundaryResults.ToArray());
        CompletedNormally = context.CompletedNormally;
        ExecutionId = context.ExecutionId;
        IsDebugExecution = context.IsDebugExecution;
        IsSelectedDebug = context.IsSelectedDebug;
        Nest = context.Nest;
        StartTime = context.StartTime;
        // Local time at construction, marking when the snapshot was taken.
        EndTime = DateTime.Now;
        VirtualNests = Array.AsReadOnly(
            context.VirtualNests.Select(item => new VirtualNestResult(item)).ToArray());
        // A null variable set becomes an empty dictionary.
        Variables = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>(
            context.VariableManager.GetVariables() ?? new Dictionary<string, string>()));
        ErrorDetails = context.ErrorDetails;
        StateResults = Array.AsReadOnly(context.LifecycleStateResults.ToArray());
        // Context step results come first, followed by lifecycle results.
        StepResults = Array.AsReadOnly(VirtualNestResult.SnapshotResults(context.Results)
            .Concat(context.LifecycleResults).ToArray());
        // Needs every virtual nest to report true (null fails), no failed step at panel or nest
        // level, no failed state anywhere and no error. An empty VirtualNests list passes the
        // first test.
        Passed = VirtualNests.All(result => result.Passed == true)
            && !StepResults.Any(HasFailure)
            && !VirtualNests.SelectMany(unit => unit.StepResults).Any(HasFailure)
            && !StateResults.Concat(VirtualNests.SelectMany(unit => unit.StateResults))
                .Any(HasStateFailure)
            && ErrorDetails == null;
    }

    public IReadOnlyList<PanelGroupEvidence> Groups { get; }
    public IReadOnlyList<PanelBoundaryEvidence> Boundaries { get; }
    public Guid ExecutionId { get; }
    public bool CompletedNormally { get; }
    /// <summary>True only for explicit panel debug commands.</summary>
    public bool IsDebugExecution { get; }
    public bool IsSelectedDebug { get; }
    [Obsolete("All normally finished tests use database delivery.")]
    public bool IsLocalOnly => false;
    [Obsolete("Use IsDebugExecution for launch provenance. Serial data does not control delivery.")]
    public bool IsSerialFreeDebug => IsDebugExecution;
    public int Nest { get; }
    public DateTime StartTime { get; }
    public DateTime EndTime { get; }
    public bool Passed { get; }
    public string? ErrorDetails { get; }
    public IReadOnlyList<VirtualNestStateResult> StateResults { get; }
    public IReadOnlyList<VirtualNestResult> VirtualNests { get; }
    public IReadOnlyDictionary<string, string> Variables { get; }
    public IReadOnlyList<VirtualNestStepResult> StepResults { get; }
}
