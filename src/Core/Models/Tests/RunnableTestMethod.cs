using System.Reflection;
using System.Runtime.ExceptionServices;
using GALMEZA.TestExecutive.Core.Interfaces;

namespace GALMEZA.TestExecutive.Core.Models.Tests;

/// <summary>
/// A registered test method bound to the package that owns it.
/// </summary>
public sealed class RunnableTestMethod
{
    private readonly Func<StepExecutionInput, StepExecutionResult> _callback;

    /// <summary>
    /// Binds an explicitly registered callback to its package.
    /// </summary>
    public RunnableTestMethod(ITestMethods owner, Func<StepExecutionInput, StepExecutionResult> callback)
    {
        Owner = owner ?? throw new ArgumentNullException(nameof(owner));
        _callback = callback ?? throw new ArgumentNullException(nameof(callback));
    }

    /// <summary>
    /// Binds a method found by reflection to its package.
    /// </summary>
    public RunnableTestMethod(MethodInfo method, ITestMethods owner)
        : this(owner, input => Invoke(method ?? throw new ArgumentNullException(nameof(method)), owner, input))
    {
    }

    /// <summary>
    /// Gets the package that owns the method.
    /// </summary>
    public ITestMethods Owner { get; }

    /// <summary>
    /// Runs the method with the input of a step.
    /// </summary>
    public StepExecutionResult Run(StepExecutionInput input) => _callback(input);

    private static StepExecutionResult Invoke(MethodInfo method, ITestMethods owner, StepExecutionInput input)
    {
        try
        {
            return (StepExecutionResult)method.Invoke(owner, [input]);
        }
        catch (TargetInvocationException ex) when (ex.InnerException is not null)
        {
            // The method's own exception is rethrown so the step reports its real cause.
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            throw;
        }
    }
}
