namespace GALMEZA.TestExecutive.Core.Interfaces;

/// <summary>
/// Holds the services a station offers to test methods, one per service type.
/// </summary>
public interface ITestServiceManager
{
    /// <summary>
    /// Adds a service or replaces the one of the same type.
    /// </summary>
    void AddOrReplaceService<TService>(TService service) where TService : class;

    /// <summary>
    /// Gets the service of a type, or null when none was added.
    /// </summary>
    TService GetService<TService>() where TService : class;
}
