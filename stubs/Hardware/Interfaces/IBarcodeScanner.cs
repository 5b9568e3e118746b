// Stands in for the maker's barcode scanner device interface of GALMEZA.Hardware: one read gives one barcode.
namespace GALMEZA.Hardware.Interfaces;

/// <summary>
/// A barcode scanner.
/// </summary>
public interface IBarcodeScanner
{
    /// <summary>
    /// Waits for one barcode at a nest; null when the scanner gives none.
    /// </summary>
    Task<string> ReadAsync(int nest, CancellationToken cancellationToken);
}
