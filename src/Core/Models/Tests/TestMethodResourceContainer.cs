using GALMEZA.TestExecutive.Core.Interfaces;

namespace GALMEZA.TestExecutive.Core.Models.Tests;

/// <summary>
/// Base of test method packages: keeps the resources the catalog loads into the package.
/// </summary>
public abstract class TestMethodResourceContainer : ITestMethods
{
    /// <summary>
    /// Gets the resources of the run, or null before they are loaded.
    /// </summary>
    public ITestMethodsResources Resources { get; private set; }

    /// <summary>
    /// Gets the virtual nest index the package runs for, or null on a physical nest.
    /// </summary>
    public int? VirtualNestIndex => Resources?.VirtualNestIndex;

    /// <summary>
    /// Gets the status container of the run.
    /// </summary>
    public ITestStatusContainer TestStatusContainer => Resources?.TestStatusContainer;

    /// <inheritdoc/>
    public virtual void LoadProperties(ITestMethodsResources resources)
    {
        Resources = resources ?? throw new ArgumentNullException(nameof(resources));
    }
}
