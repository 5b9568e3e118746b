namespace GALMEZA.TestExecutive.Core.Enums;

/// <summary>
/// How a paused script resumes.
/// </summary>
public enum ScriptOperation
{
    Continue,
    StepInto,
    StepOver,
    StepOut
}
