/*
 * Runs a loaded script as a panel, where several units (virtual nests) are tested within one
 * physical nest. Either BeginPanel overload builds the PanelContext and binds the test-method
 * catalog to the panel's resources. The scan overload also validates the plan's subtrees and unit
 * assignments and stores a private script copy, the plan and a coordinator. RunPanelAsync then
 * executes, finalizes, publishes inspection rows and hands the result to the coordinator, and
 * ResetPanel returns the catalog to the manager's own resources. The flags checked by
 * EnsurePanelOwnershipAvailable block ownership changes during a run or a resource swap, and
 * _panelExecutionGate serializes start, finish and cancellation.
 */
using GALMEZA.CommonModels.TestRuns;
using GALMEZA.CommonModels.TestRuns.Panel;
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.TestExecutive.Tests.Enums;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Core;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Tests.Interfaces;
using GALMEZA.TestExecutive.Tests.Models;
using GALMEZA.TestExecutive.Interfaces.Tests;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Core.Variable;
using GALMEZA.TestExecutive.Core.Barcode;
using GALMEZA.TestExecutive.Core.Models.Tests;
using GALMEZA.TestExecutive.Services;
using GALMEZA.TestExecutive.Utilities;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Threading.Tasks;


namespace GALMEZA.TestExecutive.Tests
{
    public partial class TestManager : BindableBase, ITestManager, ITestMethodsResources, ITestScriptStatusReporter, IStepSequenceDebugger, ITestStatusContainer, IPanelExecutionManager, IPanelTestManager
    {
        /// <summary>
        /// Turns one state-request occurrence into an inspection row, or returns null while its
        /// evidence has no pass/fail verdict yet, so callers must skip null. An occurrence without
        /// a virtual-nest index is marked shared, and the duration in seconds is scaled by
        /// MillisecondsPerSecond.
        /// </summary>
        private InspectionStepResult CreateStateRequestRow(InspectionStateOccurrence occurrence, Step step)
        {
            var evidence = occurrence.Result;
#pragma warning disable CS8629
            if (!evidence.Passed.HasValue) return null;
#pragma warning restore CS8629

            return new InspectionStepResult()
            {
                IsShared = !occurrence.VirtualNestIndex.HasValue,
                VirtualNestIndex = occurrence.VirtualNestIndex,
                RequestingStepId = evidence.RequestingStepId,
                RequestType = evidence.RequestType,
                Step = step,
                StepName = step.Name,
                Passed = evidence.Passed.Value,
                Details = evidence.ErrorDetails,
                StartTime = evidence.StartTime,
                DurationInMillis = evidence.DurationInSeconds * MillisecondsPerSecond
            };
        }
        /// <summary>
        /// Mirrors a result subtree depth-first. Each row is appended to the flat list before its
        /// children, so parents always precede descendants. A row is also linked into parentRow's
        /// Children, except on a top-level call that passes a null parentRow.
        /// </summary>
        private void AddStateInspectionChild(
            VirtualNestStepResult source, Step parentStep, StepResult parentRow,
            InspectionStateOccurrence occurrence, InspectionStatePresentation state,
            List<StepResult> rows)
        {
            // Reuses the presentation's step for this id when one exists, so repeated occurrences
            // share one Step.
            var step = GetStateInspectionStep(source, parentStep, state);
            var row = CreateInspectionResult(source, step, !occurrence.VirtualNestIndex.HasValue, occurrence.VirtualNestIndex);
            row.Parent = parentRow;
            parentRow?.Children.Add(row);
            rows.Add(row);
            foreach (var child in source.Children)
                AddStateInspectionChild(child, step, row, occurrence, state, rows);
        }
        /// <summary>
        /// Keeps one Step per StepId in the presentation. A repeated id only overwrites Passed, so
        /// the last reported verdict wins. A new step is attached under parent (which must then be
        /// non-null) and subscribed to InspectionStepChanged once, at creation.
        /// </summary>
        private Step GetStateInspectionStep(VirtualNestStepResult source, Step parent, InspectionStatePresentation state)
        {
            if (state.Steps.TryGetValue(source.StepId, out var existing))
            {
                existing.Passed = source.Passed;
                return existing;
            }

            var step = new Step
            {
                Id = source.StepId,
                Name = source.StepName,
                Passed = source.Passed,
                Parent = parent
            };
            parent.Children.Add(step);
            step.PropertyChanged += InspectionStepChanged;
            state.Steps.Add(source.StepId, step);
            return step;
        }
        /// <summary>
        /// Attaches a row under the result registered for its step's StepIdParent. A row with no
        /// parent id, or whose parent is not yet in the dictionary, stays unlinked, so parents must
        /// be added first. Position is the sibling count at insert time, so the third child gets
        /// Position 2.
        /// </summary>
        private void LinkInspectionResult(StepResult row, Dictionary<int, StepResult> results)
        {
            StepResult parent = null;
            if (row.Step.StepIdParent is { } parentId &&
                results.TryGetValue(parentId, out var candidate))
                parent = candidate;
            if (parent is null) return;

            row.Parent = parent;
            row.Position = parent.Children.Count;
            parent.Children.Add(row);
        }
        /// <summary>
        /// These three properties all derive from the inspection state and are raised together
        /// whenever it changes.
        /// </summary>
        private void NotifyInspectionResults()
        {
            RaisePropertyChanged(nameof(InspectionStepResults));
            RaisePropertyChanged(nameof(HasInspectionResults));
            RaisePropertyChanged(nameof(InspectionPanelError));
        }
        /// <summary>
        /// Rejects any change of panel ownership while resources are being swapped, a runner is
        /// active, the manager is busy or a panel run is in progress. A warning is logged before
        /// the throw.
        /// </summary>
        private void EnsurePanelOwnershipAvailable()
        {
            if (_bindingVirtualNestResources || _activeTestRunner != null || IsBusy || _panelExecuting)
            {
                Serilog.Log.Warning("Panel ownership change rejected {PanelExecutionId} nest {Nest}: execution or resource binding active",
                    Panel?.ExecutionId, Nest);
                throw new InvalidOperationException("Cannot change panel ownership during execution or resource binding.");
            }
        }

