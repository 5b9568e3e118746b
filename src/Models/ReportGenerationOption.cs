namespace GALMEZA.TestExecutive.Models;

/// <summary>
/// Which test runs a test report is generated for, and which of their steps it lists.
/// </summary>
public enum ReportGenerationOption
{
    /// <summary>No report is generated.</summary>
    Disabled,
    /// <summary>Reports only passed runs, with all their steps.</summary>
    PassedTests,
    /// <summary>Reports only failed runs, with their failed steps.</summary>
    FailedTests,
    /// <summary>Reports every run, with all its steps.</summary>
    AllTests
}
