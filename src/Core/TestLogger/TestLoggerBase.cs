using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;

namespace GALMEZA.TestExecutive.Core.TestLogger;

/// <summary>
/// Keeps the entries of a test log in memory, by id.
/// </summary>
public abstract class TestLoggerBase : ITestLogger
{
    private readonly object _lock = new();
    private readonly List<TestLogMessage> _entries = [];

    /// <summary>
    /// Adds an entry with a given id.
    /// </summary>
    public virtual void AddLogEntry(int id, string message, TestLogMessageSeverity severity = TestLogMessageSeverity.Info)
    {
        lock (_lock) _entries.Add(new TestLogMessage(id, message, severity, DateTime.Now));
    }

    /// <summary>
    /// Adds an entry with the next free id.
    /// </summary>
    public virtual void AddLogEntry(string message, TestLogMessageSeverity severity = TestLogMessageSeverity.Info)
    {
        lock (_lock) _entries.Add(new TestLogMessage(_entries.Count == 0 ? 0 : _entries.Max(e => e.Id) + 1, message, severity, DateTime.Now));
    }

    /// <summary>
    /// Adds a range of entries.
    /// </summary>
    /// <exception cref="ArgumentNullException">The list is null.</exception>
    public virtual void AddLogEntryRange(IEnumerable<TestLogMessage> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        lock (_lock) _entries.AddRange(entries);
    }

    /// <summary>
    /// Gets the last entry with an id, or null when there is none.
    /// </summary>
    public virtual TestLogMessage? SelectEntry(int logId)
    {
        lock (_lock) return _entries.LastOrDefault(entry => entry.Id == logId);
    }

    /// <summary>
    /// Removes all entries.
    /// </summary>
    public virtual void ClearLog()
    {
        lock (_lock) _entries.Clear();
    }
}
