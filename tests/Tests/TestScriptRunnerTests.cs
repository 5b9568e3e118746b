/*
 * Unit tests that drive `TestScriptRunner` directly on scripts built in memory. `Run` registers
 * the local `Methods` package in a catalog, loads it with fresh resources and runs the script. It
 * also records every step the traveler reaches. The tests then read the package's `Calls` list,
 * the runner's state or the `TestRun` from `GenerateTestRun`, and cover child conditions, retries,
 * states, missing methods, breakpoints and cancellation.
 */
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Tests;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Core.Models.Tests;
using GALMEZA.TestExecutive.Core.Variable;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Tests;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Tests;

public class TestScriptRunnerTests
{
    private sealed class Methods : TestMethodResourceContainer, IExplicitTestMethods
    {
        public List<string> Calls { get; } = [];
        public Action OnPass { get; set; }

        public IEnumerable<TestMethodRegistration> GetTestMethodRegistrations()
        {
            yield return new("Pass", input =>
            {
                Calls.Add(input.StepName);
                OnPass?.Invoke();
                // Returns the step's Text parameter as the result details.
                return StepExecutionResult.CreatePassedResult(input.GetStepParameterValue("Text"));
            });
            yield return new("Fail", input => { Calls.Add(input.StepName); return StepExecutionResult.CreateFailedResult("bad"); });
        }
    }

    private readonly Methods _methods = new();
    private readonly List<Step> _reached = [];
    /// <summary>
    /// Script ids and step ids come from this one counter. `NewScript` builds the name after the
    /// increment, so the first script is Id 1 named "S2".
    /// </summary>
    private int _nextId = 1;

    private Script NewScript(bool isState = false)
    {
        var script = new Script { Id = _nextId++, Name = "S" + _nextId, IsState = isState };
        AddStep(script, null, "Root");
        return script;
    }

    private Step AddStep(Script script, Step parent, string name, string method = null, Action<Step> setup = null)
    {
        var step = new Step
        {
            Id = _nextId++, Name = name, Script = script, ScriptId = script.Id, Parent = parent, StepIdParent = parent?.Id,
            Position = parent?.Children.Count ?? 0, Method = method == null ? null : new Method { Name = method }
        };
        parent?.Children.Add(step);
        script.Steps.Add(step);
        setup?.Invoke(step);
        return step;
    }

    // Built as TestManager.CreatePanelRunner builds it: a catalog with the package, loaded with the resources.
    private TestScriptRunner Run(Script script, CancellationToken token = default)
    {
        var catalog = new TestMethodSetContainer();
        catalog.RegisterTestMethods(_methods);
        var resources = new TestMethodResources
        {
            SerialCode = "SN1", VariableManager = new TestVariableManager(), PanelVariableManager = new TestVariableManager(),
            TestLogger = new TestLogger(), CancellationToken = token
        };
        catalog.LoadProperties(resources);
        // The callback records every step the traveler reaches, including steps the debugger steps
        // over.
        var runner = new TestScriptRunner(0, resources.SerialCode, script, catalog, traveler =>
        {
            if (traveler.CurrentStep != null) _reached.Add(traveler.CurrentStep);
        }, cancellationToken: token, logger: resources.TestLogger);
        // Runs until the script ends or pauses at a breakpoint, as the breakpoint test shows.
        runner.RunScript();
        return runner;
    }

    [Fact]
    public void APassingScriptGivesAPassedRunWithOneResultPerReportedStep()
    {
        var script = NewScript();
        var root = script.GetRootStep();
        var row = new Data { Value = "Pump", DataTable = new DataTable { Name = "Limits" } };
        row.RowValues.Add(new Data { Value = "from table", Column = new Column { Name = "Value", DataType = DataType.String } });
        // The parameter has data attached, with a DataTable type. The test expects the row's Value
        // column ("from table"), not "own", as the details.
        AddStep(script, root, "A", "Pass", s => s.ParameterValues.Add(new ParameterValue
        {
            IsUserVisible = true, Value = "own", DataId = 1, Data = row,
            MethodParameter = new MethodParameter { Name = "Text", DataType = DataType.DataTable }
        }));
        // Hidden still calls its method but adds no step result, so the run lists only Root and A.
        AddStep(script, root, "Hidden", "Pass", s => s.ReportResults = false);

        var run = Run(script).GenerateTestRun();

        Assert.True(run.Passed);
        Assert.Equal(new[] { "Root", "A" }, run.StepResults.Select(r => r.StepName));
        Assert.Equal("from table", run.StepResults[1].Details);
        Assert.Same(run.StepResults[0], run.StepResults[1].Parent);
        Assert.Equal(new[] { "A", "Hidden" }, _methods.Calls);
    }

    [Fact]
    public void AFailingStepFailsTheRunAndItsChildrenRunByTheirCondition()
    {
        var script = NewScript();
        var root = script.GetRootStep();
        // F1 fails and its children run only on pass, so Skipped never runs.
        var onPass = AddStep(script, root, "F1", "Fail", s => s.ExecChildrenCond = ChildrenExecuteCondition.Pass);
        AddStep(script, onPass, "Skipped", "Pass");
        // F2 fails and its children run on fail, so Run runs.
        var onFail = AddStep(script, root, "F2", "Fail", s => s.ExecChildrenCond = ChildrenExecuteCondition.Fail);
        AddStep(script, onFail, "Run", "Pass");
        // G has no method and takes its result from its children. F3 fails with
        // `DiscardGroupOnFail`, so Discarded is not run and G fails.
        var discard = AddStep(script, root, "G", null, s => s.UseChildrenResult = true);
        AddStep(script, discard, "F3", "Fail", s => s.DiscardGroupOnFail = true);
        AddStep(script, discard, "Discarded", "Pass");

        var run = Run(script).GenerateTestRun();

        Assert.False(run.Passed);
        Assert.Equal(new[] { "F1", "F2", "Run", "F3" }, _methods.Calls);
        Assert.StartsWith("First failed step in 'Root' - 'F1': bad", run.ErrorDetails);
        Assert.False(run.StepResults.Single(r => r.StepName == "G").Passed);
    }

