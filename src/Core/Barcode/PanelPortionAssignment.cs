namespace GALMEZA.TestExecutive.Core.Barcode;

/// <summary>
/// Frozen assignment of one portion of a unit to the physical nest that runs it.
/// </summary>
/// <param name="UnitIndex">The logical unit index.</param>
/// <param name="Portion">The portion of the script run for the unit.</param>
/// <param name="Nest">The physical nest index.</param>
public sealed record PanelPortionAssignment(int UnitIndex, string Portion, int Nest);
