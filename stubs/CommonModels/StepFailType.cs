// Stands in for the maker's GALMEZA.CommonModels.Tests StepFailType enum: why a step failed.
namespace GALMEZA.CommonModels.Tests;

/// <summary>
/// The reason a step failed or did not run.
/// </summary>
public enum StepFailType
{
    /// <summary>The step was skipped.</summary>
    Skipped,
    /// <summary>No registered test method has the step's method name.</summary>
    MethodNotFound,
    /// <summary>The test method ran and gave a negative result.</summary>
    MethodNegativeResult,
    /// <summary>The test failed, e.g. leaving a state failed.</summary>
    TestFail,
    /// <summary>A sequence run by the step (such as entering a state) failed.</summary>
    SequenceFail,
    /// <summary>The script is not valid for this version, e.g. a state inside a state.</summary>
    VersioningError
}
