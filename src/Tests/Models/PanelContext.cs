/*
 * Holds the execution state of one panel. The constructor normalizes the serial list and builds
 * one resource set shared by every VirtualNestContext, one context per serial. The runner then
 * fills group, boundary and lifecycle evidence while the nests execute. FinalizeResults turns the
 * context into a cached PanelResult once no nest is Pending or Running. Reset clears per-run data
 * so the same context can be executed again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALMEZA.CommonModels.TestRuns.Panel;
using GALMEZA.MVVM;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models.Tests;
using GALMEZA.TestExecutive.Core.Variable;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Tests.Results;

namespace GALMEZA.TestExecutive.Tests.Models;

public sealed class PanelContext : BindableBase
{
    private string? currentGroupKey;

    internal PanelContext(
        IReadOnlyList<string?> serialCodes,
        Step firstStep,
        ITestMethodsResources physicalResources,
        Guid? executionId = null,
        IReadOnlyList<int>? virtualNestIndices = null,
        bool isDebugExecution = false,
        bool isSelectedDebug = false)
    {
        ArgumentNullException.ThrowIfNull(serialCodes);
        ArgumentNullException.ThrowIfNull(firstStep);

        // An empty list is rejected because each serial yields exactly one VirtualNest.
        if (serialCodes.Count == 0)
        {
            throw new ArgumentException(
                "At least one VirtualNest serial is required.", nameof(serialCodes));
        }

        // Blank serials become null. For example, ["A1", " ", null] becomes ["A1", null, null],
        // which gives three VirtualNests, two of them without a serial.
        var normalizedSerials = serialCodes.Select(serial => 
            string.IsNullOrWhiteSpace(serial) ? null : serial).ToArray();
        foreach (var serial in normalizedSerials)
        {
            // Null entries pass validation, so a VirtualNest may run without a serial.
            ValidateSerial(serial);
        }
        // A supplied id is kept, so callers can tie this panel to an execution they already
        // created.
        ExecutionId = executionId ?? Guid.NewGuid();
        IsDebugExecution = isDebugExecution;
        IsSelectedDebug = isSelectedDebug;

        Nest = physicalResources.Nest;
        Results = new StepResultManager(firstStep);
        // VariableManager is a property initializer, so it is already set when this body runs. The
        // same manager serves as both the variable manager and the panel variable manager. A
        // selected-debug run drops the physical serial.
        Resources = new TestMethodResources
        {
            Nest = Nest,
            SerialCode = isSelectedDebug ? null : physicalResources.SerialCode,
            VariableManager = VariableManager,
            PanelVariableManager = VariableManager,
            ModelProvider = physicalResources.ModelProvider,
            ServiceManager = physicalResources.ServiceManager,
            TestLogger = physicalResources.TestLogger,
            TestStatusContainer = physicalResources.TestStatusContainer
        };
        // Each nest takes its index from virtualNestIndices at the same position, or else its
        // position in the list. For example, indices [3, 5] with two serials give nests 3 and 5,
        // while no list gives 0 and 1. All nests share Resources.
        VirtualNests = Array.AsReadOnly(normalizedSerials
            .Select((serial, index) => new VirtualNestContext(
                virtualNestIndices?[index] ?? index, serial, firstStep, Resources))
            .ToArray());
    }

    public string? CurrentGroupKey
    {
        get => currentGroupKey;
        internal set => SetProperty(ref currentGroupKey, value);
    }

    /// <summary>Gets the complete VirtualNest groups supplied by the runner.</summary>
    public IReadOnlyList<VirtualNestGroupDefinition> Groups { get; internal set; } = [];

    /// <summary>Gets the number of completed groups.</summary>
    public int CompletedGroupCount { get; internal set; }

    public Guid ExecutionId { get; }

    /// <summary>Gets whether the execution was an explicitly marked debug run.</summary>
    public bool IsDebugExecution { get; }

    public bool IsSelectedDebug { get; }

    // Retained for source compatibility during migration. Every normally
    // finished panel now uses the same database delivery path.
    [Obsolete("All normally finished tests use database delivery.")]
    public bool IsLocalOnly => false;

    // Compatibility synonym for IsDebugExecution.
    [Obsolete("Use IsDebugExecution for launch provenance. Serial data does not control delivery.")]
    public bool IsSerialFreeDebug => IsDebugExecution;

    /// <summary>
    /// Defaults to the local time of construction. The runner can overwrite it.
    /// </summary>
    public DateTime StartTime { get; internal set; } = DateTime.Now;

    public ITestVariableManager VariableManager { get; } = new TestVariableManager();

    public string? ErrorDetails { get; internal set; }

    public int Nest { get; }

    public StepResultManager Results { get; }

    public PanelResult? FinalizedResult { get; private set; }

    public ITestMethodsResources Resources { get; }

    public IReadOnlyList<VirtualNestContext> VirtualNests { get; }

    /// <summary>
    /// Only the first successful call builds a result. Later calls return that cached instance even
    /// if the context changed since, and Reset does not clear it.
    /// </summary>
    internal PanelResult FinalizeResults()
    {
        if (FinalizedResult is not null)
        {
            return FinalizedResult;
        }

        // The call throws while any nest is still Pending or Running, and it caches nothing in
        // that case.
        if (VirtualNests.Any(context => context.State is VirtualNestExecutionState.Pending
                or VirtualNestExecutionState.Running))
        {
            throw new InvalidOperationException(
                "All VirtualNests must terminate before panel finalization.");
        }

        // Timers stop before the result is built, so durations are fixed. The global result is
        // written on the first step only when at least one result exists.
        Results.StopTimers();
        if (Results.Count > 0)
        {
            Results.UpdateGlobalResultOnFirstStep();
        }

        FinalizedResult = new PanelResult(this);
        return FinalizedResult;
    }

    internal List<PanelGroupEvidence> GroupResults { get; } = [];

    internal List<PanelBoundaryEvidence> BoundaryResults { get; } = [];

    /// <summary>Gets whether the panel completed normally.</summary>
    internal bool CompletedNormally { get; set; } = true;

    /// <summary>Lifecycle-only evidence retained separately from step execution.</summary>
    internal List<VirtualNestStepResult> LifecycleResults { get; } = [];

    internal List<VirtualNestStateResult> LifecycleStateResults { get; } = [];

    /// <summary>
    /// Clears nests, step results, variables, lifecycle evidence and error details. ExecutionId,
    /// StartTime, Groups, GroupResults, BoundaryResults, CompletedNormally and FinalizedResult keep
    /// their values.
    /// </summary>
    internal void Reset()
    {
        foreach (var context in VirtualNests)
        {
            context.Reset();
        }

        Results.StopTimers();
        Results.Clear();
        VariableManager.Clear();
        LifecycleResults.Clear();
        LifecycleStateResults.Clear();
        ErrorDetails = null;
    }

    /// <summary>
    /// Null returns at once. Any non-null serial must contain a non-whitespace character.
    /// </summary>
    private static void ValidateSerial(string? serial)
    {
        // Missing debug serials are explicit; wrong non-null values are not.
        if (serial is null)
        {
            return;
        }

        ArgumentException.ThrowIfNullOrWhiteSpace(serial);
    }
}
