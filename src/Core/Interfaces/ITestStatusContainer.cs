namespace GALMEZA.TestExecutive.Core.Interfaces;

/// <summary>
/// Marks the object that holds the status of a run; test methods reach it through their resources.
/// </summary>
public interface ITestStatusContainer
{
}
