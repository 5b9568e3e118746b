namespace GALMEZA.TestExecutive.Core.Interfaces;

/// <summary>
/// Debug commands of a step sequence: pause a run and resume it by continue or by one step.
/// </summary>
public interface IStepSequenceDebugger
{
    /// <summary>
    /// Pauses the run before its next step.
    /// </summary>
    /// <returns><see langword="true"/> when a run will pause.</returns>
    bool Pause();

    /// <summary>
    /// Resumes a paused run until its next breakpoint or its end.
    /// </summary>
    /// <returns><see langword="true"/> when a paused run was resumed.</returns>
    bool Continue();

    /// <summary>
    /// Resumes a paused run and stops at the next step reached.
    /// </summary>
    bool StepInto();

    /// <summary>
    /// Resumes a paused run and stops at the next step on the same level or above.
    /// </summary>
    bool StepOver();

    /// <summary>
    /// Resumes a paused run and stops at the next step above the current level.
    /// </summary>
    bool StepOut();
}
