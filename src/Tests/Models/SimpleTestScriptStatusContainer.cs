/*
 * Keeps the last reported script runner status and progress in plain properties, starting at Idle
 * with zero progress. The setters only overwrite values: progress is not range-checked and no
 * change notification is raised.
 */
using GALMEZA.TestExecutive.Tests.Interfaces;

namespace GALMEZA.TestExecutive.Tests.Models
{
    public class SimpleTestScriptStatusContainer : ITestScriptStatusReporter
    {
        public double Progress { get; set; }
        public ScriptRunnerStatus Status { get; set; }

        public SimpleTestScriptStatusContainer()
        {
            Progress = 0;
            Status = ScriptRunnerStatus.Idle;
        }

        public void SetStatusAndProgress(ScriptRunnerStatus status, double progress)
        {
            Status = status;
            Progress = progress;
        }

        public void SetStatus(ScriptRunnerStatus status)
        {
            Status = status;
        }

        public void SetProgress(double progress)
        {
            Progress = progress;
        }
    }
}
