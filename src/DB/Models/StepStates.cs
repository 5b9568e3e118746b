namespace GALMEZA.TestExecutive.DB.Models;

/// <summary>
/// How a step result stands against the step's time limit.
/// </summary>
public enum StepTimeoutState
{
    /// <summary>The step has no time limit.</summary>
    NotApplicable,
    /// <summary>The step ended within its time limit.</summary>
    InTime,
    /// <summary>The step reached its time limit.</summary>
    TimedOut
}

/// <summary>
/// How a step result stands against the step's attempt limit.
/// </summary>
public enum StepMaxAttemptsState
{
    /// <summary>The step has no attempt limit.</summary>
    NotApplicable,
    /// <summary>The step ended with attempts left.</summary>
    BelowMaxAttempts,
    /// <summary>The step used all its attempts.</summary>
    MaxAttemptsReached
}
