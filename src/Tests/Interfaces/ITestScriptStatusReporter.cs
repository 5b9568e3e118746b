/*
 * Declares status and progress reporting for one script runner, either combined or as separate
 * calls.
 */
using GALMEZA.TestExecutive.Tests.Models;

namespace GALMEZA.TestExecutive.Tests.Interfaces;

public interface ITestScriptStatusReporter
{
    void SetStatusAndProgress(ScriptRunnerStatus status, double progress);
    void SetStatus(ScriptRunnerStatus status);
    void SetProgress(double progress);
}
