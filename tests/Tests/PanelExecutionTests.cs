/*
 * Tests that run one script as a panel of units and check the results, the order of calls and
 * cancellation. Every test builds steps under the root of `_script` with `UnitMethods.Add`. It
 * runs them through a `TestManager` from `Manager`, and then reads the static `Calls` log that the
 * Measure method writes. A panel is begun with a scan and a plan and then run; manual panels are
 * begun and finalized by hand. Sharing the `UnitMethods` collection keeps these tests from running
 * in parallel with `TestManagerTests`, which clear and read the same static log.
 */
using GALMEZA.TestExecutive.Core.Barcode;
using GALMEZA.TestExecutive.Core.Enums;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Tests;
using GALMEZA.TestExecutive.Tests.Models;
using Xunit;
using static GALMEZA.TestExecutive.UnitTests.Tests.UnitMethods;

namespace GALMEZA.TestExecutive.UnitTests.Tests;

[Collection("UnitMethods")]
public class PanelExecutionTests
{
    /// <summary>
    /// Step ids come from `Steps.Count + 100 * script.Id`, so this script's steps are numbered 200,
    /// 201 and so on. The state scripts with Id 3 start at 300, so the two sets of ids never
    /// collide.
    /// </summary>
    private readonly Script _script = new() { Id = 2, Name = "Panel" };
    private readonly Step _root;

    public PanelExecutionTests()
    {
        // xUnit builds a new instance for each test, so clearing here starts every test with an
        // empty shared log.
        Calls.Clear();
        // The root has no method, so it only groups the steps that each test adds below it.
        _root = Add(_script, null, "Root", null);
    }

    private readonly CancellationTokenSource _cancel = new();

    /// <summary>
    /// Used as `OnMeasure` by every unit package in the first test, so measuring the unit with
    /// serial "STOP" cancels the token passed to the second run.
    /// </summary>
    private void Stop(UnitMethods methods, StepExecutionInput input)
    {
        if (methods.Resources.SerialCode == "STOP") _cancel.Cancel();
    }

    private TestManager Manager(int nest = 0)
    {
        var manager = new TestManager(nest, new SimpleTEContextManager(null));
        manager.RegisterTestMethodsFactory(() => new UnitMethods());
        manager.LoadScript(_script);
        return manager;
    }

    private static ResolvedPanelScan Scan(params string[] serials) => ResolvedPanelScan.CreateForNest(2, 0, TestManager.FullScriptPortion, serials);

    /// <summary>
    /// Log entries read "serial:step:nestSerial:groupKey", so "U1:A:U1:" gives "A" for serial U1.
    /// `CallsOf("")` picks the calls made with an empty serial, which here are the shared setup,
    /// teardown and state steps.
    /// </summary>
    private static string[] CallsOf(string serial) =>
        Calls.Where(call => call.StartsWith(serial + ":")).Select(call => call.Split(':')[1]).ToArray();

