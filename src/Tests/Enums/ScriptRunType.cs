namespace GALMEZA.TestExecutive.Tests.Enums;

/// <summary>
/// How a start request runs the loaded script.
/// </summary>
public enum ScriptRunType
{
    /// <summary>
    /// Runs the script to its end, pausing only at breakpoints.
    /// </summary>
    Full,

    /// <summary>
    /// Starts the script paused at its first step, for stepping.
    /// </summary>
    Debug
}
