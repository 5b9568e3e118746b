// Stand-in for the barcode scanner device: a scanner that types, read as one line of standard input per scan.
using GALMEZA.Hardware.Interfaces;

namespace GALMEZA.Hardware;

/// <summary>
/// Reads each barcode as one line of standard input.
/// </summary>
public class ConsoleBarcodeScanner : IBarcodeScanner
{
    private readonly TextReader _input;

    /// <summary>
    /// Initializes a scanner reading the given input, standard input by default.
    /// </summary>
    public ConsoleBarcodeScanner(TextReader input = null)
    {
        _input = input ?? Console.In;
    }

    /// <summary>
    /// Reads the next line; null at the end of the input.
    /// </summary>
    public async Task<string> ReadAsync(int nest, CancellationToken cancellationToken)
    {
        return await _input.ReadLineAsync(cancellationToken);
    }
}