    [Fact]
    public async Task APanelRunsEachUnitInItsVirtualNestBetweenSetupAndTeardownAndCanBeCancelled()
    {
        var state = new Script { Id = 3, Name = "On", IsState = true };
        // Builds a state whose Enter State step runs Up and whose Leave State step runs Down.
        Add(state, Add(state, Add(state, null, "Main", null), Step.StateEnterStepName, null), "Up");
        Add(state, Add(state, state.GetRootStep(), Step.StateLeaveStepName, null), "Down");
        var setup = Add(_script, _root, "Setup", null);
        // Prepare is bound to the state, so the state's Enter State steps run before Prepare.
        Add(_script, setup, "Prepare", setup: s => s.State = state);
        var unit = Add(_script, _root, "Unit", null);
        Add(_script, unit, "A");
        Add(_script, unit, "B");
        Add(_script, Add(_script, _root, "Teardown", null), "Release");
        var manager = Manager();
        var finished = new List<PanelExecutionResult>();
        manager.PanelTestFinished += (_, result) => finished.Add(result);
        // Each unit runs the Unit step with its own package from the factory. Setup is the shared
        // step before the units and Teardown, the root's last child, is the shared step after
        // them.
        var plan = new PanelExecutionPlan(unit.Id, TestManager.FullScriptPortion, [() => new UnitMethods { OnMeasure = Stop }], setup.Id, _root.Children.Last().Id);

        manager.BeginPanel(Scan("U1", "BAD", "U3"), plan);
        var result = await manager.RunPanelAsync();

        // BAD fails because Measure fails for that serial, while U1 and U3 pass on their own.
        Assert.Equal(new bool?[] { true, false, true }, result.VirtualNests.Select(u => u.Passed));
        Assert.Equal(["A", "B"], CallsOf("U3"));
        // A method inside a unit finds its own virtual nest through its resources.
        Assert.Contains("U1:A:U1:", Calls);
        // Expected shared order: the state is entered (Up) before Prepare and left (Down) before
        // Teardown's Release.
        Assert.Equal(["Up", "Prepare", "Down", "Release"], CallsOf(""));
        Assert.Equal(["Setup/Prepare", "Teardown/Release"], result.StepResults.Select(r => r.StepName + "/" + r.Children.Single().StepName));
        Assert.True(result.CompletedNormally);
        // One failed unit fails the whole panel, and the finished event has fired once.
        Assert.False(Assert.Single(finished).Passed);
        Assert.Equal(ScriptRunnerStatus.Failed, manager.Status);

        // Reuses the same plan. Measuring STOP cancels `_cancel`, so this run ends early.
        manager.BeginPanel(Scan("U1", "STOP"), plan);
        var stopped = manager.RunPanelAsync(_cancel.Token);
        result = await stopped;

        Assert.Equal((false, "Panel execution was cancelled."), (result.CompletedNormally, result.ErrorDetails));
        Assert.Equal(VirtualNestExecutionState.Aborted, result.VirtualNests[1].State);
        // The count stays at one, so the cancelled run did not raise `PanelTestFinished`.
        Assert.Single(finished);
        // A manual panel does not run with the plan of the scan before it.
        manager.BeginPanel(["M1"]);
        Assert.Contains("frozen scan", (await Assert.ThrowsAsync<InvalidOperationException>(() => manager.RunPanelAsync())).Message);
    }

    [Fact]
    public async Task APanelSplitOverTwoNestsRunsAPortionAfterTheOneItDependsOn()
    {
        // Two groups, Front with step F and Back with step R, each run as its own portion.
        var front = Add(_script, Add(_script, _root, "Front", null), "F");
        var back = Add(_script, Add(_script, _root, "Back", null), "R");
        PanelUnitSerial[] units = [new(0, 0, "U1"), new(1, 1, "BAD")];
        // Each unit gets both portions. Front is paired with 0 and Back with 1, the same numbers
        // the two managers below are built with.
        var scan = new ResolvedPanelScan(Guid.NewGuid(), 2, units, new ResolvedPanelConfiguration(
            units.SelectMany(u => new[] { new PanelPortionAssignment(u.UnitIndex, "Front", 0), new PanelPortionAssignment(u.UnitIndex, "Back", 1) })));
        // One coordinator is shared by both managers, so the Back run can wait on the Front run
        // named in its dependencies.
        var coordinator = new PanelExecutionCoordinator(scan);
        var first = Manager(0);
        var second = Manager(1);
        first.BeginPanel(scan, new PanelExecutionPlan(front.Parent.Id, "Front", [() => new UnitMethods()]), coordinator);
        second.BeginPanel(scan, new PanelExecutionPlan(back.Parent.Id, "Back", [() => new UnitMethods()], dependencies: ["Front"]), coordinator);

        // The Back manager is started first, yet the assertions expect F before R.
        await Task.WhenAll(second.RunPanelAsync(), first.RunPanelAsync());

        Assert.Equal(["F", "R"], CallsOf("U1"));
        // BAD fails F, so its Back portion never runs and is marked Aborted, as checked below.
        Assert.Equal(["F"], CallsOf("BAD"));
        var result = coordinator.FinalizedResult;
        Assert.Equal([true, false], result.Units.Select(u => u.Passed));
        Assert.Equal(VirtualNestExecutionState.Aborted, result.Units[1].Portions.Single(p => p.Portion == "Back").State);
    }