        /// <summary>
        /// Changing the panel also changes UsesVirtualNests, the step tree and the inspection
        /// results, so the setter raises all of them.
        /// </summary>
        public PanelContext Panel
        {
            get => _panel;
            private set
            {
                SetProperty(ref _panel, value);
                RaisePropertyChanged(nameof(UsesVirtualNests));
                RaisePropertyChanged(nameof(InspectionStepTree));
                NotifyInspectionResults();
            }
        }
        public PanelResult LastPanelResult
        {
            get => _lastPanelResult;
            private set => SetProperty(ref _lastPanelResult, value);
        }
        /// <summary>
        /// Starts a manual panel from plain serial codes, with no frozen scan or plan.
        /// </summary>
        public PanelContext BeginPanel(IReadOnlyList<string> serialCodes)
        {
            EnsurePanelOwnershipAvailable();
            if (ScriptToRun?.Steps is null) throw new InvalidOperationException("No script loaded.");
            // The context is built before CleanRunData, so a constructor exception leaves the
            // previous run data in place.
            var panel = new PanelContext(serialCodes, ScriptToRun.GetRootStep(), this);
            CleanRunData();
            Panel = panel;
            // The plan and coordinator of an earlier scan do not belong to a manual panel.
            _panelPlan = null;
            _panelCoordinator = null;
            InitializeInspection();
            // From here on, test methods read the panel-level resources rather than the manager's
            // own.
            TestMethodCatalog.LoadProperties(panel.Resources);
            return panel;
        }

