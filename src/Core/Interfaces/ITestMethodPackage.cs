namespace GALMEZA.TestExecutive.Core.Interfaces;

/// <summary>
/// An older test method package whose public methods StepExecutionResult M(StepExecutionInput) are discovered
/// by reflection.
/// </summary>
public interface ITestMethodPackage : ITestMethods
{
}