    [Fact]
    public async Task GroupsAreAdmittedInOrderByTheOrchestrationAndASkippedGroupFailsThePanel()
    {
        Add(_script, Add(_script, _root, "Units", null), "A");
        var orchestration = Add(_script, _root, "Orchestration", null);
        // RunGroup is not a Measure step. Its GroupKey parameter names the group it admits.
        var g1 = Add(_script, orchestration, "G1", "RunGroup", s => Param(s, "GroupKey", "g1"));
        Add(_script, orchestration, "Between");
        Add(_script, orchestration, "G2", "RunGroup", s => Param(s, "GroupKey", "g2"));
        var manager = Manager();
        // Group g1 holds units 0 and 1, and g2 holds unit 2. G1 and G2 must admit them in that
        // order.
        var plan = manager.CreateGroupedPanelPlan("Units", "Orchestration", [new("g1", [0, 1]), new("g2", [2])]);

        manager.BeginPanel(Scan("U1", "U2", "U3"), plan);
        var result = await manager.RunPanelAsync();

        Assert.True(result.Passed);
        // Sorted with the ordinal comparer so the check does not depend on the order the units ran
        // in. ":Between::g1" shows that Between ran outside any unit while g1 was the current
        // group.
        Assert.Equal([":Between::g1", "U1:A:U1:g1", "U2:A:U2:g1", "U3:A:U3:g2"], Calls.Order(StringComparer.Ordinal));
        Assert.Equal([("g1", true), ("g2", true)], result.Groups.Select(g => (g.Key, g.Passed)));
        Assert.Equal(("g1", "g2"), (result.Boundaries.Single().PreviousGroupKey, result.Boundaries.Single().NextGroupKey));

        // With G1 disabled, group g1 is never admitted. G2 then reports that it expected 'g1' and
        // the orchestration fails.
        _script.Steps.Single(s => s.Name == "G1").IsEnabled = false;
        manager.BeginPanel(Scan("U1", "U2", "U3"), plan);
        result = await manager.RunPanelAsync();

        Assert.False(result.Passed);
        Assert.Contains("Orchestration failed", result.ErrorDetails);
        Assert.Contains("expected 'g1'", result.StepResults.Single().Children.Single(r => r.StepName == "G2").Details);
        // No unit of g1 ran under g2's key.
        Assert.DoesNotContain(Calls, call => call.StartsWith("U1:A:U1:g2"));
    }

    [Fact]
    public async Task TheSelectedUnitOfAPanelIsSteppedAlone()
    {
        var unit = Add(_script, _root, "Unit", null);
        Add(_script, unit, "A");
        Add(_script, unit, "B");
        var manager = Manager();
        var scan = Scan("U1", "U2");

        // Only U2, at virtual nest index 1, is run and stepped, as the final assertions check.
        manager.BeginSelectedPanelDebug(scan, manager.CreateFullScriptPanelPlan(), 1, 1);
        var run = manager.RunPanelAsync();
        // The run is on another task, so each command first waits up to five seconds for the
        // runner to pause.
        void Command(ScriptOperation operation)
        {
            Assert.True(SpinWait.SpinUntil(() => manager.Status == ScriptRunnerStatus.Paused, 5000));
            manager.ControlSelectedDebug(scan.ExecutionId, 1, operation);
        }

        // Two StepInto moves reach step A before it runs, which is why the log is still empty.
        Command(ScriptOperation.StepInto);
        Command(ScriptOperation.StepInto);
        Assert.True(SpinWait.SpinUntil(() => manager.Status == ScriptRunnerStatus.Paused, 5000));
        Assert.Contains("'A'", manager.SelectedDebugInstruction);
        Assert.Empty(Calls);
        // StepOver runs A, and only for U2, then pauses again.
        Command(ScriptOperation.StepOver);
        Assert.True(SpinWait.SpinUntil(() => manager.Status == ScriptRunnerStatus.Paused, 5000));
        Assert.Equal(["A"], CallsOf("U2"));
        Command(ScriptOperation.Continue);
        var result = await run;

        Assert.True(result.Passed);
        Assert.Equal(["A", "B"], CallsOf("U2"));
        Assert.Equal(1, Assert.Single(result.VirtualNests).VirtualNestIndex);
    }

