using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Interfaces.Tests;
using GALMEZA.TestExecutive.DB;
using Script = GALMEZA.TestExecutive.DB.Script;

namespace GALMEZA.TestExecutive.Interfaces.Tests;

/// <summary>
/// Represents a test coordinator interface for synchronized nest tests..
/// </summary>
public interface ITestManagerService
{
    /// <summary>
    /// Hold the global status of the station.
    /// </summary>
    string GlobalStatus { get; set; }

    /// <summary>
    /// The managers by nest.
    /// </summary>
    IEnumerable<ITestManager> TestManagers { get; }

    /// <summary>
    /// The number of nests assigned to the station.
    /// </summary>
    int NestCount { get; }

    /// <summary>
    /// The scanned serialcode of the nest.
    /// </summary>
    /// <param name="nestIndex">The nest index.</param>
    /// <returns>The scanned serial code, if any.</returns>
    string GetSerialCode(int nestIndex);

    /// <summary>
    /// Current status for a nest.
    /// </summary>
    /// <param name="nest">The nest index.</param>
    /// <returns>The nest status.</returns>
    string GetSingleNestStatus(int nest);

    /// <summary>
    /// Gets the status of all nests.
    /// </summary>
    /// <returns>The global station of the station.</returns>
    string GetAllNestStatus();

    /// <summary>
    /// Establish current status for a nest.
    /// </summary>
    /// <param name="nest">The nest index.</param>
    /// <param name="status">The nest status.</param>
    void SetSingleNestStatus(int nest, string status);

    /// <summary>
    /// Sets nest serial code.
    /// </summary>
    /// <param name="nest">The nest index.</param>
    /// <param name="serialCode">The serialcode.</param>
    void SetSingleNestSerialCode(int nest, string serialCode);

    /// <summary>
    /// Sets the status of all nest.
    /// </summary>
    /// <param name="status">The nest status.</param>
    void SetAllNestStatus(string status);

    /// <summary>
    /// Loads a script for running.
    /// </summary>
    /// <param name="scriptId">The script id.</param>
    /// <param name="keepBreakpointData">Specifies whether to keep the breakpoint data wghen loading.</param>
    /// <param name="keepIsExpandedData">Specified whether to keep the tree hierarchy expansion data when loading.</param>
    /// <returns>True if the Script was loaded, false otherwise. </returns>
    bool LoadScript(int scriptId, bool keepBreakpointData = false, bool keepIsExpandedData = false);

    /// <summary>
    /// Loads a script for running.
    /// </summary>
    /// <param name="script">The script.</param>
    /// <param name="keepBreakpointData">Specifies whether to keep the breakpoint data wghen loading.</param>
    /// <param name="keepIsExpandedData">Specified whether to keep the tree hierarchy expansion data when loading.</param>
    /// <returns>True if the Script was loaded, false otherwise. </returns>
    bool LoadScript(Script script, bool keepBreakpointData = false, bool keepIsExpandedData = false)
    {
        // The default implementation loads by Id only. The in-memory script object itself is not
        // used, so unsaved edits to it are not loaded.
        ArgumentNullException.ThrowIfNull(script);
        return LoadScript(script.Id, keepBreakpointData, keepIsExpandedData);
    }

    /// <summary>
    /// Loads a script for running.
    /// </summary>
    /// <param name="scriptId">The script id.</param>
    /// <param name="keepBreakpointData">Specifies whether to keep the breakpoint data wghen loading.</param>
    /// <param name="keepIsExpandedData">Specified whether to keep the tree hierarchy expansion data when loading.</param>
    /// <returns>True if the Script was loaded, false otherwise. </returns>
    Task<bool> LoadScriptAsync(int scriptId, bool keepBreakpointData = false, bool keepIsExpandedData = false);

    /// <summary>
    /// Loads a script for running.
    /// </summary>
    /// <param name="script">The script.</param>
    /// <param name="keepBreakpointData">Specifies whether to keep the breakpoint data wghen loading.</param>
    /// <param name="keepIsExpandedData">Specified whether to keep the tree hierarchy expansion data when loading.</param>
    /// <returns>True if the Script was loaded, false otherwise. </returns>
    Task<bool> LoadScriptAsync(Script script, bool keepBreakpointData = false, bool keepIsExpandedData = false)
    {
        ArgumentNullException.ThrowIfNull(script);
        // Like the synchronous overload, this loads only by Id and does not use the passed script
        // instance.
        return LoadScriptAsync(script.Id, keepBreakpointData, keepIsExpandedData);
    }

    /// <summary>
    /// Gets the current model provider.
    /// </summary>
    /// <returns>The current provider if it was succesuflly retrieved, false otherwise.</returns>
    ITEModelDataProvider GetModelProvider();

    /// <summary>
    /// Adds a test notification handler.
    /// </summary>
    /// <param name="notification">The notification instance.</param>
    void AddNotification(ITestNotification notification);

    /// <summary>
    /// Removes a test notification handler.
    /// </summary>
    /// <param name="notification">The notification instance.</param>
    /// <returns>True if the handler was handled, false otherwise.</returns>
    bool RemoveNotification(ITestNotification notification);

    /// <summary>
    /// Gets a notification of a specific type.
    /// </summary>
    /// <typeparam name="TTestNotification">The type of the registered notification.</typeparam>
    /// <returns>The notification instance, null otherwise.</returns>
    TTestNotification? GetNotification<TTestNotification>() where TTestNotification : class, ITestNotification;
}
