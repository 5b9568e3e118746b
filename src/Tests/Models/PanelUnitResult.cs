/*
 * Records the verdict for one scanned unit, with its identity copied from the scan's serial entry
 * and the portion results that ran for it.
 */
using GALMEZA.TestExecutive.Core.Barcode;

namespace GALMEZA.TestExecutive.Tests.Models;

public sealed class PanelUnitResult
{
    internal PanelUnitResult(
        PanelUnitSerial unit,
        VirtualNestResult[] portions)
    {
        UnitIndex = unit.UnitIndex;
        VirtualNestIndex = unit.VirtualNestIndex;
        SerialCode = unit.SerialCode;
        Portions = Array.AsReadOnly(portions);
        // A unit with no portions fails, and a null portion verdict counts as failure.
        Passed = portions.Length > 0
            && portions.All(portion => portion.Passed == true);
    }

    public int UnitIndex { get; }
    public int VirtualNestIndex { get; }
    public string SerialCode { get; }
    public bool Passed { get; }
    public IReadOnlyList<VirtualNestResult> Portions { get; }
}
