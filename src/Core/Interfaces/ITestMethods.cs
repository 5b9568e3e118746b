namespace GALMEZA.TestExecutive.Core.Interfaces;

/// <summary>
/// A package of test methods that a step can call by name.
/// </summary>
public interface ITestMethods
{
    /// <summary>
    /// Gives the package the resources of the nest it runs on: serial, variables, services, logger.
    /// </summary>
    /// <param name="resources">The resources of the run.</param>
    void LoadProperties(ITestMethodsResources resources);
}
