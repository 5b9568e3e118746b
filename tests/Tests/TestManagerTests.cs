/*
 * Holds the `UnitMethods` test package shared with the panel tests and the `TestManager` tests
 * that use it on a single nest. Measure appends to the static `Calls` log and can call an
 * `OnMeasure` hook. `Add` and `Param` build steps in memory. The tests run the manager through an
 * imported script with a state and retries, then through breakpoints, stepping, cancellation and
 * reload.
 */
using GALMEZA.CommonModels.Enums;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Core.Models.Tests;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Importing;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Tests;
using GALMEZA.TestExecutive.Tests.Helpers;
using GALMEZA.TestExecutive.Tests.Models;
using GALMEZA.TestExecutive.UnitTests.Importing;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Tests;

/// <summary>
/// A method package: "Measure" passes below channel 5 unless the unit's serial is BAD; "RunGroup" steps are
/// the panel's own.
/// </summary>
internal sealed class UnitMethods : TestMethodResourceContainer, IExplicitTestMethods
{
    /// <summary>
    /// The lock in Measure guards this list, since panel units, or two managers run with
    /// `Task.WhenAll`, can call Measure at once.
    /// </summary>
    public static readonly List<string> Calls = [];
    public Action<UnitMethods, StepExecutionInput> OnMeasure { get; set; }

    public IEnumerable<TestMethodRegistration> GetTestMethodRegistrations()
    {
        yield return new("Measure", input =>
        {
            // Each field is empty when it has no value. ":Between::g1", for example, has no unit
            // serial or nest but does have a group key.
            lock (Calls) Calls.Add($"{Resources.SerialCode}:{input.StepName}:{this.GetCurrentVirtualNest()?.SerialCode}:{this.GetCurrentGroupKey()}");
            OnMeasure?.Invoke(this, input);
            // A missing Channel counts as 1. Channel 7 therefore fails, as does the serial BAD. A
            // pass carries the unit's serial as its details.
            return int.Parse(input.GetStepParameterValue("Channel") ?? "1") < 5 && Resources.SerialCode != "BAD"
                ? StepExecutionResult.CreatePassedResult(Resources.SerialCode)
                : StepExecutionResult.CreateFailedResult("out of range");
        });
    }

    /// <summary>
    /// The id is the count of steps so far plus 100 times the script id, so the third step of
    /// script 2 gets 202. The position is the number of siblings added before it. A null method
    /// leaves the step with no method.
    /// </summary>
    public static Step Add(Script script, Step parent, string name, string method = "Measure", Action<Step> setup = null)
    {
        var step = new Step
        {
            Id = script.Steps.Count + 100 * script.Id, Name = name, Script = script, ScriptId = script.Id, Parent = parent,
            StepIdParent = parent?.Id, Position = parent?.Children.Count ?? 0, Method = method == null ? null : new Method { Name = method }
        };
        parent?.Children.Add(step);
        script.Steps.Add(step);
        // Runs after the step is in both lists, so `setup` can read its parent and script.
        setup?.Invoke(step);
        return step;
    }

    public static void Param(Step step, string name, string value) =>
        step.ParameterValues.Add(new ParameterValue { IsUserVisible = true, Value = value, MethodParameter = new MethodParameter { Name = name } });
}

[Collection("UnitMethods")]
public class TestManagerTests : ImportTestFiles
{
    private readonly UnitMethods _methods = new();

    /// <summary>
    /// The log is static and shared with `PanelExecutionTests`, so each test clears it in its
    /// constructor.
    /// </summary>
    public TestManagerTests() => UnitMethods.Calls.Clear();

    private TestManager Load(Script script)
    {
        var manager = new TestManager(0, new SimpleTEContextManager(null)) { SerialCode = "SN1" };
        manager.RegisterTestMethods(_methods);
        manager.LoadScript(script);
        return manager;
    }