    [Fact]
    public void AManualPanelBindsTheMethodsToEachUnitUntilItIsFinalized()
    {
        Add(_script, _root, "A");
        var methods = new UnitMethods();
        var manager = Manager();
        // One package instance is registered for the whole manual panel, so its resources must be
        // rebound to each unit in turn.
        manager.RegisterTestMethods(methods);

        var panel = manager.BeginPanel(["M1", "M2"]);
        foreach (var unit in panel.VirtualNests)
        {
            // Inside this call the package's resources give the unit's serial and nest index.
            manager.ExecuteWithVirtualNestResources(unit.VirtualNestIndex, () =>
            {
                unit.Start();
                Assert.Equal((unit.SerialCode, unit.VirtualNestIndex), (methods.Resources.SerialCode, methods.VirtualNestIndex));
                // Unit 0 completes and unit 1 aborts with "stopped", which `FinalizePanel`
                // reports.
                if (unit.VirtualNestIndex == 0) unit.Complete(); else unit.Abort("stopped");
            });
        }
        var result = manager.FinalizePanel();
        manager.ResetPanel();

        Assert.Equal([VirtualNestExecutionState.Completed, VirtualNestExecutionState.Aborted], result.VirtualNests.Select(u => u.State));
        Assert.Equal("stopped", result.VirtualNests[1].ErrorDetails);
        // After the panel is reset, the package's resources point back at the manager.
        Assert.Same(manager, methods.Resources);
        Assert.Null(manager.Panel);
    }

    [Fact]
    public async Task SelectingAVirtualNestShowsItsStepsResultsAndTheSharedStateRequests()
    {
        var state = new Script { Id = 3, Name = "On", IsState = true };
        Add(state, Add(state, Add(state, null, "Main", null), Step.StateEnterStepName, null), "Up");
        Add(state, state.GetRootStep(), Step.StateLeaveStepName, null);
        // `.Parent` turns the Prepare step into its Setup group, which becomes the plan's setup
        // step.
        var setup = Add(_script, Add(_script, _root, "Setup", null), "Prepare", setup: s => s.State = state).Parent;
        var unit = Add(_script, _root, "Unit", null);
        Add(_script, unit, "A");
        var manager = Manager();
        manager.BeginPanel(Scan("U1", "BAD"), new PanelExecutionPlan(unit.Id, TestManager.FullScriptPortion, [() => new UnitMethods()], setup.Id));
        await manager.RunPanelAsync();

        // Selecting BAD's virtual nest filters the inspection rows and tree to that unit plus the
        // shared steps.
        manager.SelectedVirtualNest = manager.Panel.VirtualNests[1];

        var rows = manager.InspectionStepResults.Cast<InspectionStepResult>().ToArray();
        Assert.Equal([("Unit", false), ("A", false)], rows.Where(r => r.VirtualNestIndex == 1).Select(r => (r.StepName, r.Passed)));
        Assert.Equal(["Setup", "Prepare"], rows.Where(r => r.IsShared && r.Step.Script?.IsState == false).Select(r => r.StepName));
        // The shared state requests, enter then exit, appear as rows with a request type.
        Assert.Equal([StateRequestType.Enter, StateRequestType.Exit], rows.Where(r => r.RequestType != null).Select(r => r.RequestType.Value));
        var tree = manager.InspectionStepTree.ToArray();
        // The tree has three top-level nodes. The first is marked failed for BAD's nest.
        Assert.Equal(3, tree.Length);
        Assert.False(tree[0].Passed);
        Assert.False(tree[0].Children.Single(s => s.Name == "Unit").Children.Single().Passed);

        // Switching to U1's nest shows A as passed.
        manager.SelectedVirtualNest = manager.Panel.VirtualNests[0];

        Assert.True(manager.InspectionStepTree.First().Children.Single(s => s.Name == "Unit").Children.Single().Passed);
    }
}
