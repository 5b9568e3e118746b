namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// When the children of a step run.
/// </summary>
public enum ChildrenExecuteCondition
{
    /// <summary>The children always run.</summary>
    Always,
    /// <summary>The children run only when the step passed.</summary>
    Pass,
    /// <summary>The children run only when the step failed.</summary>
    Fail
}
