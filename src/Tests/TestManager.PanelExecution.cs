/*
 * Runs one panel of virtual nests against a shared script. The steps are a setup lifecycle, then
 * either a grouped path or one runner per virtual nest run concurrently, then a teardown lifecycle
 * that still runs after failure or cancellation. Each runner gets fresh method packages built from
 * the plan's factories. The coordinator claims those packages, and they are disposed if runner
 * construction fails. Launch preparation builds the script snapshot these runs use, from the
 * database or from an in-memory source. Selected-unit debugging runs a single worker that pauses
 * between resumptions until ControlSelectedDebug queues a command under _panelExecutionGate.
 */
using GALMEZA.MVVM;
using GALMEZA.TestExecutive.Core.Barcode;
using GALMEZA.TestExecutive.Core.Enums;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models.Tests;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Interfaces.Tests;
using GALMEZA.TestExecutive.Tests.Interfaces;
using GALMEZA.TestExecutive.Tests.Models;
using GALMEZA.TestExecutive.Tests.Navigation;
using GALMEZA.TestExecutive.Tests.Results;
using GALMEZA.TestExecutive.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace GALMEZA.TestExecutive.Tests;

public partial class TestManager : BindableBase, ITestManager, ITestMethodsResources, ITestScriptStatusReporter,
    IStepSequenceDebugger, ITestStatusContainer, IPanelExecutionManager, IPanelTestManager
{
    /// <summary>
    /// Builds a runner over its own container and its own copy of the script rooted at rootId, so
    /// concurrent workers share no method instances. Packages already in RegisteredTestMethods are
    /// rejected. When runGroup is given, the result is a GroupOrchestrationRunner that publishes
    /// inspection with no unit; otherwise a TestScriptRunner is returned whose step callback may
    /// block on the panel pause gate.
    /// </summary>
    private TestScriptRunner CreatePanelRunner(int rootId, ITestMethodsResources resources, CancellationToken token, bool allowPause, Action<string>? runGroup = null, VirtualNestContext? inspectionUnit = null)
    {
        TestMethodSetContainer container = new(TestMethodCatalog.TakeFirstMethod);
        List<IExplicitTestMethods> ownedMethods = [];
        try
        {
            foreach (Func<IExplicitTestMethods> factory in _panelPlan!.MethodFactories)
            {
                IExplicitTestMethods methods = factory() ?? throw new InvalidOperationException("Method factory returned null.");
                if (RegisteredTestMethods.Contains(methods))
                    throw new InvalidOperationException("Panel factories cannot reuse caller-owned registered method packages.");
                _panelCoordinator!.ClaimOwner(methods);
                ownedMethods.Add(methods);
                // In group mode a factory-made VirtualNestTestMethods is still claimed and tracked
                // for disposal, but only the instance wired to runGroup below is registered in the
                // container.
                if (runGroup == null || methods is not VirtualNestTestMethods)
                    container.RegisterTestMethods(methods);
            }
            if (runGroup != null)
                container.RegisterTestMethods(new VirtualNestTestMethods(runGroup));
            // The token is assigned before the container loads properties from these resources, so
            // what is loaded carries this run's token.
            if (resources is TestMethodResources concreteResources)
                concreteResources.CancellationToken = token;
            container.LoadProperties(resources);
            Script panelScript = PanelScriptCopy.Create(_panelScript!, rootId);
            // Panel is read once here, so every later inspection callback from this runner
            // publishes to the panel that was current when the runner was built.
            PanelContext inspectionPanel = Panel;
            // Declared before construction so the lambdas capture the variable; a callback that
            // fires before the assignment would see null.
            TestScriptRunner? createdRunner = null;
            if (runGroup != null)
            {
                createdRunner = new GroupOrchestrationRunner(Nest, panelScript, container, token,
                    () => PublishRunnerInspection(inspectionPanel, createdRunner, null), Panel);
                createdRunner.InspectionEvidenceChanged = () => PublishRunnerInspection(inspectionPanel, createdRunner, null);
                return createdRunner;
            }
            // Inspection is published only for non-null step results, but the pause wait runs on
            // every callback, so a paused panel holds its workers at step boundaries.
            createdRunner = new TestScriptRunner(Nest, resources.SerialCode, panelScript, container, result =>
            {
                if (result != null) PublishRunnerInspection(inspectionPanel, createdRunner, inspectionUnit);
                WaitForPanelResume(allowPause, token);
            },
            cancellationToken: token, logger: resources.TestLogger);
            createdRunner.InspectionEvidenceChanged = () => PublishRunnerInspection(inspectionPanel, createdRunner, inspectionUnit);
            return createdRunner;
        }
        catch (Exception ex)
        {
            // Disposes every package created so far, including those from factories that ran
            // before the failing one, then rethrows the original exception.
            DisposeMethodOwners(ownedMethods, ex);
            throw;
        }
    }

    /// <summary>
    /// Lifecycle runners pass allowPause false and never wait. The pause and resume log lines are
    /// written only when the gate was unset on entry, so a running panel does not log once per
    /// step.
    /// </summary>
    private void WaitForPanelResume(bool allowPause, CancellationToken token)
    {
        if (!allowPause) return;
        bool waiting = !_panelResume!.IsSet;
        if (waiting) Serilog.Log.Information("Panel worker pause acknowledged");
        _panelResume.Wait(token);
        if (waiting) Serilog.Log.Information("Panel worker resume acknowledged");
    }

    /// <summary>
    /// Setup runs first; if it does not pass, the method returns with SetupFailed, yet the finally
    /// block still releases runners and runs teardown. In the ungrouped path, all runners are
    /// created one after another before any starts, so a creation failure leaves no worker running.
    /// </summary>
    private async Task ExecutePanelCoreAsync(PanelContext panel, CancellationToken token)
    {
        Dictionary<VirtualNestContext, TestScriptRunner> workers = new();
        try
        {
            EventSequenceStart?.Invoke(this);
            if (!RunPanelLifecycle(panel, _panelPlan!.SetupRootStepId, token))
            {
                panel.ErrorDetails = SetupFailed;
                return;
            }
            if (_panelPlan.Groups != null)
            {
                await ExecuteGroupedPanelAsync(panel, token).ConfigureAwait(false);
                return;
            }
            foreach (VirtualNestContext context in panel.VirtualNests)
            {
                // Each nest's resources are replaced with fresh execution resources before its
                // runner is built on them.
                context.Resources = CreateExecutionResources(context.Resources, false);
                TestScriptRunner runner = CreatePanelRunner(_panelPlan.UnitRootStepId, context.Resources!, token, true, inspectionUnit: context);
                // Single throws if the scan has no unit, or more than one, for this virtual nest
                // index; the outer catch then records the failure.
                Serilog.Log.Debug("Panel worker resources created {UnitIndex} virtual nest {VirtualNestIndex}", _panelCoordinator!.Scan.Units.Single(unit => unit.VirtualNestIndex == context.VirtualNestIndex).UnitIndex, context.VirtualNestIndex);
                // The context shares the runner's ExecutionResults object rather than receiving a
                // copy at the end.
                context.Results = runner.ExecutionResults;
                workers.Add(context, runner);
            }
            await Task.WhenAll(workers.Select(worker => Task.Run(() => RunVirtualNestAsync(worker.Key, worker.Value, token))))
                .ConfigureAwait(false);
            // RunVirtualNestAsync absorbs its own exceptions, so this check is what turns a
            // cancelled run into PanelCancelled at panel level.
            token.ThrowIfCancellationRequested();
        }
        catch (OperationCanceledException)
        {
            Serilog.Log.Information("Panel cancellation acknowledged");
            panel.CompletedNormally = false;
            panel.ErrorDetails = PanelCancelled;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Panel execution failed");
            panel.CompletedNormally = false;
            panel.ErrorDetails = ex.ToString();
        }
        finally
        {
            // The order is fixed: unfinished units are aborted, then each worker runner is
            // released inside that worker's diagnostics scope, and teardown runs last. Teardown
            // uses CancellationToken.None, so it still runs after cancellation.
            AbortUnfinishedUnits(panel, _panelCoordinator!.Scan);
            foreach (KeyValuePair<VirtualNestContext, TestScriptRunner> worker in workers)
            {
                using var _ = PanelDiagnostics.PushWorker(_panelCoordinator.Scan, worker.Key.VirtualNestIndex);
                ReleasePanelRunner(panel, worker.Value);
                Serilog.Log.Debug("Panel worker resource cleanup attempted");
            }
            RunPanelTeardown(panel);
        }
    }

    /// <summary>
    /// Never throws. Waiting for dependencies, cancellation and worker exceptions all end in
    /// context.Abort with a reason. The finally block always logs the terminal state, appends the
    /// runner's state requests and publishes inspection, even for a nest whose runner never
    /// started.
    /// </summary>
    private async Task RunVirtualNestAsync(VirtualNestContext context, TestScriptRunner runner, CancellationToken token)
    {
        using var diagnostics = PanelDiagnostics.PushWorker(_panelCoordinator!.Scan, context.VirtualNestIndex);
        try
        {
            if (!await _panelCoordinator.WaitForDependenciesAsync(context.VirtualNestIndex, _panelPlan!, token)
                .ConfigureAwait(false))
            {
                // A false result from the dependency wait aborts this nest with DependencyFailed
                // without starting its runner.
                context.Abort(DependencyFailed);
                return;
            }
            token.ThrowIfCancellationRequested();
            context.Start();
            Serilog.Log.Information("Panel worker started");
            RunPanelWorker(context, runner, token);
            // A runner that returns after cancellation is recorded as aborted, not completed.
            token.ThrowIfCancellationRequested();
            context.Complete();
        }
        catch (OperationCanceledException)
        {
            context.Abort(PanelCancelled);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Panel worker execution failed");
            context.Abort(ex.ToString());
        }
        finally
        {
            Serilog.Log.Information(
                "Panel worker terminal state {State} passed {Passed} started {Started} elapsed {ElapsedMilliseconds} ms",
                context.State, context.Passed, context.StartTime != null,
                TimeSpan.FromSeconds(context.DurationInSeconds).TotalMilliseconds);
            context.StateResults.AddRange(runner.GetStateRequestList()
                .Select(result => new VirtualNestStateResult(result)));
            PublishRunnerInspection(Panel, runner, context);
        }
    }

    /// <summary>
    /// A null rootId means the plan has no such phase; it counts as passed, but cancellation is
    /// still honoured. The phase label is Setup only when rootId equals the setup root; any other
    /// root is labelled Teardown. Only Result == true passes, so false or null fails.
    /// </summary>
    private bool RunPanelLifecycle(PanelContext panel, int? rootId, CancellationToken token)
    {
        if (rootId == null) { token.ThrowIfCancellationRequested(); return true; }
        using var diagnostics = PanelDiagnostics.PushPhase(rootId == _panelPlan!.SetupRootStepId ? PanelDiagnosticPhase.Setup : PanelDiagnosticPhase.Teardown);
        var watch = Stopwatch.StartNew();
        Serilog.Log.Information("Panel lifecycle started");
        // Created outside the try, so if construction throws, nothing is recorded for this phase;
        // CreatePanelRunner has already disposed its own packages.
        TestScriptRunner runner = CreatePanelRunner(rootId.Value, CreateExecutionResources(panel.Resources, false), token, false);
        try
        {
            runner.RunScript();
            Serilog.Log.Information("Panel lifecycle completed passed {Passed} elapsed {ElapsedMilliseconds} ms",
                runner.Result ==true, watch.Elapsed.TotalMilliseconds);
            return runner.Result ==true;
        }
        finally
        {
            // Results, state requests and inspection are recorded even when RunScript throws, and
            // the runner is disposed last.
            panel.LifecycleResults.AddRange(VirtualNestResult.SnapshotResults(runner.ExecutionResults));
            panel.LifecycleStateResults.AddRange(runner.GetStateRequestList().Select(result => new VirtualNestStateResult(result)));
            PublishRunnerInspection(panel, runner, null);
            DisposePanelRunner(runner);
        }
    }

    /// <summary>
    /// Cleanup errors are appended to ErrorDetails instead of thrown, so the remaining workers and
    /// teardown still run. Nulls are filtered before joining: a null ErrorDetails plus error X
    /// gives just X, while A plus X gives A, a newline, then X.
    /// </summary>
    private void ReleasePanelRunner(PanelContext panel, TestScriptRunner? runner)
    {
        try { DisposePanelRunner(runner); }
        catch (Exception error)
        {
            Serilog.Log.Error(error, "Panel resource cleanup failed");
            panel.ErrorDetails = string.Join(Environment.NewLine, new[] { panel.ErrorDetails, error.ToString() }
                .Where(message => message != null));
        }
    }

    private void RunPanelTeardown(PanelContext panel)
    {
        try
        {
            // A teardown that runs but does not pass only appends TeardownFailed;
            // CompletedNormally is cleared only when teardown throws.
            if (!RunPanelLifecycle(panel, _panelPlan!.TeardownRootStepId, CancellationToken.None))
                panel.ErrorDetails = string.Join(Environment.NewLine, new[] { panel.ErrorDetails, TeardownFailed }
                    .Where(message => message != null));
        }
        catch (Exception error)
        {
            panel.CompletedNormally = false;
            Serilog.Log.Error(error, "Panel teardown failed");
            panel.ErrorDetails = string.Join(Environment.NewLine, new[] { panel.ErrorDetails, error.ToString() }
                .Where(message => message != null));
        }
    }

    /// <summary>
    /// Returns without doing anything while a runner is active, a panel is executing, or a launch
    /// is already prepared, so repeated calls keep the existing snapshot. The automatic serials and
    /// debug flag are restored after the refresh, even if it throws. _launchPrepared becomes true
    /// only after a successful refresh.
    /// </summary>
    public void PrepareNewRun(bool keepBreakpointData = true, bool keepIsExpandedData = true)
    {
        if (_activeTestRunner != null || _panelExecuting || _launchPrepared)
            return;
        if (IsBusy) throw new InvalidOperationException("Cannot prepare a busy test manager.");
        string[]? serials = _automaticSerials;
        bool debug = _automaticDebugExecution;
        try { RefreshLaunchSource(keepBreakpointData, keepIsExpandedData); }
        finally
        {
            _automaticSerials = serials;
            _automaticDebugExecution = debug;
        }
        _launchPrepared = true;
    }

    public async Task PrepareNewRunAsync(bool keepBreakpointData = true, bool keepIsExpandedData = true)
    {
        if (_activeTestRunner != null || _panelExecuting || _launchPrepared)
            return;
        if (IsBusy) throw new InvalidOperationException("Cannot prepare a busy test manager.");
        if (ScriptToRun == null) throw new InvalidOperationException("No script loaded.");
        Script? source = _inMemorySource;
        int? scriptId = _databaseScriptId;
        // Expansion state is also captured when the script has breakpoints, even if
        // keepIsExpandedData is false.
        bool needsExpansion = keepIsExpandedData || ScriptHasBreakpoint(ScriptToRun);
        Dictionary<(int, int), bool>? expansion = needsExpansion ? CaptureExpansion(ScriptToRun) : null;
        HashSet<int> breakpoints = keepBreakpointData ? GetBreakpointStepIdSet(ScriptToRun) : [];
        string[]? serials = _automaticSerials;
        bool automaticDebug = _automaticDebugExecution;
        // Expansion and breakpoints must be captured before CleanRunData clears the current run
        // data.
        CleanRunData();
        IsBusy = true;
        try
        {
            // Only reading the source runs on the thread pool. IsBusy is held throughout, so a
            // concurrent prepare throws. Without ConfigureAwait(false), the apply steps resume on
            // the caller's context.
            Script prepared = await Task.Run(() => ReadLaunchSource(source, scriptId, breakpoints));
            RestoreExpansion(prepared, expansion);
            ApplyLaunchSource(prepared, scriptId);
            _launchPrepared = true;
        }
        finally
        {
            _automaticSerials = serials;
            _automaticDebugExecution = automaticDebug;
            IsBusy = false;
        }
    }

    public async Task PrepareOrdinaryRunAsync(bool keepBreakpointData = true, bool keepIsExpandedData = true)
    {
        if (_activeTestRunner != null) return;
        await PrepareNewRunAsync(keepBreakpointData, keepIsExpandedData);
        // If validation fails, the prepared flag is cleared so the next prepare rebuilds the
        // snapshot. Validation also runs when PrepareNewRunAsync returned early because a launch
        // was already prepared.
        try { await Task.Run(() => ValidateAutomaticBindings(ScriptToRun!.GetRootStep(), [], null)); }
        catch { _launchPrepared = false; throw; }
    }

    private Script ReadLaunchSource(Script? source, int? scriptId, HashSet<int> breakpoints)
    {
        // The database path generates a new context, loads the script with the captured
        // breakpoints and makes it the current model. The in-memory path builds a new script from
        // the source's root and applies the breakpoints to it.
        if (scriptId.HasValue)
        {
            int id = scriptId.Value;
            ContextManager.TryGenerateNewContext();
            Script loaded = LoadScriptFromDb(Context, id, breakpoints);
            ModelProvider.SetCurrentModel(loaded);
            return loaded;
        }

        ArgumentNullException.ThrowIfNull(source);
        Step root = source.GetRootStep() ?? throw new InvalidOperationException("The script is missing its root step.");
        Script copy = PanelScriptCopy.Create(source, root.Id);
        FillScriptBreakpoints(copy, breakpoints);
        return copy;
    }

    private void ApplyLaunchSource(Script script, int? scriptId)
    {
        // Database scripts go through ApplyLoadedScript; an in-memory snapshot becomes the tree's
        // single root, shown expanded.
        if (scriptId.HasValue)
        {
            ApplyLoadedScript(script, scriptId.Value);
            return;
        }
        ScriptToRun = script;
        StepTree = [script.GetRootStep()!];
        script.GetRootStep()!.IsExpanded = true;
    }

    /// <summary>
    /// Refreshes a launch snapshot only when no prepared launch exists.
    /// </summary>
    public void PrepareOrdinaryRun(bool keepBreakpointData = true, bool keepIsExpandedData = true)
    {
        // With an active runner, both preparation and validation are skipped.
        if (_activeTestRunner != null) return;
        PrepareNewRun(keepBreakpointData, keepIsExpandedData);
        try { ValidateAutomaticBindings(ScriptToRun!.GetRootStep(), [], null); }
        catch { _launchPrepared = false; throw; }
    }

    /// <summary>Discards an unstarted launch source without changing the registered method resources.</summary>
    public void DiscardPreparedRun()
    {
        // Ignored while a runner is active or a panel is executing, so a running launch cannot be
        // marked unprepared.
        if (_activeTestRunner != null || _panelExecuting) return;
        _launchPrepared = false;
    }

    /// <summary>
    /// Checks the bindings of every non-null plan root against throwaway packages. These packages
    /// are never claimed by the coordinator and are disposed in every case, with no error passed.
    /// </summary>
    private void ValidatePlanBindings(PanelExecutionPlan plan)
    {
        TestMethodSetContainer methods = new(TestMethodCatalog.TakeFirstMethod);
        List<IExplicitTestMethods> ownedMethods = [];
        try
        {
            foreach (var factory in plan.MethodFactories)
            {
                var instance = factory() ?? throw new InvalidOperationException("Method factory returned null.");
                if (RegisteredTestMethods.Contains(instance))
                    throw new InvalidOperationException("Panel factories cannot reuse caller-owned registered method packages.");
                ownedMethods.Add(instance);
                methods.RegisterTestMethods(instance);
            }
            if (plan.OrchestrationRootStepId != null) methods.RegisterTestMethods(new VirtualNestTestMethods());
            // Each root id must match exactly one step, otherwise Single throws.
            foreach (int root in new[] { plan.UnitRootStepId, plan.SetupRootStepId, plan.TeardownRootStepId, plan.OrchestrationRootStepId }
                .Where(id => id != null).Select(id => id!.Value))
                ValidateAutomaticBindings(ScriptToRun!.Steps.Single(step => step.Id == root), [], methods);
        }
        finally { DisposeMethodOwners(ownedMethods, null); }
    }

    private void RefreshLaunchSource(bool keepBreakpointData, bool keepIsExpandedData)
    {
        // The flag is cleared first, so a refresh that throws leaves no prepared launch.
        _launchPrepared = false;
        if (_databaseScriptId.HasValue) { LoadScript(_databaseScriptId.Value, keepBreakpointData, keepIsExpandedData); return; }
        var source = _inMemorySource ?? throw new InvalidOperationException("No script loaded.");
        Dictionary<(int, int), bool>? expansion = keepIsExpandedData || ScriptHasBreakpoint(ScriptToRun) ? CaptureExpansion(ScriptToRun) : null;
        HashSet<int> breakpoints = keepBreakpointData ? GetBreakpointStepIdSet(ScriptToRun) : [];
        var root = source.GetRootStep() ?? throw new InvalidOperationException("The script is missing its root step.");
        CleanRunData();
        ScriptToRun = PanelScriptCopy.Create(source, root.Id);
        FillScriptBreakpoints(ScriptToRun, breakpoints);
        RestoreExpansion(ScriptToRun, expansion);
        StepTree = [ScriptToRun.GetRootStep()!];
        ScriptToRun.GetRootStep()!.IsExpanded = true;
    }
    private bool _selectedDebugSharedScope;
    private IReadOnlyDictionary<string, string>? _selectedDebugVariables;
    /// <summary>
    /// SetProperty raises change notifications for these bindable values; IsSelectedDebug is
    /// computed, so it is raised explicitly when a session begins.
    /// </summary>
    public bool SelectedDebugSharedScope { get => _selectedDebugSharedScope; private set => SetProperty(ref _selectedDebugSharedScope, value); }
    public IReadOnlyDictionary<string, string>? SelectedDebugVariables { get => _selectedDebugVariables; private set => SetProperty(ref _selectedDebugVariables, value); }
    public bool IsSelectedDebug => _panelCoordinator?.Scan.IsSelectedDebug == true;
    public GALMEZA.TestExecutive.Core.Barcode.ResolvedPanelScan? PreparedPanelScan => _panelCoordinator?.Scan;
    private string? _selectedDebugInstruction;
    public string? SelectedDebugInstruction { get => _selectedDebugInstruction; private set => SetProperty(ref _selectedDebugInstruction, value); }
    /// <summary>
    /// Rejects plans with dependencies, and grouped plans that do not declare selected-debug
    /// support, because only one unit runs. _selectedWorkerStepIds records the unit root and its
    /// enabled descendants. The allocated units are those assigned to this nest and the plan's
    /// portion. Each step's breakpoint flag is snapshotted by id before the panel starts on the
    /// narrowed scan.
    /// </summary>
    public PanelContext BeginSelectedPanelDebug(GALMEZA.TestExecutive.Core.Barcode.ResolvedPanelScan scan, PanelExecutionPlan plan, int unitIndex, int virtualNestIndex)
    {
        ArgumentNullException.ThrowIfNull(scan);
        ArgumentNullException.ThrowIfNull(plan);
        EnsurePanelOwnershipAvailable();
        // PrepareNewRun returns early if a launch is already prepared, so a snapshot prepared
        // earlier is reused.
        PrepareNewRun();
        if (plan.Dependencies.Count != 0 || (plan.Groups != null && !plan.SupportsSelectedDebug))
            throw new NotSupportedException("This plan must support independent selected-unit admission before it can be debugged.");
        ValidateBoundaries(ScriptToRun!, plan);
        Step unitRoot = ScriptToRun!.Steps.Single(step => step.Id == plan.UnitRootStepId);
        _selectedWorkerStepIds = unitRoot.GetFlattenedEnableDescendants().Select(step => step.Id)
            .Append(unitRoot.Id).ToHashSet();
        var allocated = scan.Units.Where(unit => scan.Configuration.Assignments.Any(assignment =>
            assignment.UnitIndex == unit.UnitIndex && assignment.Nest == Nest && assignment.Portion == plan.Portion)).ToArray();
        ValidateGroupPreparation(scan, plan, allocated);
        var selectedScan = scan.SelectDebugUnit(Nest, unitIndex, virtualNestIndex, plan.Portion);
        _selectedBreakpoints.Clear();
        foreach (Step step in ScriptToRun!.Steps)
            _selectedBreakpoints[step.Id] = step.HasBreakpoint;
        var context = BeginPanelCore(selectedScan, plan, null, false);
        RaisePropertyChanged(nameof(IsSelectedDebug));
        SelectedDebugInstruction = null;
        return context;
    }
    public void ControlSelectedDebug(Guid executionId, int virtualNestIndex, ScriptOperation operation)
    {
        lock (_panelExecutionGate)
        {
            // Every check runs under the gate, so the session cannot be torn down between the
            // check and the enqueue.
            if (!IsSelectedDebug || !_panelExecuting || Panel.ExecutionId != executionId
                || Panel.VirtualNests.Single().VirtualNestIndex != virtualNestIndex
                || Status != ScriptRunnerStatus.Paused || _selectedDebugCommands is null)
                throw new InvalidOperationException("The selected debug session is no longer paused or its target changed.");
            if (operation is not (ScriptOperation.Continue or ScriptOperation.StepInto or ScriptOperation.StepOver or ScriptOperation.StepOut))
                throw new NotSupportedException("Only Continue and Step Into/Over/Out control the selected worker.");
            // Status switches to Running before the command is queued, so a second call made
            // before the worker resumes fails the Paused check instead of queueing a second
            // command.
            SetStatus(ScriptRunnerStatus.Running);
            _selectedDebugCommands.Add(operation);
        }
    }
    /// <summary>
    /// Returns true whenever a selected-debug panel is executing, even if the worker has not yet
    /// registered its runner and nothing is paused.
    /// </summary>
    private bool PauseSelectedDebug()
    {
        if (!IsSelectedDebug || !_panelExecuting) return false;
        _selectedDebugRunner?.Pause();
        return true;
    }

    private void RunPanelWorker(VirtualNestContext context, TestScriptRunner runner, CancellationToken token)
    {
        // Outside selected debug, the script runs straight through. In selected debug, the worker
        // publishes its position, reports Paused and blocks on Take until a command arrives.
        // Cancellation makes Take throw OperationCanceledException, which RunVirtualNestAsync
        // records as an abort.
        if (!IsSelectedDebug) { runner.RunScript(); return; }
        using BlockingCollection<ScriptOperation> commands = new();
        lock (_panelExecutionGate)
        {
            _selectedDebugCommands = commands;
            _selectedDebugRunner = runner;
        }
        try
        {
            // Breakpoints are synchronised before the script begins and again after each command,
            // so breakpoints changed while paused apply to the next resumption.
            SynchronizeSelectedBreakpoints(runner, context);
            runner.BeginScript();
            while (!runner.Finished)
            {
                token.ThrowIfCancellationRequested();
                PublishRunnerInspection(Panel, runner, context);
                PublishSelectedDebugPosition(runner, context);
                SetStatus(ScriptRunnerStatus.Paused);
                ScriptOperation operation = commands.Take(token);
                SynchronizeSelectedBreakpoints(runner, context);
                ResumeSelectedWorker(runner, operation);
            }
        }
        finally
        {
            // The fields are cleared under the gate before the using declaration disposes the
            // collection, so ControlSelectedDebug fails its null check instead of adding to a
            // disposed collection.
            lock (_panelExecutionGate)
            {
                _selectedDebugRunner = null;
                _selectedDebugCommands = null;
            }
            CleanupSelectedWorker(context, runner);
        }
    }
}
