using System.ComponentModel.DataAnnotations.Schema;
using GALMEZA.MVVM;

namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// A step of a script: a node of the script's tree that may call a test method and may enter a state before it
/// runs. Raises <see cref="BindableBase.PropertyChanged"/> for the flags the views and the engine watch.
/// </summary>
public class Step : BindableBase
{
    /// <summary>
    /// The name of the child of a state's root step that holds the enter sequence.
    /// </summary>
    public const string StateEnterStepName = "Enter State";

    /// <summary>
    /// The name of the child of a state's root step that holds the leave sequence.
    /// </summary>
    public const string StateLeaveStepName = "Leave State";

    private bool _hasBreakpoint;
    private bool _isExpanded;
    private bool _isSelected;
    private bool? _passed;

    /// <summary>
    /// The database key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The step name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The position of the step among its siblings.
    /// </summary>
    public int Position { get; set; }

    /// <summary>
    /// The key of the script the step belongs to.
    /// </summary>
    public int ScriptId { get; set; }

    /// <summary>
    /// The script the step belongs to.
    /// </summary>
    public Script Script { get; set; }

    /// <summary>
    /// The key of the parent step; null for the root step.
    /// </summary>
    public int? StepIdParent { get; set; }

    /// <summary>
    /// The parent step; null for the root step.
    /// </summary>
    public Step Parent { get; set; }

    /// <summary>
    /// The child steps.
    /// </summary>
    public ICollection<Step> Children { get; set; } = new List<Step>();

    /// <summary>
    /// The key of the test method the step calls, if any.
    /// </summary>
    public int? MethodId { get; set; }

    /// <summary>
    /// The test method the step calls, if any.
    /// </summary>
    public Method Method { get; set; }

    /// <summary>
    /// The key of the state the step enters before it runs, if any.
    /// </summary>
    public int? StateId { get; set; }

    /// <summary>
    /// The state (a script with <see cref="DB.Script.IsState"/>) the step enters before it runs, if any.
    /// </summary>
    public Script State { get; set; }

    /// <summary>
    /// The values the step gives its method's parameters.
    /// </summary>
    public ICollection<ParameterValue> ParameterValues { get; set; } = new List<ParameterValue>();

    /// <summary>
    /// Whether the step runs.
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Whether the step is marked as deleted.
    /// </summary>
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Whether a failed step is run again until it passes, within <see cref="MaxAttempts"/> and <see cref="Timeout"/>.
    /// </summary>
    public bool RunUntilPassed { get; set; }

    /// <summary>
    /// The most attempts a step run until passed may take; zero or less means no limit.
    /// </summary>
    public int MaxAttempts { get; set; } = 1;

    /// <summary>
    /// The most time, in milliseconds, a step run until passed may take; zero or less means no limit.
    /// </summary>
    public int Timeout { get; set; }

    /// <summary>
    /// Whether a failure of the step discards the rest of its group.
    /// </summary>
    public bool DiscardGroupOnFail { get; set; }

    /// <summary>
    /// When the children of the step run.
    /// </summary>
    public ChildrenExecuteCondition ExecChildrenCond { get; set; } = ChildrenExecuteCondition.Always;

    /// <summary>
    /// Whether the step's result is taken from its children.
    /// </summary>
    public bool UseChildrenResult { get; set; }

    /// <summary>
    /// Whether the step's result goes into the reports.
    /// </summary>
    public bool ReportResults { get; set; } = true;

    /// <summary>
    /// Whether at least one child is enabled.
    /// </summary>
    [NotMapped]
    public bool HasEnabledChildren => Children?.Any(s => s.IsEnabled) ?? false;

    /// <summary>
    /// Whether a run pauses before the step.
    /// </summary>
    [NotMapped]
    public bool HasBreakpoint
    {
        get => _hasBreakpoint;
        set => SetProperty(ref _hasBreakpoint, value);
    }

    /// <summary>
    /// Whether the step is shown expanded in a tree.
    /// </summary>
    [NotMapped]
    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetProperty(ref _isExpanded, value);
    }

    /// <summary>
    /// Whether the step is selected in a tree.
    /// </summary>
    [NotMapped]
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// The result shown for the step: true passed, false failed, null not run.
    /// </summary>
    [NotMapped]
    public bool? Passed
    {
        get => _passed;
        set => SetProperty(ref _passed, value);
    }

    /// <summary>
    /// Clears the result shown for the step.
    /// </summary>
    public void ClearPassedFlag()
    {
        Passed = null;
    }

    /// <summary>
    /// Expands every ancestor of the step, so that the step is shown.
    /// </summary>
    public void ExpandParent()
    {
        for (var parent = Parent; parent != null; parent = parent.Parent)
        {
            parent.IsExpanded = true;
        }
    }

    /// <summary>
    /// Gets the path of the step in its tree: the root first, the step last.
    /// </summary>
    /// <returns>The steps from the root to this step.</returns>
    public IEnumerable<Step> GetStepNodePath()
    {
        var path = new Stack<Step>();
        for (var step = this; step != null; step = step.Parent)
        {
            path.Push(step);
        }
        return path;
    }
}
