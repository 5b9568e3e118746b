/*
 * Tests the text report built from a test run. A failing run and a passing run, each with two
 * steps, are rendered under each ReportGenerationOption, and the tests check the lines or the
 * empty flag.
 */
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Reporting;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Reporting;

public class TEReportUtilitiesTests
{
    /// <summary>
    /// Only the Measure step follows the run's result, so a failed run has one passing step and one
    /// failing step with a two-line detail.
    /// </summary>
    private static TestRun CreateRun(bool passed) => new()
    {
        Nest = 1,
        SerialCode = "SN-42",
        ScriptName = "Pump",
        Passed = passed,
        ErrorDetails = passed ? null : "Voltage out of range",
        StepResults =
        [
            new StepResult { StepName = "Power on", Passed = true },
            new StepResult { StepName = "Measure", Passed = passed, Details = passed ? null : "Got 5.1 V\r\nexpected 3.3 V" }
        ]
    };

    [Fact]
    public void AllTestsReportListsTheRunAndEveryStep()
    {
        var report = TEReportUtilities.GenerateTestRunReport(CreateRun(false), ReportGenerationOption.AllTests);

        // Splitting on \n and trimming \r lets the checks hold for either line ending.
        var lines = report.Text.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
        Assert.Contains("Script: \"Pump\"", lines);
        // Nest 1 is shown as Nest: 2, and the CRLF inside the step detail becomes a space.
        Assert.Contains("Nest: 2", lines);
        Assert.Contains("Code: \"SN-42\"", lines);
        Assert.Contains("Error: \"Voltage out of range\".", lines);
        Assert.Contains("Step \"Power on\": PASSED", lines);
        Assert.Contains("Step \"Measure\": FAILED - Got 5.1 V expected 3.3 V", lines);
        Assert.Equal("--- Test Report END    ---", lines[^2]);
    }

    [Fact]
    public void FilteredReportsKeepOnlyMatchingRunsAndFailedSteps()
    {
        var failed = TEReportUtilities.GenerateTestRunReport(CreateRun(false), ReportGenerationOption.FailedTests);
        var passed = TEReportUtilities.GenerateTestRunReport(CreateRun(true), ReportGenerationOption.PassedTests);

        // The failed-only report drops passing steps. A report whose option does not match the
        // run's result, or is Disabled, is empty.
        Assert.DoesNotContain("Power on", failed.Text);
        Assert.Contains("Step \"Measure\": FAILED", failed.Text);
        Assert.Contains("Step \"Power on\": PASSED", passed.Text);
        Assert.True(TEReportUtilities.GenerateTestRunReport(CreateRun(true), ReportGenerationOption.FailedTests).IsEmpty);
        Assert.True(TEReportUtilities.GenerateTestRunReport(CreateRun(false), ReportGenerationOption.PassedTests).IsEmpty);
        Assert.True(TEReportUtilities.GenerateTestRunReport(CreateRun(true), ReportGenerationOption.Disabled).IsEmpty);
    }
}
