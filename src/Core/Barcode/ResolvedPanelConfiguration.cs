namespace GALMEZA.TestExecutive.Core.Barcode;

/// <summary>
/// The frozen configuration of a resolved panel scan: which nest runs which portion of which unit,
/// and the portions every unit requires.
/// </summary>
public sealed class ResolvedPanelConfiguration
{
    /// <summary>
    /// Creates the configuration; the required portions default to the portions the assignments
    /// name.
    /// </summary>
    /// <param name="assignments">The unit, portion and nest assignments.</param>
    /// <param name="requiredPortions">The required portions, or null for the assigned ones.</param>
    public ResolvedPanelConfiguration(
        IEnumerable<PanelPortionAssignment> assignments,
        IEnumerable<string>? requiredPortions = null)
    {
        ArgumentNullException.ThrowIfNull(assignments);
        Assignments = Array.AsReadOnly(assignments.ToArray());
        if (Assignments.Any(assignment => assignment is null || string.IsNullOrWhiteSpace(assignment.Portion)))
        {
            throw new ArgumentException("Every assignment requires a portion.", nameof(assignments));
        }

        RequiredPortions = Array.AsReadOnly((requiredPortions ?? Assignments.Select(assignment => assignment.Portion))
            .Distinct(StringComparer.Ordinal)
            .ToArray());
    }

    /// <summary>
    /// Gets the unit, portion and nest assignments.
    /// </summary>
    public IReadOnlyList<PanelPortionAssignment> Assignments { get; }

    /// <summary>
    /// Gets the portions every unit requires.
    /// </summary>
    public IReadOnlyCollection<string> RequiredPortions { get; }
}
