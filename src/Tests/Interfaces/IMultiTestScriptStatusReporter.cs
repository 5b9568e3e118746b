/*
 * Declares status and progress reporting addressed by nest index, either combined or as separate
 * calls.
 */
using GALMEZA.TestExecutive.Tests.Models;

namespace GALMEZA.TestExecutive.Tests.Interfaces;

public interface IMultiTestScriptStatusReporter
{
    void SetStatusAndProgress(int nest, ScriptRunnerStatus status, double progress);
    void SetStatus(int nest, ScriptRunnerStatus status);
    void SetProgress(int nest, double progress);
}
