using System.Collections.Concurrent;
using GALMEZA.TestExecutive.Core.Interfaces;

namespace GALMEZA.TestExecutive.Core.Services;

/// <summary>
/// Keeps one service instance per service type for the test methods of a nest.
/// </summary>
public class TestServiceManager : ITestServiceManager
{
    private readonly ConcurrentDictionary<Type, object> _services = new();

    /// <inheritdoc/>
    public void AddOrReplaceService<TService>(TService service) where TService : class
    {
        _services[typeof(TService)] = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <inheritdoc/>
    public TService GetService<TService>() where TService : class
    {
        return _services.TryGetValue(typeof(TService), out var service) ? (TService)service : null;
    }
}
