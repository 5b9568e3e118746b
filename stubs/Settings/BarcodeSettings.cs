// Stands in for the maker's barcode settings of GALMEZA.Settings: whether serials are read by scanner, and the
// regular expression of each part of a barcode by key (for example "serialNumber").
namespace GALMEZA.Settings.Manager;

/// <summary>
/// The barcode reading settings of the station.
/// </summary>
public class BarcodeSettings
{
    /// <summary>
    /// Whether serials are read by the barcode scanner.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// The regular expression of each barcode part, by key.
    /// </summary>
    public Dictionary<string, string> ParsersDic { get; set; } = new();
}
