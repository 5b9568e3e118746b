// Stands in for the maker's GALMEZA.CommonModels.TestRuns.Transport TransportTestRun: a detached copy of a
// finished test run, handed to reporting.
using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.CommonModels.TestRuns.Transport;

/// <summary>
/// A copy of a reportable test run that does not change when the source run changes.
/// </summary>
public class TransportTestRun : ITEReportableTestRun
{
    /// <summary>
    /// Copies the values and the step reports of a reportable run.
    /// </summary>
    public TransportTestRun(ITEReportableTestRun run)
    {
        ArgumentNullException.ThrowIfNull(run);
        Passed = run.Passed;
        ScriptName = run.ScriptName;
        Nest = run.Nest;
        Barcode = run.Barcode;
        ErrorDetails = run.ErrorDetails;
        StepResults = (run.StepResults ?? []).Select(step => new TransportStepResult(step)).ToArray();
    }

    /// <inheritdoc/>
    public bool Passed { get; }

    /// <inheritdoc/>
    public string ScriptName { get; }

    /// <inheritdoc/>
    public int Nest { get; }

    /// <inheritdoc/>
    public string Barcode { get; }

    /// <inheritdoc/>
    public string ErrorDetails { get; }

    /// <inheritdoc/>
    public IEnumerable<ITEReportableStepResult> StepResults { get; }

    private sealed class TransportStepResult : ITEReportableStepResult
    {
        private readonly string _report;

        public TransportStepResult(ITEReportableStepResult source)
        {
            Passed = source.Passed;
            _report = source.GetMinimalResultReport();
        }

        public bool Passed { get; }

        public string GetMinimalResultReport() => _report;
    }
}
