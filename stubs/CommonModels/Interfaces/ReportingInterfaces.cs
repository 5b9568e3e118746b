// Stands in for the maker's GALMEZA.CommonModels.Interfaces reporting contracts: ITEReportableTestRun,
// ITEReportableStepResult, ITesterDefinition.
namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// A test run that a test report can be written from.
/// </summary>
public interface ITEReportableTestRun
{
    /// <summary>Whether the run passed.</summary>
    bool Passed { get; }

    /// <summary>The name of the script run.</summary>
    string ScriptName { get; }

    /// <summary>The zero-based nest the unit was tested on.</summary>
    int Nest { get; }

    /// <summary>The unit's code.</summary>
    string Barcode { get; }

    /// <summary>The error that ended the run, if any.</summary>
    string ErrorDetails { get; }

    /// <summary>The results of the steps.</summary>
    IEnumerable<ITEReportableStepResult> StepResults { get; }
}

/// <summary>
/// A step result that a test report can list.
/// </summary>
public interface ITEReportableStepResult
{
    /// <summary>Whether the step passed.</summary>
    bool Passed { get; }

    /// <summary>
    /// Gets the step's one-line report.
    /// </summary>
    /// <returns>The report line.</returns>
    string GetMinimalResultReport();
}

/// <summary>
/// The tester (station) a test ran on.
/// </summary>
public interface ITesterDefinition
{
    /// <summary>The system name.</summary>
    string Name { get; }

    /// <summary>The system serial number.</summary>
    string SerialNumber { get; }

    /// <summary>The production line.</summary>
    string ProductionLine { get; }
}
