namespace GALMEZA.TestExecutive.Core.Models;

/// <summary>
/// One entry of a test log.
/// </summary>
/// <param name="Id">The entry id.</param>
/// <param name="Message">The logged text.</param>
/// <param name="Severity">The entry severity.</param>
/// <param name="Time">When the entry was logged.</param>
public sealed record TestLogMessage(int Id, string Message, TestLogMessageSeverity Severity, DateTime Time);
