using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.TestExecutive.Core.Interfaces;

/// <summary>
/// The resources of one nest (or one virtual nest of a panel) that test methods work with.
/// </summary>
public interface ITestMethodsResources
{
    /// <summary>
    /// Gets the nest index.
    /// </summary>
    int Nest { get; }

    /// <summary>
    /// Gets the serial code of the unit under test.
    /// </summary>
    string SerialCode { get; }

    /// <summary>
    /// Gets the virtual nest index inside a panel, or null on a physical nest.
    /// </summary>
    int? VirtualNestIndex { get; }

    /// <summary>
    /// Gets the variables of the unit.
    /// </summary>
    ITestVariableManager VariableManager { get; }

    /// <summary>
    /// Gets the variables shared by the units of a panel.
    /// </summary>
    ITestVariableManager PanelVariableManager { get; }

    /// <summary>
    /// Gets the services the station offers to test methods.
    /// </summary>
    ITestServiceManager ServiceManager { get; }

    /// <summary>
    /// Gets the provider of the current product model's data.
    /// </summary>
    ITEModelDataProvider ModelProvider { get; }

    /// <summary>
    /// Gets the logger of the run.
    /// </summary>
    ITestLogger TestLogger { get; }

    /// <summary>
    /// Gets the status container of the run.
    /// </summary>
    ITestStatusContainer TestStatusContainer { get; }

    /// <summary>
    /// Gets the token that cancels the run.
    /// </summary>
    CancellationToken CancellationToken { get; }
}
