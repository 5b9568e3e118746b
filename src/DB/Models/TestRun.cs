using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.TestExecutive.DB.Models;

/// <summary>
/// The run of a script on one unit, with its step results.
/// </summary>
public class TestRun : ITEReportableTestRun
{
    /// <summary>
    /// The zero-based nest the unit was tested on.
    /// </summary>
    public int Nest { get; set; }

    /// <summary>
    /// The unit's serial code.
    /// </summary>
    public string SerialCode { get; set; }

    /// <summary>
    /// The script run.
    /// </summary>
    public Script Script { get; set; }

    /// <summary>
    /// The name of the script run.
    /// </summary>
    public string ScriptName { get; set; }

    /// <summary>
    /// Whether the run passed.
    /// </summary>
    public bool Passed { get; set; }

    /// <summary>
    /// The error that ended the run, if any.
    /// </summary>
    public string ErrorDetails { get; set; }

    /// <summary>
    /// When the run started.
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// When the run ended.
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// How long the run took, in seconds.
    /// </summary>
    public double DurationInSeconds { get; set; }

    /// <summary>
    /// The step results, in run order.
    /// </summary>
    public List<StepResult> StepResults { get; set; } = [];

    /// <summary>
    /// The unit's code in the report: its serial code.
    /// </summary>
    string ITEReportableTestRun.Barcode => SerialCode;

    /// <summary>
    /// The step results in the report.
    /// </summary>
    IEnumerable<ITEReportableStepResult> ITEReportableTestRun.StepResults => StepResults;
}
