using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// A test script, or a state (a script whose root holds an enter and a leave sequence), with its steps in a tree.
/// </summary>
public class Script : IKeyData, INameData
{
    /// <summary>
    /// The database key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The unique name of the script.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Whether the script is a state that steps enter.
    /// </summary>
    public bool IsState { get; set; }

    /// <summary>
    /// When the script was created.
    /// </summary>
    public DateTime CreateDate { get; set; } = DateTime.Now;

    /// <summary>
    /// All steps of the script, the root and its descendants.
    /// </summary>
    public ICollection<Step> Steps { get; set; } = new List<Step>();

    /// <summary>
    /// Gets the root step: the step of the script with no parent.
    /// </summary>
    /// <param name="skipMarkedForDelete">Whether steps marked as deleted are passed over.</param>
    /// <param name="skipDisabled">Whether disabled steps are passed over.</param>
    /// <returns>The root step, or null when the script has none.</returns>
    public Step GetRootStep(bool skipMarkedForDelete = true, bool skipDisabled = false)
    {
        return Steps?
            .Where(s => s.Parent == null && s.StepIdParent == null)
            .Where(s => !skipMarkedForDelete || !s.IsDeleted)
            .Where(s => !skipDisabled || s.IsEnabled)
            .OrderBy(s => s.Position)
            .FirstOrDefault();
    }

    /// <summary>
    /// Gets the steps of the tree under the root step, the root first, then each subtree in position order.
    /// </summary>
    /// <returns>The steps of the script's tree.</returns>
    public IEnumerable<Step> Flatten()
    {
        var root = GetRootStep();
        return root == null ? [] : FlattenStep(root);
    }

    private static IEnumerable<Step> FlattenStep(Step step)
    {
        yield return step;
        foreach (var child in step.Children.OrderBy(s => s.Position))
        {
            foreach (var descendant in FlattenStep(child)) yield return descendant;
        }
    }
}