    [Fact]
    public void AStepRunUntilPassedStopsAtMaxAttemptsAndAGroupRetryRerunsItsChildren()
    {
        var script = NewScript();
        // G is tried up to twice and F up to three times within each try of G. That gives the
        // calls G, F, F, F twice over.
        var group = AddStep(script, script.GetRootStep(), "G", "Pass", s => { s.RunUntilPassed = true; s.MaxAttempts = 2; s.UseChildrenResult = true; });
        AddStep(script, group, "F", "Fail", s => { s.RunUntilPassed = true; s.MaxAttempts = 3; });

        var runner = Run(script);
        var results = runner.GenerateTestRun().StepResults;

        Assert.Equal(new[] { "G", "F", "F", "F", "G", "F", "F", "F" }, _methods.Calls);
        Assert.Equal(3, results.Single(r => r.StepName == "F").Attempts);
        // G reaches its limit because its children's failure keeps failing it.
        Assert.Equal(StepMaxAttemptsState.MaxAttemptsReached, results.Single(r => r.StepName == "G").MaxAttemptsCondition);
        Assert.False(runner.Result);
    }

    [Fact]
    public void AStateIsEnteredBeforeItsStepAndLeftAtTheEnd()
    {
        var state = NewScript(isState: true);
        // The state's Enter State step runs E1 and its Leave State step runs L1.
        AddStep(state, AddStep(state, state.GetRootStep(), Step.StateEnterStepName), "E1", "Pass");
        AddStep(state, AddStep(state, state.GetRootStep(), Step.StateLeaveStepName), "L1", "Pass");
        var script = NewScript();
        AddStep(script, script.GetRootStep(), "A", "Pass", s => s.State = state);

        var runner = Run(script);

        Assert.True(runner.Result);
        Assert.Equal(new[] { "E1", "A", "L1" }, _methods.Calls);
        Assert.Equal(new[] { StateRequestType.Enter, StateRequestType.Exit }, runner.GetStateRequestList().Select(r => r.RequestType));
        Assert.All(runner.GetStateRequestList(), r => Assert.True(r.Result));
        // No state stays active once the run has ended.
        Assert.Null(runner.CurrentState);
    }

    [Fact]
    public void AStepWhoseMethodIsNotRegisteredFailsNamingTheMethod()
    {
        var script = NewScript();
        // No method named Missing is registered, so the step fails with `MethodNotFound`.
        AddStep(script, script.GetRootStep(), "A", "Missing");

        var run = Run(script).GenerateTestRun();
        var result = run.StepResults.Single(r => r.StepName == "A");

        Assert.False(run.Passed);
        Assert.Equal(StepFailType.MethodNotFound, result.FailType);
        Assert.Contains("<Missing>", result.Details);
    }

    [Fact]
    public void ABreakpointPausesAndStepOverAndContinueResume()
    {
        var script = NewScript();
        var root = script.GetRootStep();
        // The breakpoint on A pauses the run before A is called.
        var a = AddStep(script, root, "A", "Pass", s => s.HasBreakpoint = true);
        var b = AddStep(script, root, "B", "Pass");
        AddStep(script, b, "B1", "Pass");
        var c = AddStep(script, root, "C", "Pass");

        var runner = Run(script);
        Assert.True(runner.IsPaused);
        Assert.Same(a, runner.CurrentDebugStep);
        Assert.Empty(_methods.Calls);

        // The first StepOver runs A and stops at B. The second runs B with B1 and stops at C.
        Assert.True(runner.StepOver());
        Assert.Same(b, runner.CurrentDebugStep);
        Assert.True(runner.StepOver());
        Assert.Same(c, runner.CurrentDebugStep);
        Assert.Equal(new[] { "A", "B", "B1" }, _methods.Calls);

        Assert.True(runner.Continue());
        Assert.True(runner.Finished);
        Assert.True(runner.Result);
        Assert.False(runner.Continue());
        // B1 appears among the reached steps although the debugger never stopped on it.
        Assert.Equal(new[] { root, a, b, b.Children.Single(), c }, _reached);
    }

    [Fact]
    public void CancellationEndsTheRunAsFailed()
    {
        using var cancellation = new CancellationTokenSource();
        var script = NewScript();
        AddStep(script, script.GetRootStep(), "A", "Pass");
        AddStep(script, script.GetRootStep(), "B", "Pass");
        // Cancels from inside A, so B is never called and the run ends failed.
        _methods.OnPass = cancellation.Cancel;

        var runner = Run(script, cancellation.Token);

        Assert.True(runner.Finished);
        Assert.Equal(new[] { "A" }, _methods.Calls);
        Assert.False(runner.GenerateTestRun().Passed);
        Assert.Contains("cancelled", runner.ErrorMessage);
    }
}
