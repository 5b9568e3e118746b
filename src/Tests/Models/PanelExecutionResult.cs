/*
 * Forms the frozen outcome of a whole panel run, built by the coordinator once every portion has a
 * result. It groups portion results under each scanned unit and copies the physical nest results.
 * Passed requires every physical panel and every unit to pass.
 */
using GALMEZA.TestExecutive.Core.Barcode;

namespace GALMEZA.TestExecutive.Tests.Models;

public sealed class PanelExecutionResult
{
    internal PanelExecutionResult(
        ResolvedPanelScan scan,
        IReadOnlyList<VirtualNestResult> portions,
        IEnumerable<PanelResult> physicalResults)
    {
        ExecutionId = scan.ExecutionId;
        IsDebugExecution = scan.IsDebugExecution;
        IsSelectedDebug = scan.IsSelectedDebug;
        // Each unit gets the portions whose virtual nest index matches its own; a unit with none
        // fails.
        Units = Array.AsReadOnly(scan.Units.Select(unit => new PanelUnitResult(
            unit,
            portions.Where(portion => portion.VirtualNestIndex == unit.VirtualNestIndex).ToArray())).ToArray());
        PhysicalResults = Array.AsReadOnly(physicalResults.ToArray());
        Passed = PhysicalResults.All(panel => panel.Passed)
            && Units.All(unit => unit.Passed);
    }

    public Guid ExecutionId { get; }
    /// <summary>
    /// Recomputed on every read, and separate from Passed: a run can finish normally and still
    /// fail.
    /// </summary>
    public bool CompletedNormally => PhysicalResults.All(panel => panel.CompletedNormally)
        && Units.SelectMany(unit => unit.Portions).All(
            portion => portion.State == VirtualNestExecutionState.Completed);
    /// <summary>True only for explicit panel debug commands.</summary>
    public bool IsDebugExecution { get; }
    public bool IsSelectedDebug { get; }
    [Obsolete("All normally finished tests use database delivery.")]
    public bool IsLocalOnly => false;
    [Obsolete("Use IsDebugExecution for launch provenance. Serial data does not control delivery.")]
    public bool IsSerialFreeDebug => IsDebugExecution;
    public bool Passed { get; }
    public IReadOnlyList<PanelUnitResult> Units { get; }
    public IReadOnlyList<PanelResult> PhysicalResults { get; }
}
