using GALMEZA.CommonModels.Interfaces;
using GALMEZA.TestExecutive.Models;
using System;
using System.Linq;
using System.Text;

namespace GALMEZA.TestExecutive.Reporting
{
    public class TEReportUtilities
    {
        /// <summary>
        /// Generates a test report.
        /// </summary>
        /// <returns>The test report, or an empty report if the run is not to be reported.</returns>
        public static TestExecReport GenerateTestRunReport(
            ITEReportableTestRun testRun, ReportGenerationOption options, ITesterDefinition tester = null)
        {
            switch (options)
            {
                case ReportGenerationOption.Disabled:
                    Serilog.Log.Information("TE reporting is disabled.");
                    return TestExecReport.CreateEmptyReport();

                // Case guards are checked in order, so a run that doesn't match the PassedTests or
                // FailedTests filter returns an empty report here before the matching guards below
                // are reached.
                case ReportGenerationOption.PassedTests when !testRun.Passed:
                // A null testRun throws a NullReferenceException when the guard reads Passed,
                // before CreateValidReport can run its own null check. AllTests is the only option
                // that reaches that check.
                case ReportGenerationOption.FailedTests when testRun.Passed:
                    return TestExecReport.CreateEmptyReport();

                case ReportGenerationOption.PassedTests when testRun.Passed:
                case ReportGenerationOption.FailedTests when !testRun.Passed:
                case ReportGenerationOption.AllTests:
                    return CreateValidReport(testRun, options, tester);

                // Reached only by a value outside the enum's named members, for example an integer
                // cast to ReportGenerationOption.
                default:
                    throw new ArgumentOutOfRangeException($"Report generation option '{options}' is not valid.");
            }
        }

        /// <summary>
        /// Creates a well formatted report to save.
        /// </summary>
        /// <param name="testRun">The test run from which to report.</param>
        /// <param name="options">A flag that determines what information will be reported.</param>
        /// <param name="tester">The tester definition that created the test.</param>
        /// <returns>The created report.</returns>
        private static TestExecReport CreateValidReport(
            ITEReportableTestRun testRun, ReportGenerationOption options, ITesterDefinition tester = null)
        {
            if (testRun == null)
            {
                throw new ArgumentNullException(nameof(testRun));
            }

            var sb = new StringBuilder();

            sb.AppendLine("--- galmeZa TestExecutive v2 ---");
            sb.AppendLine("--- Test Report START  ---");

            if (tester != null)
            {
                sb.AppendLine($"System Name: \"{tester.Name}\"");
                sb.AppendLine($"System S/N:  \"{tester.SerialNumber}\"");
                sb.AppendLine($"Production Line: \"{tester.ProductionLine}\"");
            }

            sb.AppendLine($"Script: \"{testRun.ScriptName}\"");
            // Nest is shown one-based, so nest 0 prints as "Nest: 1". The added "\r\n" plus
            // AppendLine leaves a blank line after it.
            sb.AppendLine($"Nest: {testRun.Nest + 1}\r\n");

            if (!string.IsNullOrEmpty(testRun.Barcode))
            {
                sb.AppendLine($"Code: \"{testRun.Barcode}\"");
            }
            if (!string.IsNullOrWhiteSpace(testRun.ErrorDetails))
            {
                sb.AppendLine($"Error: \"{testRun.ErrorDetails}\".");
            }
            // The builder is passed by ref but never reassigned, so sb keeps the same instance.
            AddStepResultsToContent(testRun.StepResults, options, ref sb);
            sb.AppendLine("--- Test Report END    ---");

            return TestExecReport.CreateReport(sb.ToString());
        }

        /// <summary>
        /// Adds the step results to reporting content.
        /// </summary>
        /// <param name="stepResults">The step results to report.</param>
        /// <param name="options">A flag that determines what information will be reported.</param>
        /// <param name="builder">A <see cref="StringBuilder"/> object to report into.</param>
        private static void AddStepResultsToContent(
            System.Collections.Generic.IEnumerable<ITEReportableStepResult> stepResults,
            ReportGenerationOption options,
            ref StringBuilder builder)
        {
            // Null or empty step results add no step lines, but the end marker is still written.
            if (stepResults == null || !stepResults.Any())
            {
                return;
            }

            foreach (var item in stepResults)
            {
                // With FailedTests, only the failing steps of a failed run are listed. PassedTests
                // and AllTests list every step.
                if (options.Equals(ReportGenerationOption.FailedTests) && item.Passed)
                {
                    continue;
                }

                builder.AppendLine(item.GetMinimalResultReport());
            }
        }
    }
}
