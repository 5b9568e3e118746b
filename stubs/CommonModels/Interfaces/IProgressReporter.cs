// Stands in for the maker's GALMEZA.CommonModels.Interfaces.Progress IProgressReporter: receives the progress
// of a long operation such as an import or an export.
namespace GALMEZA.CommonModels.Interfaces.Progress;

/// <summary>
/// Receives the progress of a long operation, in percent.
/// </summary>
public interface IProgressReporter : IProgress<double>
{
}
