using GALMEZA.TestExecutive.Core.Models.Tests;

namespace GALMEZA.TestExecutive.Core.Interfaces;

/// <summary>
/// A test method package that names each of its methods explicitly instead of being discovered by reflection.
/// </summary>
public interface IExplicitTestMethods : ITestMethods
{
    /// <summary>
    /// Gets one registration per method: the name the steps use and the callback that runs it.
    /// </summary>
    IEnumerable<TestMethodRegistration> GetTestMethodRegistrations();
}