        public bool UsesVirtualNests => Panel is not null;
        /// <summary>
        /// Runs an action with the catalog bound to one unit's resources and then restores the
        /// panel resources. The index must match exactly one virtual nest, and a finalized panel is
        /// rejected.
        /// </summary>
        public void ExecuteWithVirtualNestResources(int virtualNestIndex, Action action)
        {
            ArgumentNullException.ThrowIfNull(action);
            EnsurePanelOwnershipAvailable();
            var panel = Panel ?? throw new InvalidOperationException("No active panel.");
            if (panel.FinalizedResult is not null) throw new InvalidOperationException("Panel has already been finalized.");
            var context = panel.VirtualNests.SingleOrDefault(item => item.VirtualNestIndex == virtualNestIndex)
                ?? throw new ArgumentOutOfRangeException(nameof(virtualNestIndex));

            // While this flag is set, EnsurePanelOwnershipAvailable rejects ownership changes
            // attempted from inside the action.
            _bindingVirtualNestResources = true;
            try
            {
                TestMethodCatalog.LoadProperties(context.Resources);
                action();
            }
            finally
            {
                // The nested finally clears the flag even when restoring the panel resources
                // throws.
                try { TestMethodCatalog.LoadProperties(panel.Resources); }
                finally { _bindingVirtualNestResources = false; }
            }
        }
        /// <summary>
        /// Finalizes the current panel on demand, stores the result in LastPanelResult and
        /// publishes the inspection rows built from it.
        /// </summary>
        public PanelResult FinalizePanel()
        {
            EnsurePanelOwnershipAvailable();
            var panel = Panel ?? throw new InvalidOperationException("No active panel.");
            LastPanelResult = panel.FinalizeResults();
            PublishPanelInspection(panel);
            return LastPanelResult;
        }
        /// <summary>
        /// Does nothing when no panel is active, so it can be called freely. Otherwise it clears
        /// the plan, coordinator, script copy and stop signal and binds the catalog back to the
        /// manager itself.
        /// </summary>
        public void ResetPanel()
        {
            if (Panel is null)
                return;

            EnsurePanelOwnershipAvailable();
            Serilog.Log.Debug("Panel reset {PanelExecutionId} nest {Nest}", Panel.ExecutionId, Nest);
            ClearInspection();
            Panel?.Reset();
            Panel = null;
            _panelGroupMembers = null;
            _panelPlan = null;
            _panelCoordinator = null;
            _panelScript = null;
            _panelStopped = null;
            TestMethodCatalog.LoadProperties(this);
        }

        /// <summary>
        /// Gathers the non-null subtree roots of the plan and rejects duplicates; roots 5 and 5
        /// give one distinct id against a length of two. Each root must exist once in the script
        /// and be enabled, and no root may lie beneath another. Only descendants are searched, so a
        /// root never matches itself.
        /// </summary>
        private static void ValidateBoundaries(Script script, PanelExecutionPlan plan)
        {
            var roots = new[] { plan.UnitRootStepId, plan.SetupRootStepId, plan.TeardownRootStepId, plan.OrchestrationRootStepId }
                .Where(id => id.HasValue).Select(id => id!.Value).ToArray();
            if (roots.Distinct().Count() != roots.Length)
                throw new ArgumentException("Panel execution subtrees must be distinct.", nameof(plan));
            foreach (var root in roots)
            {
                var step = script.Steps.SingleOrDefault(candidate => candidate.Id == root)
                    ?? throw new ArgumentException("Panel execution subtree was not found.", nameof(plan));
                if (!step.IsEnabled || step.Children.Any(child => ContainsBoundary(child, roots)))
                    throw new ArgumentException("Panel subtrees must be enabled and cannot overlap.", nameof(plan));
            }
        }
        /// <summary>
        /// Recursive search of the subtree below step for any root id.
        /// </summary>
        private static bool ContainsBoundary(Step step, int[] roots)
        {
            if (roots.Contains(step.Id)) return true;
            return step.Children.Any(child => ContainsBoundary(child, roots));
        }
        /// <summary>
        /// Builds a separate resource set for one worker, with its own logger and a
        /// PanelWorkerStatus wrapping the source status. The shared form drops the serial code.
        /// </summary>
        private static Core.Models.Tests.TestMethodResources CreateExecutionResources(
            ITestMethodsResources source, bool shared = false)
        {
            return new Core.Models.Tests.TestMethodResources
            {
                Nest = source.Nest,
                SerialCode = shared ? null : source.SerialCode,
                VirtualNestIndex = source.VirtualNestIndex,
                VariableManager = source.VariableManager,
                PanelVariableManager = CopyPanelVariables(source),
                ServiceManager = source.ServiceManager,
                ModelProvider = source.ModelProvider,
                TestLogger = new TestLogger(),
                TestStatusContainer = new PanelWorkerStatus(source.TestStatusContainer)
            };
        }
        /// <summary>
        /// A unit with a virtual-nest index gets a new TestVariableManager built from the panel
        /// variables; shared resources keep the panel manager itself.
        /// </summary>
        private static ITestVariableManager CopyPanelVariables(ITestMethodsResources source)
        {
            return source.VirtualNestIndex.HasValue
                ? new TestVariableManager(source.PanelVariableManager.GetVariables())
                : source.PanelVariableManager;
        }
        /// <summary>
        /// Marks units still Pending or Running as aborted, using the panel's error text when it
        /// has one. The diagnostics scope is pushed and disposed per unit, so each log entry
        /// carries that unit's index.
        /// </summary>
        private static void AbortUnfinishedUnits(PanelContext panel, ResolvedPanelScan scan)
        {
            foreach (var context in panel.VirtualNests.Where(context =>
                context.State is VirtualNestExecutionState.Pending or VirtualNestExecutionState.Running))
            {
                using var diagnostics = PanelDiagnostics.PushWorker(scan, context.VirtualNestIndex);
                context.Abort(panel.ErrorDetails ?? "Unit execution did not finish.");
                Serilog.Log.Information(
                    "Panel worker terminal state {State} passed {Passed} started {Started} elapsed {ElapsedMilliseconds} ms",
                    context.State, context.Passed, context.StartTime.HasValue, TimeSpan.FromSeconds(context.DurationInSeconds).TotalMilliseconds);
            }
        }
        /// <summary>
        /// Detaches the evidence callback before releasing resources, then disposes every
        /// registered test-method owner; that last step may throw AggregateException.
        /// </summary>
        private static void DisposePanelRunner(TestScriptRunner runner)
        {
            runner.InspectionEvidenceChanged = null;
            runner.ReleaseExecutionResources();
            DisposeMethodOwners(runner.TestMethodCatalog.RegisteredTestMethods);
        }
        /// <summary>
        /// Tries to dispose every owner even when one throws, and gathers all failures after any
        /// executionError. It throws only when at least one error exists.
        /// </summary>
        private static void DisposeMethodOwners(IEnumerable<ITestMethods> owners, Exception executionError = null)
        {
            var errors = new List<Exception>();
            if (executionError is not null) errors.Add(executionError);
            foreach (var disposable in owners.OfType<IDisposable>())
            {
                try { disposable.Dispose(); }
                catch (Exception error) { errors.Add(error); }
            }
            if (errors.Count > 0) throw new AggregateException(errors);
        }
        private static void LogDebugCompletion(PanelContext panel)
        {
            if (!panel.IsDebugExecution) return;
            Serilog.Log.Information("Panel debug completed");
        }

