// Stand-in for the tester's PLC state machine, which commands a device that is not here: it only logs each call.
using GALMEZA.Hardware.Interfaces;
using Serilog;

namespace GALMEZA.Hardware;

/// <summary>
/// A state machine that logs what it is told.
/// </summary>
public class LoggingStateMachine : IStateMachine
{
    /// <inheritdoc/>
    public void WriteMemory(int address, int value) => Log.Information("PLC memory {Address} = {Value}", address, value);

    /// <inheritdoc/>
    public void BarcodeAck() => Log.Information("PLC barcode ACK");

    /// <inheritdoc/>
    public void BarcodeNack() => Log.Information("PLC barcode NACK");
}
