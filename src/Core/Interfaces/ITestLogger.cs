using GALMEZA.TestExecutive.Core.Models;

namespace GALMEZA.TestExecutive.Core.Interfaces;

/// <summary>
/// Receives the log entries of a test run.
/// </summary>
public interface ITestLogger
{
    /// <summary>
    /// Adds a log entry.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="severity">The message severity.</param>
    void AddLogEntry(string message, TestLogMessageSeverity severity = TestLogMessageSeverity.Info);
}
