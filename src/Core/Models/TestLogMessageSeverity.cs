namespace GALMEZA.TestExecutive.Core.Models;

/// <summary>
/// Severity of a test log entry.
/// </summary>
public enum TestLogMessageSeverity
{
    Info,
    Warning,
    Error,
    Failure
}
