using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Interfaces.Tests;

namespace GALMEZA.TestExecutive.Tests.Models;

/// <summary>
/// The status container of one panel runner (unit, setup, teardown or orchestration): it keeps the
/// runner's methods away from the manager itself but still leads them to the panel being run.
/// </summary>
public sealed class PanelWorkerStatus : ITestStatusContainer
{
    private readonly ITestStatusContainer _owner;

    /// <param name="owner">The status container of the resources the runner's were made from.</param>
    public PanelWorkerStatus(ITestStatusContainer owner)
    {
        _owner = owner;
    }

    /// <summary>
    /// Gets the panel a status container leads to: a panel runner's through its owner, a panel manager's
    /// own.
    /// </summary>
    /// <param name="container">The status container of a method package's resources.</param>
    /// <returns>The panel, or null outside a panel.</returns>
    public static PanelContext? GetPanel(ITestStatusContainer container) => container switch
    {
        PanelWorkerStatus worker => GetPanel(worker._owner),
        IPanelTestManager manager => manager.Panel,
        _ => null
    };
}
