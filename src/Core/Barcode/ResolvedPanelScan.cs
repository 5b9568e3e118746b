namespace GALMEZA.TestExecutive.Core.Barcode;

/// <summary>
/// A panel scan frozen for one execution: the script, the units with their serials and virtual
/// nests, and the configuration assigning unit portions to physical nests.
/// </summary>
public sealed class ResolvedPanelScan
{
    /// <summary>
    /// Creates a resolved scan.
    /// </summary>
    /// <param name="executionId">The execution identity shared by every nest of the panel.</param>
    /// <param name="scriptId">The script the panel runs.</param>
    /// <param name="units">The panel units.</param>
    /// <param name="configuration">The portion assignments.</param>
    /// <param name="isDebugExecution">Whether the scan comes from an explicit debug command.</param>
    /// <param name="isSelectedDebug">Whether the scan holds the single unit of a selected debug.</param>
    public ResolvedPanelScan(
        Guid executionId,
        int scriptId,
        IEnumerable<PanelUnitSerial> units,
        ResolvedPanelConfiguration configuration,
        bool isDebugExecution = false,
        bool isSelectedDebug = false)
    {
        ArgumentNullException.ThrowIfNull(units);
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        Units = Array.AsReadOnly(units.ToArray());
        // Units are found by unit index and by virtual nest index, so both must be unique, and
        // every assignment must name a unit of the scan.
        if (Units.Count == 0
            || Units.Select(unit => unit.UnitIndex).Distinct().Count() != Units.Count
            || Units.Select(unit => unit.VirtualNestIndex).Distinct().Count() != Units.Count)
        {
            throw new ArgumentException("A panel scan requires units with distinct unit and virtual nest indices.", nameof(units));
        }

        if (Configuration.Assignments.Any(assignment => Units.All(unit => unit.UnitIndex != assignment.UnitIndex)))
        {
            throw new ArgumentException("Every assignment must name a unit of the scan.", nameof(configuration));
        }

        ExecutionId = executionId;
        ScriptId = scriptId;
        IsDebugExecution = isDebugExecution || isSelectedDebug;
        IsSelectedDebug = isSelectedDebug;
    }

    /// <summary>
    /// Gets the execution identity.
    /// </summary>
    public Guid ExecutionId { get; }

    /// <summary>
    /// Gets the id of the script the panel runs.
    /// </summary>
    public int ScriptId { get; }

    /// <summary>
    /// Gets whether the scan comes from an explicit debug command.
    /// </summary>
    public bool IsDebugExecution { get; }

    /// <summary>
    /// Gets whether the scan holds the single unit of a selected-unit debug.
    /// </summary>
    public bool IsSelectedDebug { get; }

    /// <summary>
    /// Gets the panel units.
    /// </summary>
    public IReadOnlyList<PanelUnitSerial> Units { get; }

    /// <summary>
    /// Gets the portion assignments.
    /// </summary>
    public ResolvedPanelConfiguration Configuration { get; }

    /// <summary>
    /// Creates the scan of a panel run whole on one nest: one unit per serial, in order, each in
    /// the virtual nest of its index, with the one portion assigned to that nest.
    /// </summary>
    /// <param name="scriptId">The script the panel runs.</param>
    /// <param name="nest">The physical nest.</param>
    /// <param name="portion">The portion of the plan.</param>
    /// <param name="serialCodes">The unit serials; a blank serial means none.</param>
    /// <param name="isDebugExecution">Whether the scan comes from an explicit debug command.</param>
    /// <returns>The resolved scan.</returns>
    public static ResolvedPanelScan CreateForNest(
        int scriptId,
        int nest,
        string portion,
        IReadOnlyList<string?> serialCodes,
        bool isDebugExecution = false)
    {
        ArgumentNullException.ThrowIfNull(serialCodes);
        ArgumentException.ThrowIfNullOrWhiteSpace(portion);
        var units = serialCodes
            .Select((serial, index) => new PanelUnitSerial(index, index, string.IsNullOrWhiteSpace(serial) ? null : serial))
            .ToArray();
        return new ResolvedPanelScan(
            Guid.NewGuid(),
            scriptId,
            units,
            new ResolvedPanelConfiguration(units.Select(unit => new PanelPortionAssignment(unit.UnitIndex, portion, nest))),
            isDebugExecution);
    }

    /// <summary>
    /// Throws when the given scan is not the same frozen execution as this one.
    /// </summary>
    /// <param name="scan">The scan to compare.</param>
    public void ValidateCorrelation(ResolvedPanelScan scan)
    {
        ArgumentNullException.ThrowIfNull(scan);
        if (ReferenceEquals(scan, this))
        {
            return;
        }

        if (scan.ExecutionId != ExecutionId
            || scan.ScriptId != ScriptId
            || scan.IsDebugExecution != IsDebugExecution
            || scan.IsSelectedDebug != IsSelectedDebug
            || !scan.Units.SequenceEqual(Units)
            || !scan.Configuration.Assignments.SequenceEqual(Configuration.Assignments)
            || !scan.Configuration.RequiredPortions.SequenceEqual(Configuration.RequiredPortions))
        {
            throw new ArgumentException("The panel scan does not correlate with the coordinator's frozen scan.", nameof(scan));
        }
    }

    /// <summary>
    /// Narrows the scan to one unit and its portion on one nest for a selected-unit debug.
    /// </summary>
    /// <param name="nest">The physical nest.</param>
    /// <param name="unitIndex">The selected unit index.</param>
    /// <param name="virtualNestIndex">The selected unit's virtual nest.</param>
    /// <param name="portion">The portion of the plan being debugged.</param>
    /// <returns>A selected-debug scan holding that unit and its one assignment.</returns>
    public ResolvedPanelScan SelectDebugUnit(int nest, int unitIndex, int virtualNestIndex, string portion)
    {
        var unit = Units.SingleOrDefault(item => item.UnitIndex == unitIndex && item.VirtualNestIndex == virtualNestIndex)
            ?? throw new ArgumentException("The selected unit is not part of the panel scan.", nameof(unitIndex));
        var assignment = Configuration.Assignments.SingleOrDefault(item =>
            item.UnitIndex == unitIndex && item.Nest == nest && item.Portion == portion)
            ?? throw new ArgumentException("The selected unit portion is not assigned to this nest.", nameof(portion));
        return new ResolvedPanelScan(
            ExecutionId,
            ScriptId,
            [unit],
            new ResolvedPanelConfiguration([assignment], [portion]),
            true,
            true);
    }
}
