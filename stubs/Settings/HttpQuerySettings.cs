// Stands in for the maker's HTTP query settings of GALMEZA.Settings: where the WebXplorer server is and whether
// serials are checked there before a start.
namespace GALMEZA.Settings.Manager;

/// <summary>
/// The WebXplorer query settings of the station.
/// </summary>
public class HttpQuerySettings
{
    /// <summary>
    /// The server address, with its port, e.g. 127.0.0.1:5080.
    /// </summary>
    public string Ip { get; set; }

    /// <summary>
    /// Whether each serial's last result is queried before a start.
    /// </summary>
    public bool QueryBarcodes { get; set; }
}