        /// <summary>
        /// Only full runs are allowed across virtual nests. A call made while a panel is already
        /// executing resumes it through Continue.
        /// </summary>
        private bool StartConfiguredPanel(
            ScriptRunType runType,
            IRunnerSynchronizationManager synchronizationManager)
        {
            if (runType != ScriptRunType.Full)
                throw new NotSupportedException("Step/debug moves across concurrent VirtualNests are not supported.");

            if (_panelExecuting)
                return Continue();

            try
            {
                _activeSyncManager = synchronizationManager;
                if (_automaticSerials != null)
                    PrepareNewRun(true, true);
                // Blocks until the async run completes. GetAwaiter().GetResult rethrows the
                // original exception rather than an AggregateException.
                RunPanelAsync().GetAwaiter().GetResult();
                return true;
            }
            finally
            {
                _activeSyncManager = null;
                // The synchronization manager is signalled even when the run fails, so a party
                // waiting on it is always released.
                synchronizationManager?.Signal();
            }
        }
        /// <summary>
        /// Logs rejected preparations and clears _launchPrepared before rethrowing the same
        /// exception.
        /// </summary>
        public PanelContext BeginPanel(ResolvedPanelScan scan, PanelExecutionPlan plan, PanelExecutionCoordinator coordinator = null)
        {
            try { return BeginPanelCore(scan, plan, coordinator); }
            catch (Exception error)
            {
                _launchPrepared = false;
                Serilog.Log.Warning(error, "Panel preparation rejected {PanelExecutionId} nest {Nest} script {ScriptId} portion {Portion}",
                    scan?.ExecutionId, Nest, scan?.ScriptId, plan?.Portion);
                throw;
            }
        }
        /// <summary>
        /// Prepares a panel from a frozen scan and plan. Each check runs before the panel, plan,
        /// coordinator and script fields are replaced, so a rejection leaves them as they were.
        /// </summary>
        PanelContext BeginPanelCore(ResolvedPanelScan scan, PanelExecutionPlan plan, PanelExecutionCoordinator coordinator, bool refreshSource = true)
        {
            ArgumentNullException.ThrowIfNull(scan);
            ArgumentNullException.ThrowIfNull(plan);
            EnsurePanelOwnershipAvailable();
            if (ScriptToRun is null || ScriptToRun.Id != scan.ScriptId) throw new ArgumentException("The frozen scan must match the loaded script.", nameof(scan));
            if (refreshSource) PrepareNewRun(true, true);
            ValidateBoundaries(ScriptToRun, plan);
            ValidatePlanBindings(plan);
            // Without a coordinator every assignment must target this nest and portion; one
            // assignment for a different nest requires a shared coordinator.
            if (coordinator is null && scan.Configuration.Assignments.Any(assignment => assignment.Nest != Nest || assignment.Portion != plan.Portion))
                throw new ArgumentException(
                    "Split panel execution requires an explicitly shared coordinator.",
                    nameof(coordinator));
            var sharedCoordinator = coordinator ?? new PanelExecutionCoordinator(scan);
            // A coordinator passed in must belong to the same scan.
            sharedCoordinator.Scan.ValidateCorrelation(scan);
            // Keeps only the units assigned to this physical nest and portion; with none there is
            // nothing to run.
            var units = scan.Units
                .Where(unit => scan.Configuration.Assignments.Any(assignment => assignment.UnitIndex == unit.UnitIndex && assignment.Nest == Nest && assignment.Portion == plan.Portion))
                .ToArray();
            if (units.Length == 0) throw new ArgumentException("No unit portions are assigned to this physical nest.", nameof(scan));
            ValidatePanelGroups(scan, plan, units);
            if (plan.OrchestrationRootStepId.HasValue)
            {
                ValidateOrchestrationStep(ScriptToRun.Steps.Single(step =>
                    step.Id == plan.OrchestrationRootStepId.Value));
                ValidateWorkerGroupControl(ScriptToRun.Steps.Single(step =>
                    step.Id == plan.UnitRootStepId), []);
            }
            var panel = new PanelContext(
                units.Select(unit => unit.SerialCode).ToArray(), ScriptToRun.GetRootStep(), this,
                scan.ExecutionId, units.Select(unit => unit.VirtualNestIndex).ToArray(), scan.IsDebugExecution, scan.IsSelectedDebug);
            var groups = plan.Groups is null ? null : ResolveGroupMembers(panel, scan, plan.Groups);
            // The run works on a copy of the script taken from its root step.
            var scriptCopy = PanelScriptCopy.Create(ScriptToRun, ScriptToRun.GetRootStep().Id);
            sharedCoordinator.Register(plan, Nest);
            CleanRunData();
            Panel = panel;
            panel.Groups = plan.Groups ?? [];
            // Each group starts with placeholder evidence carrying no result, which later
            // execution replaces.
            panel.GroupResults.AddRange(panel.Groups.Select(group =>
                new PanelGroupEvidence(group.Key, group.UnitIndices, null, null, false)));
            // A scan-driven panel ends automatic serial mode.
            _automaticSerials = null; _automaticDebugExecution = false;
            _panelGroupMembers = groups;
            _panelPlan = plan;
            _panelCoordinator = sharedCoordinator;
            _panelScript = scriptCopy;
            InitializeInspection();
            foreach (var context in panel.VirtualNests) context.Portion = plan.Portion;
            TestMethodCatalog.LoadProperties(panel.Resources);
            Serilog.Log.Information(
                "Panel prepared {PanelExecutionId} nest {Nest} script {ScriptId} portion {Portion} root {UnitRootStepId} assignments {AssignmentCount} debug launch {IsDebugExecution}",
                scan.ExecutionId, Nest, scan.ScriptId, plan.Portion, plan.UnitRootStepId, units.Length, scan.IsDebugExecution);
            return panel;
        }
        /// <summary>
        /// Runs the prepared panel and returns its result. In automatic mode the run is first
        /// prepared outside the lock, and a failed preparation is discarded before rethrowing.
        /// </summary>
        public async Task<PanelResult> RunPanelAsync(CancellationToken cancellationToken = default)
        {
            if (_automaticSerials != null && !_panelExecuting)
            {
                try { await PrepareNewRunAsync(true, true); PrepareAutomaticPanel(); }
                catch { DiscardPreparedRun(); throw; }
            }
            PanelContext panel;
            // The start checks and the flag changes happen under the same gate TryCancelPanel
            // uses, so cancellation sees either no run or a run with a live token source.
            lock (_panelExecutionGate)
            {
                EnsurePanelOwnershipAvailable();
                if (Panel is null) { Serilog.Log.Warning("Panel start rejected nest {Nest}: no panel configured", Nest); throw new InvalidOperationException("No panel is configured."); }
                panel = Panel;
                if (_panelPlan is null || panel.FinalizedResult is not null)
                {
                    Serilog.Log.Warning("Panel start rejected {PanelExecutionId} nest {Nest}: unused frozen plan required", panel.ExecutionId, Nest);
                    throw new InvalidOperationException("Panel execution requires a frozen scan and an unused execution plan.");
                }
                _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // RunContinuationsAsynchronously keeps code awaiting the stop signal from running
                // inline when TrySetResult completes it under the lock.
                _panelStopped = new(TaskCreationOptions.RunContinuationsAsynchronously);
                _launchPrepared = false;
                _panelExecuting = true;
                panel.StartTime = DateTime.Now;
                // Releasing the resume event ensures no worker is left waiting from an earlier
                // pause.
                _panelResume.Set();
            }
            using var diagnostics = PanelDiagnostics.Push(_panelCoordinator.Scan, Nest, _panelPlan);
            var elapsed = Stopwatch.StartNew();
            Serilog.Log.Information("Panel physical execution started");
            try
            {
                InitializeCycleTimer();
                StartCycleTimer();
                SetStatusAndProgress(ScriptRunnerStatus.Running, 0);
                // Ungrouped runs outside selected debug execute inline; the others are moved onto
                // the thread pool. ConfigureAwait(false) lets the rest of this method continue on
                // a pool thread.
                await (_panelPlan.Groups is null && !IsSelectedDebug ? ExecutePanelCoreAsync(panel, _cancellationTokenSource.Token) : Task.Run(() => ExecutePanelCoreAsync(panel, _cancellationTokenSource.Token))).ConfigureAwait(false);
                LastPanelResult = panel.FinalizeResults();
                PublishPanelInspection(panel);
                Serilog.Log.Debug("Panel snapshot published assignments {AssignmentCount}", LastPanelResult.VirtualNests.Count);
                Serilog.Log.Information("Panel physical execution completed passed {Passed} assignments {AssignmentCount} elapsed {ElapsedMilliseconds} ms", LastPanelResult.Passed, LastPanelResult.VirtualNests.Count, elapsed.Elapsed.TotalMilliseconds);
                LogDebugCompletion(panel);
                // The coordinator decides whether this result completes the whole panel; the
                // finished event is raised only then and only for a normal completion.
                var lastToPublish = _panelCoordinator.Publish(LastPanelResult);
                PublishFinishedPanel(lastToPublish);
                return LastPanelResult;
            }
            catch (Exception error)
            {
                Serilog.Log.Error(error, "Panel finalization failed");
                throw;
            }
            finally
            {
                // The cycle timer receives the finalized duration, or null when finalization never
                // happened.
                StopCycleTimer(panel.FinalizedResult is null ? null : (panel.FinalizedResult.EndTime - panel.FinalizedResult.StartTime).TotalSeconds);
                lock (_panelExecutionGate)
                {
                    _panelExecuting = false;
                    _panelResume.Set();
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                    _panelStopped.TrySetResult();
                    // Anything other than a finalized passing result, including an exception,
                    // reports Failed.
                    var status = panel.FinalizedResult?.Passed == true ? ScriptRunnerStatus.Passed : ScriptRunnerStatus.Failed;
                    SetStatusAndProgress(status, 100);
                }
                // Raised outside the lock after both success and failure.
                EventSequenceEnd?.Invoke(this);
            }
        }

        void PublishFinishedPanel(bool completed)
        {
            if (!completed || !_panelCoordinator.FinalizedResult.CompletedNormally) return;
            PanelTestFinished?.Invoke(_panelCoordinator.Scan, _panelCoordinator.FinalizedResult);
        }

        /// <summary>
        /// Requests cancellation of a running panel and returns true. The stop-signal task is
        /// handed back even when nothing runs, and it is null before any run and after ResetPanel.
        /// </summary>
        bool TryCancelPanel(out Task stopped)
        {
            lock (_panelExecutionGate)
            {
                stopped = _panelStopped?.Task;
                if (!_panelExecuting) return false;
                Serilog.Log.Information("Panel cancellation requested {PanelExecutionId} nest {Nest}", Panel.ExecutionId, Nest);
                _cancellationTokenSource.Cancel();
                // Wakes a paused run so it can observe the cancellation.
                _panelResume.Set();
                return true;
            }
        }
    }
}
