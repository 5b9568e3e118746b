using GALMEZA.TestExecutive.DB.Interfaces;

namespace GALMEZA.TestExecutive.Core.Interfaces;

/// <summary>
/// Hands out the database context a piece of work uses.
/// </summary>
public interface ITEContextManager : IDisposable
{
    /// <summary>
    /// The current database context.
    /// </summary>
    ITEDatabaseService Context { get; }

    /// <summary>
    /// Makes a new database context the current one, where the manager allows it.
    /// </summary>
    /// <returns>True if a new context was made, false if the current one is kept.</returns>
    bool TryGenerateNewContext();
}
