// Stand-in for the maker's GALMEZA.CommonModels.Enums StepTreeNodeChangeType: the kind of a move the
// run makes in the step tree, as a debugger records it.
namespace GALMEZA.CommonModels.Enums;

/// <summary>
/// The kind of a move between two steps of a run.
/// </summary>
public enum StepTreeNodeChangeType
{
    /// <summary>To the first child of the step.</summary>
    Child,

    /// <summary>To the next sibling of the step.</summary>
    Sibling,

    /// <summary>To the same step again.</summary>
    Retry,

    /// <summary>Up the tree: an ancestor again, or an ancestor's sibling.</summary>
    Ancestor,

    /// <summary>The run ended after the step.</summary>
    NavigationFinished
}
