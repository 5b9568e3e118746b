using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Services;

namespace GALMEZA.TestExecutive.Core.Models;

/// <summary>
/// Makes a new <see cref="TEDatabaseService"/> each time it is asked, so that each piece of work reads the database
/// afresh; disposes all of them when disposed.
/// </summary>
public class MultipleTEContextManager : ITEContextManager
{
    private readonly List<ITEDatabaseService> _contexts = [];
    private readonly object _lock = new();
    private ITEDatabaseService _context;

    /// <inheritdoc/>
    public ITEDatabaseService Context
    {
        get
        {
            lock (_lock)
            {
                if (_context == null) TryGenerateNewContext();
                return _context;
            }
        }
    }

    /// <summary>
    /// Makes a new context the current one.
    /// </summary>
    /// <returns>Always true.</returns>
    public bool TryGenerateNewContext()
    {
        lock (_lock)
        {
            _context = new TEDatabaseService();
            _contexts.Add(_context);
            return true;
        }
    }

    /// <summary>
    /// Disposes every context the manager made.
    /// </summary>
    public void Dispose()
    {
        lock (_lock)
        {
            foreach (var context in _contexts) context.Dispose();
            _contexts.Clear();
            _context = null;
        }
        GC.SuppressFinalize(this);
    }
}
