using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Core.TestLogger;

namespace GALMEZA.TestExecutive.Tests;

/// <summary>
/// Represents the method, the recepient of a log entities in the script runner.
/// </summary>
public class TestLogger : TestLoggerBase
{
    /// <summary>
    /// Initializes a new test logger.
    /// </summary>
    public TestLogger() : base()
    {
    }

    /// <summary>
    /// Accepts a log entry without recording it.
    /// </summary>
    /// <param name="id">The log id.</param>
    /// <param name="message">The message to log.</param>
    /// <param name="severity">The message severity.</param>
    public override void AddLogEntry(int id, string message,
        TestLogMessageSeverity severity = TestLogMessageSeverity.Info)
    {
    }

    /// <summary>
    /// Discards the message as well; this logger records nothing.
    /// </summary>
    public override void AddLogEntry(string message,
        TestLogMessageSeverity severity = TestLogMessageSeverity.Info)
    {
    }

    /// <summary>
    /// Accepts a range of log entries without recording them.
    /// </summary>
    /// <param name="entries">The list of log messages.</param>
    /// <exception cref="ArgumentNullException">The list is null.</exception>
    public override void AddLogEntryRange(IEnumerable<TestLogMessage> entries)
    {
        // Nothing is stored, but a null list is still rejected, as with other loggers.
        if (entries == null) throw new ArgumentNullException(nameof(entries));
    }
    
    /// <summary>
    /// Entries are never stored here, so what this returns depends only on the base class.
    /// </summary>
    public override TestLogMessage? SelectEntry(int logId)
    {
        return base.SelectEntry(logId);        
    }

    /// <summary>
    /// No activity on log clearing.
    /// </summary>
    public override void ClearLog()
    {
    }
}
