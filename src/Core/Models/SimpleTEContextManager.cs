using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Services;

namespace GALMEZA.TestExecutive.Core.Models;

/// <summary>
/// Keeps one database context for all the work: the one given, or a <see cref="TEDatabaseService"/> it makes on
/// first use.
/// </summary>
public class SimpleTEContextManager : ITEContextManager
{
    private ITEDatabaseService _context;
    private bool _ownsContext;

    /// <summary>
    /// Initializes a manager that makes its context on first use.
    /// </summary>
    public SimpleTEContextManager() : this(null)
    {
    }

    /// <summary>
    /// Initializes a manager on a context.
    /// </summary>
    /// <param name="context">The context to use; null makes one on first use.</param>
    public SimpleTEContextManager(ITEDatabaseService context)
    {
        _context = context;
    }

    /// <inheritdoc/>
    public ITEDatabaseService Context
    {
        get
        {
            TryGenerateNewContext();
            return _context;
        }
    }

    /// <summary>
    /// Makes the context only when there is none yet; the one context is kept for all the work.
    /// </summary>
    /// <returns>True if the context was made now, false if it already existed.</returns>
    public bool TryGenerateNewContext()
    {
        if (_context != null) return false;

        _context = new TEDatabaseService();
        _ownsContext = true;
        return true;
    }

    /// <summary>
    /// Disposes the context if the manager made it; a context given to it is left to its owner.
    /// </summary>
    public void Dispose()
    {
        if (_ownsContext) _context?.Dispose();
        _context = null;
        _ownsContext = false;
        GC.SuppressFinalize(this);
    }
}
