// Stands in for the maker's GALMEZA.CommonModels.Interfaces ITEStepResult: a read-only step result tree.
namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// A read-only step result that knows its parent and children.
/// </summary>
public interface ITEStepResult
{
    /// <summary>
    /// Gets the result of the parent step, or null for a top-level result.
    /// </summary>
    ITEStepResult Parent { get; }

    /// <summary>
    /// Gets the results of the child steps.
    /// </summary>
    IEnumerable<ITEStepResult> Children { get; }
}
