using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.Core.Interfaces;

namespace GALMEZA.TestExecutive.Core.Models.Tests;

/// <summary>
/// A settable set of test method resources, for runs that do not use the nest's own.
/// </summary>
public class TestMethodResources : ITestMethodsResources
{
    /// <inheritdoc/>
    public int Nest { get; set; }

    /// <inheritdoc/>
    public string SerialCode { get; set; }

    /// <inheritdoc/>
    public int? VirtualNestIndex { get; set; }

    /// <inheritdoc/>
    public ITestVariableManager VariableManager { get; set; }

    /// <inheritdoc/>
    public ITestVariableManager PanelVariableManager { get; set; }

    /// <inheritdoc/>
    public ITestServiceManager ServiceManager { get; set; }

    /// <inheritdoc/>
    public ITEModelDataProvider ModelProvider { get; set; }

    /// <inheritdoc/>
    public ITestLogger TestLogger { get; set; }

    /// <inheritdoc/>
    public ITestStatusContainer TestStatusContainer { get; set; }

    /// <inheritdoc/>
    public CancellationToken CancellationToken { get; set; }
}