    /// <summary>
    /// Root holds A, B with its child B1, and C, all of them Measure steps.
    /// </summary>
    private static Script Abc()
    {
        var script = new Script { Id = 1, Name = "Abc" };
        var root = UnitMethods.Add(script, null, "Root", null);
        UnitMethods.Add(script, root, "A");
        UnitMethods.Add(script, UnitMethods.Add(script, root, "B"), "B1");
        UnitMethods.Add(script, root, "C");
        return script;
    }

    /// <summary>
    /// Keeps only the step name from each "serial:step:nest:group" entry.
    /// </summary>
    private static string[] Calls() => UnitMethods.Calls.Select(call => call.Split(':')[1]).ToArray();

    [Fact]
    public async Task AnImportedScriptRunsOnOneNestThroughItsStateAndRetries()
    {
        using var db = OpenDb();
        // Imports Measure with an integer Channel parameter that the script steps below set.
        ImportUtilities.ImportIniOrJson(Write("m.ini", "[Method]\nName=Measure\n[Channel]\nDataType=Int\n"), db);
        ImportUtilities.ImportIniOrJson(Write("s.ini", "[State]\nName=On\n[Main]\n[Main/Enter State]\n[Main/Enter State/Up]\nMethod=Measure\n"
            + "[Main/Leave State]\n[Main/Leave State/Down]\nMethod=Measure\n"), db);
        // Low runs in state On with channel 1 and passes. High uses channel 7 and fails on all
        // three attempts, then Last runs.
        ImportUtilities.ImportIniOrJson(Write("t.ini", "[Script]\nName=Demo\n[Main]\n[Main/Low]\nMethod=Measure\nState=On\nParam.Channel=1\n"
            + "[Main/High]\nMethod=Measure\nParam.Channel=7\nMaxAttempts=3\nRunUntilPassed=1\n[Main/Last]\nMethod=Measure\n"), db);
        var manager = new TestManager(0, new SimpleTEContextManager(db)) { SerialCode = "SN1" };
        var events = new List<string>();
        manager.EventSequenceStart += _ => events.Add("start");
        manager.EventSequenceEnd += m => events.Add("end " + m.IsBusy);
        var demo = db.Scripts.Single(s => s.Name == "Demo").Id;
        // This manager registers no methods, so preparing it must fail and name the method that
        // has no registration.
        var bare = new TestManager(1, new SimpleTEContextManager(db));
        bare.LoadScript(demo);
        manager.RegisterTestMethods(_methods);
        manager.LoadScript(demo);

        // Preparing checks that every step's method is registered.
        Assert.Contains("<Measure> of step 'Low'", Assert.Throws<InvalidOperationException>(() => bare.PrepareOrdinaryRun()).Message);
        await manager.PrepareOrdinaryRunAsync();
        Assert.True(manager.StartOrContinueRun());

        Assert.False(manager.LastRun.Passed);
        // Up enters the state before Low and Down leaves it at the end. High is called three
        // times, its full attempt limit.
        Assert.Equal(["Up", "Low", "High", "High", "High", "Last", "Down"], Calls());
        Assert.Equal([StateRequestType.Enter, StateRequestType.Exit], manager.LastStateRuns.Select(r => r.RequestType));
        Assert.Equal(("High", 3), (manager.FirstFailedStep.StepName, manager.FirstFailedStep.Attempts));
        Assert.Same(manager.FirstFailedStep, manager.LastFailedStep);
        Assert.Equal((ScriptRunnerStatus.Failed, 100d, false), (manager.Status, manager.Progress, manager.IsBusy));
        // The end event already sees the manager as not busy.
        Assert.Equal(["start", "end False"], events);

        // A runner that throws ends the run failed with the error in its report.
        ImportUtilities.ImportIniOrJson(Write("b.ini", "[State]\nName=Bare\n[Main]\n[Main/On]\nMethod=Measure\n"), db);
        // The Bare state has no Enter State step, and the run's error names 'Enter State'.
        ImportUtilities.ImportIniOrJson(Write("u.ini", "[Script]\nName=Broken\n[Main]\n[Main/Power]\nState=Bare\n"), db);
        manager.LoadScript(db.Scripts.Single(s => s.Name == "Broken").Id);
        Assert.True(manager.StartOrContinueRun());
        Assert.Contains("'Enter State'", manager.LastRun.ErrorDetails);
    }

