// Stand-in for the maker's GALMEZA.CommonModels.TestRuns.Panel boundary evidence: what a panel
// run records for one orchestration step run between groups.
namespace GALMEZA.CommonModels.TestRuns.Panel;

/// <summary>
/// Evidence of one orchestration step run between two groups of a grouped panel run.
/// </summary>
/// <param name="StepId">The orchestration step.</param>
/// <param name="PreviousGroupKey">The group completed before the step, if any.</param>
/// <param name="NextGroupKey">The group to be admitted after the step, if any.</param>
/// <param name="Start">When the step started.</param>
/// <param name="End">When the step ended.</param>
/// <param name="Passed">Whether the step passed.</param>
/// <param name="Details">The step's details.</param>
public sealed record PanelBoundaryEvidence(
    int StepId,
    string? PreviousGroupKey,
    string? NextGroupKey,
    DateTime Start,
    DateTime End,
    bool Passed,
    string? Details);
