// Stand-in for the maker's GALMEZA.CommonModels.TestRuns.Panel group evidence: what a panel run
// records for one admitted group of units.
namespace GALMEZA.CommonModels.TestRuns.Panel;

/// <summary>
/// Evidence of one group of a grouped panel run.
/// </summary>
/// <param name="Key">The group key.</param>
/// <param name="UnitIndices">The logical unit indices of the group.</param>
/// <param name="StartTime">When the group was admitted, if it was.</param>
/// <param name="EndTime">When the group ended, if it did.</param>
/// <param name="Passed">Whether the group passed.</param>
public sealed record PanelGroupEvidence(
    string Key,
    IReadOnlyList<int> UnitIndices,
    DateTime? StartTime,
    DateTime? EndTime,
    bool Passed)
{
    /// <summary>
    /// Gets the units of the group that were actually admitted, for selected-debug runs.
    /// </summary>
    public IReadOnlyList<int>? AdmittedUnitIndices { get; init; }
}
