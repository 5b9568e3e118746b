namespace GALMEZA.TestExecutive.Core.Models.Tests;

/// <summary>
/// One test method of a package: the name steps call it by and the callback that runs it.
/// </summary>
/// <param name="Name">The method name, as stored in the database (case-sensitive).</param>
/// <param name="Callback">The callback that runs the method.</param>
public sealed record TestMethodRegistration(string Name, Func<StepExecutionInput, StepExecutionResult> Callback)
{
    /// <summary>
    /// Gets the method name.
    /// </summary>
    public string Name { get; } = string.IsNullOrWhiteSpace(Name) ? throw new ArgumentException("A method name is required.", nameof(Name)) : Name;

    /// <summary>
    /// Gets the callback that runs the method.
    /// </summary>
    public Func<StepExecutionInput, StepExecutionResult> Callback { get; } = Callback ?? throw new ArgumentNullException(nameof(Callback));
}