    [Fact]
    public void ABreakpointPausesAndTheDebuggerStepsAndRecordsTheMoves()
    {
        var manager = Load(Abc());
        manager.ScriptToRun.Steps.Single(s => s.Name == "B").HasBreakpoint = true;

        // The debug run pauses before any step calls Measure.
        manager.DebugScript();
        Assert.Equal((ScriptRunnerStatus.Paused, 0), (manager.Status, UnitMethods.Calls.Count));
        Assert.True(manager.StepInto());
        Assert.Empty(UnitMethods.Calls);
        // Runs A and stops again at B's breakpoint.
        Assert.True(manager.StartOrContinueRun());
        Assert.Equal(["A"], Calls());
        // StepOver runs B together with its child B1 and pauses before C.
        Assert.True(manager.StepOver());
        Assert.Equal(["A", "B", "B1"], Calls());
        Assert.Equal(ScriptRunnerStatus.Paused, manager.Status);
        Assert.True(manager.Continue());

        Assert.True(manager.LastRun.Passed);
        Assert.False(manager.Continue());
        // Each move gives a depth change: +1 into A, 0 to sibling B, +1 into B1 and -1 back to C,
        // then the finishing move.
        Assert.Equal(new (string, StepTreeNodeChangeType, int)[]
            {
                ("A", StepTreeNodeChangeType.Child, 1), ("B", StepTreeNodeChangeType.Sibling, 0), ("B1", StepTreeNodeChangeType.Child, 1),
                ("C", StepTreeNodeChangeType.Ancestor, -1), (null, StepTreeNodeChangeType.NavigationFinished, 0)
            },
            manager.LastStepMoves.Select(m => (m.Destination?.Name, m.MoveType, m.LevelChange.Depth)));
    }

    [Fact]
    public void ACancelledRunEndsFailedWhetherRunningOrPaused()
    {
        var manager = Load(Abc());
        // Cancels from inside A, so B and C never run.
        _methods.OnMeasure = (_, input) => { if (input.StepName == "A") manager.Cancel(); };

        manager.StartOrContinueRun();

        Assert.Equal(["A"], Calls());
        Assert.Contains("cancelled", manager.LastRun.ErrorDetails);
        _methods.OnMeasure = null;
        manager.ScriptToRun.Steps.Single(s => s.Name == "C").HasBreakpoint = true;
        // This second run pauses at C after calling A, B and B1. `CancelBlocking` then ends it
        // failed.
        manager.StartOrContinueRun();
        Assert.Equal(ScriptRunnerStatus.Paused, manager.Status);

        manager.CancelBlocking();

        Assert.Equal((ScriptRunnerStatus.Failed, false), (manager.Status, manager.LastRun.Passed));
        Assert.Equal(["A", "A", "B", "B1"], Calls());
        // After a cancel the manager can start a new run.
        Assert.True(manager.StartOrContinueRun());
    }

    [Fact]
    public void AReloadKeepsBreakpointsAndExpansionOnlyWhenAsked()
    {
        var manager = Load(Abc());
        var b = manager.ScriptToRun.Steps.Single(s => s.Name == "B");
        b.HasBreakpoint = true;
        b.IsExpanded = true;

        // The reload replaces the step objects. By default it keeps the breakpoint and the
        // expansion.
        manager.ReloadScript();
        var kept = manager.ScriptToRun.Steps.Single(s => s.Name == "B");
        manager.ReloadScript(false, false);
        var dropped = manager.ScriptToRun.Steps.Single(s => s.Name == "B");

        Assert.NotSame(b, kept);
        Assert.Equal((true, true), (kept.HasBreakpoint, kept.IsExpanded));
        // Expansion is kept whenever a breakpoint was set, so the step that had it stays visible.
        Assert.Equal((false, true), (dropped.HasBreakpoint, dropped.IsExpanded));
        // The root node of the reloaded tree stays expanded.
        Assert.True(manager.StepTree.Single().IsExpanded);
    }
}
