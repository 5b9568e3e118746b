/*
 * Registers a single explicit test method, RunGroup, which reads the GroupKey step parameter and
 * passes it to a delegate given through the internal constructor. The public parameterless
 * constructor leaves that delegate null, so RunGroup then throws, as it also does when
 * VirtualNestIndex is set.
 */
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Core.Models.Tests;

namespace GALMEZA.TestExecutive.Tests;

public sealed class VirtualNestTestMethods : TestMethodResourceContainer, IExplicitTestMethods
{
    public const string RunGroupMethodName = "RunGroup";
    public const string GroupKeyParameter = "GroupKey";
    private readonly Action<string>? runGroup;

    public VirtualNestTestMethods() { }
    internal VirtualNestTestMethods(Action<string>? runGroup) => this.runGroup = runGroup;

    public IEnumerable<TestMethodRegistration> GetTestMethodRegistrations()
    {
        yield return new(RunGroupMethodName, RunGroup);
    }

    public StepExecutionResult RunGroup(StepExecutionInput input)
    {
        ArgumentNullException.ThrowIfNull(input);
        if (VirtualNestIndex is not null || runGroup is null)
            throw new InvalidOperationException("RunGroup is only available inside the prepared physical orchestration script.");
        var groupKey = input.GetStepParameterValue(GroupKeyParameter, true)!;
        runGroup(groupKey);
        // A passed result is returned only after the delegate returns; an exception from the group
        // run propagates instead.
        return StepExecutionResult.CreatePassedResult($"Group '{groupKey}' completed");
    }
}
