using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Importing.Interfaces
{
    /// <summary>
    /// A script or state read from an import file.
    /// </summary>
    public interface IImportableScript : IImportableItem
    {
        /// <summary>
        /// Whether the item is a state rather than a script.
        /// </summary>
        bool IsState { get; }

        /// <summary>
        /// The root step of the step tree.
        /// </summary>
        IImportableStep MainStep { get; }
    }

    /// <summary>
    /// A script that refers to its methods, states and table rows by name; they must already be in
    /// the database or come earlier in the same import.
    /// </summary>
    public interface IImportableDependentScript : IImportableScript
    {
    }

    /// <summary>
    /// The content of a script file that carries everything its scripts need.
    /// </summary>
    public interface IImportableIndependentScript : IImportableItem
    {
        /// <summary>
        /// The scripts (or states, when states are imported) the file is imported for.
        /// </summary>
        IEnumerable<IImportableScript> Scripts { get; }

        /// <summary>
        /// The methods the steps call.
        /// </summary>
        IEnumerable<IImportableMethod> Methods { get; }

        /// <summary>
        /// The data tables the parameter values read, with the model parameters table.
        /// </summary>
        IEnumerable<IImportableDataTable> Tables { get; }

        /// <summary>
        /// The states the steps call.
        /// </summary>
        IEnumerable<IImportableScript> States { get; }
    }

    /// <summary>
    /// A step of an importable script.
    /// </summary>
    public interface IImportableStep
    {
        /// <summary>
        /// The step name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The place of the step among its siblings.
        /// </summary>
        int Position { get; }

        /// <summary>
        /// Whether the step runs.
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// The timeout of the step.
        /// </summary>
        int Timeout { get; }

        /// <summary>
        /// How many times the step is tried.
        /// </summary>
        int MaxAttempts { get; }

        /// <summary>
        /// Whether a failure discards the group the step belongs to.
        /// </summary>
        bool DiscardGroupOnFail { get; }

        /// <summary>
        /// Whether the step is repeated until it passes.
        /// </summary>
        bool RunUntilPassed { get; }

        /// <summary>
        /// Whether the step takes its result from its children.
        /// </summary>
        bool UseChildrenResult { get; }

        /// <summary>
        /// Whether the step's results are reported.
        /// </summary>
        bool ReportResults { get; }

        /// <summary>
        /// When the children run.
        /// </summary>
        ChildrenExecuteCondition ExecChildrenCond { get; }

        /// <summary>
        /// The name of the method the step calls, empty or null for none.
        /// </summary>
        string MethodName { get; }

        /// <summary>
        /// The name of the state the step calls, empty or null for none.
        /// </summary>
        string StateName { get; }

        /// <summary>
        /// The child steps.
        /// </summary>
        IEnumerable<IImportableStep> Children { get; }

        /// <summary>
        /// The values of the method's parameters.
        /// </summary>
        IEnumerable<IImportablePValue> ParameterValues { get; }
    }

    /// <summary>
    /// The value a step gives one parameter of its method: a literal, or a data table row.
    /// </summary>
    public interface IImportablePValue
    {
        /// <summary>
        /// The name of the method parameter.
        /// </summary>
        string MethodParamName { get; }

        /// <summary>
        /// The literal value, as text.
        /// </summary>
        string RawValue { get; }

        /// <summary>
        /// The table the value is read from, null for a literal.
        /// </summary>
        string DataTableName { get; }

        /// <summary>
        /// The key of the table row the value is read from.
        /// </summary>
        string DataTableKey { get; }

        /// <summary>
        /// Whether the user sees the value; null when the file does not say.
        /// </summary>
        bool? ExplicitIsUserVisible { get; set; }
    }
}
