/*
 * Lists the statuses a script runner reports, from idle to passed or failed.
 */
namespace GALMEZA.TestExecutive.Tests.Models;

public enum ScriptRunnerStatus
{
    Idle,
    Running,
    Paused,
    Passed,
    Failed
}
