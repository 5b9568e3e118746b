/*
 * Coordinates one panel run across its physical nests by holding one completion source per frozen
 * (unit, portion) assignment taken from the resolved scan. Each nest registers its plan, which
 * checks portions and dependencies against the scan, rejects dependency cycles and conflicting
 * dependency lists, and claims that nest's assignments. Nests then wait on prerequisite portions
 * for their own unit and publish their physical result, which completes the matching sources. The
 * first publish that leaves every source completed builds the single PanelExecutionResult.
 * Register and Publish change shared state only under _gate, while dependency waits read the
 * completion tasks and the failure flag without it.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using GALMEZA.TestExecutive.Core.Barcode;
using GALMEZA.TestExecutive.Core.Interfaces;
using Serilog;

namespace GALMEZA.TestExecutive.Tests.Models;

public sealed class PanelExecutionCoordinator
{
    /// <summary>
    /// Keyed by unit index and portion name and built once in the constructor, so the key set never
    /// changes afterwards.
    /// </summary>
    private readonly Dictionary<(int UnitIndex, string Portion), TaskCompletionSource<VirtualNestResult>>
        _portions;

    /// <summary>
    /// Static, so owner uniqueness holds across every coordinator instance; weak keys do not keep
    /// owner objects alive.
    /// </summary>
    private static readonly ConditionalWeakTable<object, object> MethodOwners = [];
    /// <summary>
    /// Dependency list recorded by the first successful Register for each portion; later
    /// registrations of that portion must match it exactly.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<string>> _dependencies = new(StringComparer.Ordinal);
    /// <summary>
    /// Assignments already owned by a registered nest; each (unit, portion) pair can be claimed
    /// once.
    /// </summary>
    private readonly HashSet<(int UnitIndex, string Portion)> _claimedAssignments = [];
    private readonly object _gate = new();
    private readonly List<PanelResult> _physicalResults = [];
    /// <summary>
    /// Volatile because PublishCore sets it under _gate while WaitForDependenciesAsync and Passed
    /// read it without the lock.
    /// </summary>
    private volatile bool _panelFailed;

    public PanelExecutionCoordinator(ResolvedPanelScan scan)
    {
        Scan = scan ?? throw new ArgumentNullException(nameof(scan));
        // ToDictionary throws if the scan lists the same (unit, portion) twice. Asynchronous
        // continuations keep awaiting nests from running inline inside TrySetResult while the
        // publisher still holds _gate.
        _portions = scan.Configuration.Assignments.ToDictionary(
            assignment => (assignment.UnitIndex, assignment.Portion),
            _ => new TaskCompletionSource<VirtualNestResult>(
                TaskCreationOptions.RunContinuationsAsynchronously));
    }

    public ResolvedPanelScan Scan { get; }
    public PanelExecutionResult? FinalizedResult { get; private set; }

    /// <summary>Frozen execution envelope can finish even when a physical nest result fails.</summary>
    public bool IsComplete => _portions.Values.All(portion => portion.Task.IsCompletedSuccessfully);

    /// <summary>Overall envelope verdict. A panel that never completes is never a passing verdict.</summary>
    public bool Passed =>
        IsComplete
        && !_panelFailed
        && _portions.Values.All(portion => portion.Task.GetAwaiter().GetResult().Passed == true);

    public IReadOnlyList<VirtualNestResult> GetPortionResults()
    {
        // Guarding here means the GetResult calls below never block.
        if (!IsComplete)
        {
            throw new InvalidOperationException(
                "Required panel portions are still missing or running.");
        }

        return Array.AsReadOnly(
            _portions.Values.Select(portion => portion.Task.GetAwaiter().GetResult()).ToArray());
    }

    /// <summary>
    /// Every check runs before any state changes, so a rejected plan leaves the coordinator
    /// untouched; holding _gate stops two nests from claiming the same assignment at once.
    /// </summary>
    internal void Register(PanelExecutionPlan plan, int nest)
    {
        lock (_gate)
        {
            if (!Scan.Configuration.RequiredPortions.Contains(plan.Portion, StringComparer.Ordinal)
                || plan.Dependencies.Any(dependency =>
                    !Scan.Configuration.RequiredPortions.Contains(dependency, StringComparer.Ordinal)))
            {
                throw new ArgumentException(
                    "Execution portion or dependency is not in the frozen scan.");
            }

            // Trial graph: the recorded dependencies plus this plan's entry, and every required
            // portion with no dependencies so Visit can look up any name. Example: with A→[B]
            // recorded, registering B→[A] makes Visit(A) reach B and then A again while A is still
            // on the path, so it throws.
            var merged = new Dictionary<string, IReadOnlyList<string>>(_dependencies, StringComparer.Ordinal)
            {
                [plan.Portion] = plan.Dependencies
            };
            foreach (var required in Scan.Configuration.RequiredPortions)
            {
                merged.TryAdd(required, Array.Empty<string>());
            }
            var visited = new HashSet<string>(StringComparer.Ordinal);
            foreach (var portion in merged.Keys)
            {
                Visit(portion, merged, [], visited);
            }

            if (_dependencies.TryGetValue(plan.Portion, out var existing)
                && !existing.SequenceEqual(plan.Dependencies))
            {
                throw new ArgumentException(
                    "Portion dependencies must agree across physical nests.");
            }

            // Only this nest's assignments for this portion are claimed; a nest with no matching
            // assignment registers with zero claims.
            var assignments = Scan.Configuration.Assignments
                .Where(assignment => assignment.Nest == nest && assignment.Portion == plan.Portion)
                .Select(assignment => (assignment.UnitIndex, assignment.Portion))
                .ToArray();
            // One overlap rejects the whole plan before anything is added, so claims are
            // all-or-nothing.
            if (assignments.Any(assignment => _claimedAssignments.Contains(assignment)))
            {
                Log.Warning(
                    "Panel duplicate assignment owner rejected {PanelExecutionId} nest {Nest} portion {Portion}",
                    Scan.ExecutionId, nest, plan.Portion);
                throw new InvalidOperationException(
                    "A frozen portion assignment already has an execution owner.");
            }

            foreach (var assignment in assignments)
            {
                _claimedAssignments.Add(assignment);
            }

            _dependencies[plan.Portion] = plan.Dependencies;
            Log.Debug(
                "Panel owner registered {PanelExecutionId} nest {Nest} portion {Portion} assignments {AssignmentCount}",
                Scan.ExecutionId, nest, plan.Portion, assignments.Length);
        }
    }

    internal void ClaimOwner(object owner)
    {
        // TryAdd matches keys by reference, so a factory that hands back the same instance twice
        // fails on the second claim, even in another coordinator.
        lock (MethodOwners)
        {
            if (!MethodOwners.TryAdd(owner, new object()))
            {
                throw new InvalidOperationException(
                    "Panel method factories must return distinct owners for every execution scope.");
            }
        }
    }

    internal async Task<bool> WaitForDependenciesAsync(
        int virtualNestIndex,
        PanelExecutionPlan plan,
        CancellationToken token)
    {
        // Single throws unless exactly one scan unit uses this virtual nest index.
        var unitIndex = Scan.Units.Single(item => item.VirtualNestIndex == virtualNestIndex).UnitIndex;

        foreach (var dependency in plan.Dependencies)
        {
            var elapsed = System.Diagnostics.Stopwatch.StartNew();
            Log.Debug(
                "Panel prerequisite wait started {PrerequisitePortion}",
                dependency);
            // Awaits the same unit's prerequisite portions one at a time, in listed order. The
            // indexer throws if that unit has no assignment for the dependency, and cancellation
            // surfaces as an exception from WaitAsync.
            var result = await _portions[(unitIndex, dependency)].Task
                .WaitAsync(token)
                .ConfigureAwait(false);
            Log.Debug(
                "Panel prerequisite wait completed {PrerequisitePortion} elapsed {ElapsedMilliseconds} ms",
                dependency,
                elapsed.Elapsed.TotalMilliseconds);

            // Passed is compared with true, so a null verdict counts as failed; an error reported
            // by any physical nest also stops the wait loop.
            if (result.Passed != true || _panelFailed)
            {
                Log.Warning(
                    "Panel prerequisite failed {PrerequisitePortion}",
                    dependency);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true only for the call that produced FinalizedResult. Example: nest 1 publishes
    /// while portions are still missing, so it returns false; nest 2 completes them and gets true;
    /// a later publish gets false.
    /// </summary>
    internal bool Publish(PanelResult panel)
    {
        lock (_gate)
        {
            var finalized = FinalizedResult is null;
            PublishCore(panel);
            return finalized && FinalizedResult is not null;
        }
    }

    private void LogMissingAssignments()
    {
        // Skips the scan when nothing is missing or warnings would be dropped.
        if (IsComplete || !Log.IsEnabled(Serilog.Events.LogEventLevel.Warning))
        {
            return;
        }

        var missing = Scan.Configuration.Assignments.Where(
            assignment => !_portions[(assignment.UnitIndex, assignment.Portion)]
                .Task.IsCompletedSuccessfully).ToArray();
        Log.Warning(
            "Panel envelope incomplete {PanelExecutionId} missing {MissingAssignmentCount} assignments {@MissingAssignments}",
            Scan.ExecutionId, missing.Length,
            missing.Take(20)
                .Select(assignment => new
                {
                    assignment.UnitIndex,
                    assignment.Portion,
                    assignment.Nest
                })
                .ToArray());
    }

    /// <summary>
    /// Depth-first cycle check: visiting holds the current path and visited holds finished
    /// portions, so each portion is expanded once across all roots.
    /// </summary>
    private static void Visit(
        string portion,
        Dictionary<string, IReadOnlyList<string>> dependencies,
        HashSet<string> visiting,
        HashSet<string> visited)
    {
        if (visited.Contains(portion))
        {
            return;
        }

        if (!visiting.Add(portion))
        {
            throw new ArgumentException("Portion dependencies contain a cycle.");
        }

        foreach (var dependency in dependencies[portion])
        {
            Visit(dependency, dependencies, visiting, visited);
        }

        visiting.Remove(portion);
        visited.Add(portion);
    }

    private void PublishCore(PanelResult panel)
    {
        // Results published after finalization are still appended here, but the finalized result
        // keeps the copy it took when it was built.
        _physicalResults.Add(panel);
        if (panel.ErrorDetails != null)
        {
            // Any reported error fails the whole panel even when every portion passed.
            _panelFailed = true;
        }

        foreach (var result in panel.VirtualNests)
        {
            var unitIndex = Scan.Units.Single(item => item.VirtualNestIndex == result.VirtualNestIndex).UnitIndex;
            // TrySetResult ignores a second result for the same key, so the first publication of a
            // (unit, portion) wins; a result for a key outside the assignments makes the indexer
            // throw.
            _portions[(unitIndex, result.Portion)].TrySetResult(result);
        }

        // The null check makes finalization happen once; later publishes fall through to the
        // missing-assignment log, which returns at once when the panel is complete.
        if (IsComplete && FinalizedResult is null)
        {
            FinalizedResult = new PanelExecutionResult(
                Scan,
                GetPortionResults(),
                _physicalResults);
            Log.Information(
                "Panel logical envelope completed {PanelExecutionId} passed {Passed} units {UnitCount} portions {PortionCount} debug launch {IsDebugExecution}",
                Scan.ExecutionId, Passed, Scan.Units.Count, _portions.Count, Scan.IsDebugExecution);
        }
        else
        {
            LogMissingAssignments();
        }
    }
}
