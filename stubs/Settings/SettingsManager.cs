// Stands in for the maker's GALMEZA.Settings.Manager SettingsManager: the station's settings, read from one JSON
// file (the path in the environment variable TE_SETTINGS, else TestExecutive.settings.json in the working
// folder); a missing file means defaults.
using Newtonsoft.Json;

namespace GALMEZA.Settings.Manager;

/// <summary>
/// Holds the station's settings, read once from a JSON file.
/// </summary>
public class SettingsManager
{
    /// <summary>The environment variable that names the settings file.</summary>
    private const string SettingsFileVariable = "TE_SETTINGS";

    /// <summary>The settings file used when the environment variable is not set.</summary>
    private const string DefaultSettingsFile = "TestExecutive.settings.json";

    private static readonly object InstanceLock = new();
    private static SettingsManager _instance;

    /// <summary>
    /// The settings of this process, read from the settings file on first use.
    /// </summary>
    public static SettingsManager Instance
    {
        get
        {
            lock (InstanceLock)
            {
                return _instance ??= Load(GetSettingsFilePath());
            }
        }
    }

    /// <summary>
    /// The SQLite database file of the test executive.
    /// </summary>
    public string DatabaseFile { get; set; } = "TestExecutive.db";

    /// <summary>
    /// The number of nests of the station.
    /// </summary>
    public int NestCount { get; set; } = 1;

    /// <summary>
    /// The barcode reading settings.
    /// </summary>
    public BarcodeSettings BarcodeSettings { get; set; } = new();

    /// <summary>
    /// The WebXplorer query settings; null when the station has none.
    /// </summary>
    public HttpQuerySettings HttpQuerySettings { get; set; }

    /// <summary>
    /// Gets the path of the settings file: the environment variable's value, else the default file in the
    /// working folder.
    /// </summary>
    /// <returns>The settings file path.</returns>
    private static string GetSettingsFilePath()
    {
        var path = Environment.GetEnvironmentVariable(SettingsFileVariable);
        return string.IsNullOrWhiteSpace(path) ? Path.Combine(Directory.GetCurrentDirectory(), DefaultSettingsFile) : path;
    }

    /// <summary>
    /// Reads settings from a JSON file; a missing file gives the defaults.
    /// </summary>
    /// <param name="path">The settings file path.</param>
    /// <returns>The settings.</returns>
    private static SettingsManager Load(string path)
    {
        if (!File.Exists(path)) return new SettingsManager();

        return JsonConvert.DeserializeObject<SettingsManager>(File.ReadAllText(path)) ?? new SettingsManager();
    }
}
