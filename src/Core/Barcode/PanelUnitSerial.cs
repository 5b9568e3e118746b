namespace GALMEZA.TestExecutive.Core.Barcode;

/// <summary>
/// One unit of a resolved panel scan: its logical index on the panel, the virtual nest it runs in
/// and its serial, or null when the unit has none (debug panels).
/// </summary>
/// <param name="UnitIndex">The logical unit index on the panel.</param>
/// <param name="VirtualNestIndex">The virtual nest the unit runs in.</param>
/// <param name="SerialCode">The unit serial, if any.</param>
public sealed record PanelUnitSerial(int UnitIndex, int VirtualNestIndex, string? SerialCode);
