// Replaces the maker's GALMEZA.Hardware.Interfaces.IStateMachine: the tester's PLC state machine.
namespace GALMEZA.Hardware.Interfaces;

/// <summary>
/// The tester's state machine.
/// </summary>
public interface IStateMachine
{
    /// <summary>
    /// Writes a value to a memory address of the tester.
    /// </summary>
    void WriteMemory(int address, int value);

    /// <summary>
    /// Tells the tester the barcodes were accepted.
    /// </summary>
    void BarcodeAck();

    /// <summary>
    /// Tells the tester the barcodes were refused.
    /// </summary>
    void BarcodeNack();
}
