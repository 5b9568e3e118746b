using GALMEZA.TestExecutive.Core;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Barcode;
using GALMEZA.TestExecutive.Tests.Models;

namespace GALMEZA.TestExecutive.Interfaces.Tests;

/// <summary>
/// Represents a panel test executer.
/// </summary>
public interface IPanelExecutionManager : IPanelTestManager
{
    /// <summary>
    /// Prepares one resolved panel scan as the next panel without running it.
    /// </summary>
    /// <param name="scan">The resolved panel scan.</param>
    /// <returns>The panel context.</returns>
    public PanelContext PreparePanel(ResolvedPanelScan scan)
        => throw new NotSupportedException("This manager does not support automatic panel preparation.");

    /// <summary>
    /// Prepares and runs one resolved panel scan.
    /// </summary>
    /// <param name="scan">The resolved panel scan.</param>
    /// <param name="plan">The execution plan. Null uses the default DB panel-backed plan.</param>
    /// <param name="coordinator">Optional parent-owned coordinator that must be registered before this call.</param>
    /// <returns>The started panel context.</returns>
    PanelContext BeginPanel(
        ResolvedPanelScan scan,
        PanelExecutionPlan? plan,
        PanelExecutionCoordinator? coordinator = null);

    /// <summary>
    /// Runs the prepared panel.
    /// </summary>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>The completed panel result.</returns>
    Task<PanelResult> RunPanelAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Configures a debug panel runner that has one virtual nest instance per unit in the panel.
    /// </summary>
    /// <param name="unitCount">The number of debug units/nests.</param>
    public void ConfigureDebugVirtualNests(int unitCount)
        => throw new NotSupportedException("This manager does not support VirtualNests with optional serials.");

    /// <summary>
    /// Configures one virtual nest instance per unit after prepared panel resolution.
    /// </summary>
    /// <param name="unitCount">The resolved panel unit count.</param>
    public void ConfigureVirtualNests(int unitCount)
        => throw new NotSupportedException("This manager does not support automatic VirtualNests.");

    /// <summary>
    /// Configures a debug panel with known panel/unit serials.
    /// </summary>
    /// <param name="serialCodes">The panel followed by unit serials.</param>
    /// <param name="plan">Optional panel execution plan.</param>
    public void ConfigurePanelDebug(
        IReadOnlyList<string> serialCodes,
        PanelExecutionPlan? plan = null)
        => throw new NotSupportedException("This manager does not support panel debugging.");

    /// <summary>
    /// Configures one virtual nest per resolved panel unit.
    /// </summary>
    /// <param name="serialCodes">Resolved panel unit serials.</param>
    public void ConfigureVirtualNests(IReadOnlyList<string> serialCodes)
        => throw new NotSupportedException("This manager does not support automatic VirtualNests.");

    /// <summary>
    /// Registers a user-provided method factory for execution marshalled to the main thread.
    /// </summary>
    /// <param name="factory">Factory that creates the user method owner on the main thread.</param>
    public void RegisterTestMethodsFactory(Func<IExplicitTestMethods> factory)
        => throw new NotSupportedException("This manager does not support automatic method owners.");
}
