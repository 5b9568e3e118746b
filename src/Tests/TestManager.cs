/*
 * Keeps the expanded or collapsed state of step trees steady while the inspection view switches
 * between scripts and virtual nests, and runs grouped panel execution, where an orchestration
 * script lets groups of virtual nests in one at a time. CreateGroupedPanelPlan finds subtree ids
 * by name and builds a PanelExecutionPlan. ExecuteGroupedPanelAsync then runs RunOrchestration on
 * a long-running task and gives the orchestration runner a callback. Each call of that callback
 * checks the group order, runs RunSelectedGroup for the member nests in parallel and records
 * PanelGroupEvidence. The validation helpers reject plans and scripts that grouping cannot run.
 * Expansion state lives in _inspectionExpansionSources, keyed by (script id, step id).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GALMEZA.CommonModels.TestRuns;
using GALMEZA.CommonModels.TestRuns.Panel;
using GALMEZA.Databases;
using GALMEZA.Databases.Models;
using GALMEZA.Extensions;
using GALMEZA.MVVM;
using GALMEZA.Settings;
using GALMEZA.TestExecutive.Core.Barcode;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Helpers;
using GALMEZA.TestExecutive.Interfaces.Tests;
using GALMEZA.TestExecutive.Properties;
using GALMEZA.TestExecutive.Tests.Interfaces;
using GALMEZA.TestExecutive.Tests.Models;
using GALMEZA.TestExecutive.Tests.Results;
using Newtonsoft.Json;
using Serilog;
using Serilog.Context;
using Serilog.Core;

namespace GALMEZA.TestExecutive.Tests
{
    /// <summary>
    ///     Contains all the tests and related data and methods used for running
    /// </summary>
    public partial class TestManager : BindableBase, ITestManager, ITestMethodsResources, ITestScriptStatusReporter,
        IStepSequenceDebugger, ITestStatusContainer, IPanelExecutionManager, IPanelTestManager
    {
        /// <summary>
        /// The key uses the owning Script's Id, or ScriptId when Script is null, so a step gets a
        /// key even when it has no loaded Script object. ToDictionary throws ArgumentException if
        /// two steps give the same (script id, step id) pair.
        /// </summary>
        static Dictionary<(int ScriptId, int StepId), bool> CaptureExpansion(
            Script script) =>
            ExpansionSteps(script).ToDictionary(
                step => (step.Script?.Id ?? step.ScriptId, step.Id),
                step => step.IsExpanded);

        /// <summary>
        /// Every step in the script is assigned. A step missing from the map, or any step when the
        /// map is null, ends up collapsed rather than keeping its old value.
        /// </summary>
        static void RestoreExpansion(
            Script script,
            IReadOnlyDictionary<(int ScriptId, int StepId), bool> expansion)
        {
            foreach (var step in ExpansionSteps(script))
            {
                step.IsExpanded =
                    expansion is not null
                    && expansion.TryGetValue((
                        step.Script?.Id ?? step.ScriptId,
                        step.Id), out var isExpanded)
                        && isExpanded;
            }
        }

        /// <summary>
        /// The same step can be shown by a different Step instance in the shared and per-unit
        /// inspection maps. This copies the flag to the instance with the same id, but only when
        /// its script id matches and it is not the changed object itself.
        /// </summary>
        static void SynchronizeInspectionExpansion(
            Step changed,
            Dictionary<int, Step> steps)
        {
            if (steps is not null
                && steps.TryGetValue(changed.Id, out var represented)
                && represented.ScriptId == changed.ScriptId
                && !ReferenceEquals(represented, changed))
            {
                represented.IsExpanded = changed.IsExpanded;
            }
        }

        /// <summary>
        /// An explicit entry keyed by step id wins. Otherwise the flag comes from the source step
        /// for (scriptId, stepId). With no scriptId the result is false. For example, step 7
        /// missing from expansion, scriptId 3 and a source (3, 7) that is expanded gives true.
        /// </summary>
        static bool GetStateInspectionExpansion(
            int stepId,
            int? scriptId,
            Dictionary<int, bool> expansion,
            Dictionary<(int ScriptId, int StepId), Step> sources) =>
            expansion.TryGetValue(stepId, out var isExpanded)
                ? isExpanded
                : scriptId is int id
                    && sources.TryGetValue((id, stepId), out var source)
                    && source.IsExpanded;

        /// <summary>
        /// The source map is built from ScriptToRun only on the first call and is reused after
        /// that. Its Step instances therefore carry whatever StoreInspectionExpansion wrote into
        /// them, and each restore copies those flags into a plain map first.
        /// </summary>
        void RestoreInspectionExpansion(Script script)
        {
            _inspectionExpansionSources ??= ExpansionSteps(ScriptToRun).ToDictionary(
                step => (step.Script?.Id ?? step.ScriptId, step.Id),
                step => step);
            RestoreExpansion(
                script,
                _inspectionExpansionSources.ToDictionary(
                    pair => pair.Key,
                    pair => pair.Value.IsExpanded));
        }

        void RestoreStateInspectionExpansion(
            InspectionStatePresentation state,
            Dictionary<int, bool> expansion,
            bool rootExpanded)
        {
            // Steps are handled in descending ExpansionDepth order. Each step reads the explicit
            // map first, then the shared source for the evidence's script.
            foreach (var step in state.Steps.Values
                .OrderByDescending(ExpansionDepth))
            {
                step.IsExpanded = GetStateInspectionExpansion(
                    step.Id,
                    state.Evidence.ScriptId,
                    expansion,
                    _inspectionExpansionSources);
            }

            // The root's flag comes only from the caller's argument, not from the stored maps, and
            // it is set after the loop.
            state.Root.IsExpanded = rootExpanded;
        }

        /// <summary>
        /// The step is ignored if neither inspection map holds this exact instance, or if no source
        /// entry exists for its (script id, step id) key. Otherwise the source is updated, so later
        /// restores see the change, and then both inspection maps are brought into line.
        /// </summary>
        void StoreInspectionExpansion(Step changed)
        {
            if (_inspectionSteps?.Values.Contains(changed) != true
                && _inspectionUnitSteps?.Values.Contains(changed) != true
                || !_inspectionExpansionSources.TryGetValue(
                    (changed.Script?.Id ?? changed.ScriptId, changed.Id),
                    out var source))
            {
                return;
            }

            source.IsExpanded = changed.IsExpanded;
            SynchronizeInspectionExpansion(changed, _inspectionSteps);
            SynchronizeInspectionExpansion(changed, _inspectionUnitSteps);
        }

        /// <summary>
        /// Maps each group key to its virtual nest contexts in two lookups: the logical unit index
        /// goes to a virtual nest index through the scan, and that index goes to the panel context.
        /// Units missing from the scan are dropped. For example, group "A" with units [0,1,2] and a
        /// scan holding 0→4 and 2→5 yields [nest 4, nest 5]. Keys compare ordinally.
        /// </summary>
        static IReadOnlyDictionary<string, IReadOnlyList<VirtualNestContext>> ResolveGroupMembers(
            PanelContext panel,
            ResolvedPanelScan scan,
            IReadOnlyList<VirtualNestGroupDefinition> groups)
        {
            var contexts = panel.VirtualNests.ToDictionary(unit => unit.VirtualNestIndex);
            var indices = scan.Units.ToDictionary(
                unit => unit.UnitIndex,
                unit => unit.VirtualNestIndex);
            return groups.ToDictionary<VirtualNestGroupDefinition, string, IReadOnlyList<VirtualNestContext>>(
                group => group.Key,
                group => Array.AsReadOnly(group.UnitIndices
                    .Where(indices.ContainsKey)
                    .Select(index => contexts[indices[index]])
                    .ToArray()),
                StringComparer.Ordinal);
        }

        static void ValidateGroupPreparation(
            ResolvedPanelScan scan,
            PanelExecutionPlan plan,
            PanelUnitSerial[] units,
            bool requirePartition = true)
        {
            // A plan without groups is an ungrouped plan, so there is nothing to check.
            if (plan.Groups is null)
            {
                return;
            }

            // Grouping is only allowed without inter-unit dependencies and with exactly one
            // required portion.
            if (plan.Dependencies.Count != 0
                || scan.Configuration.RequiredPortions.Count != 1)
            {
                throw new NotSupportedException(
                    "Grouped execution supports independent single-portion plans only.");
            }

            if (plan.Groups.Count == 0
                || plan.Groups.Any(group => group is null))
            {
                throw new ArgumentException(
                    "A grouped plan requires nonempty groups.",
                    nameof(plan));
            }

            if (plan.Groups.Select(group => group.Key)
                .Distinct(StringComparer.Ordinal).Count() != plan.Groups.Count)
            {
                throw new ArgumentException(
                    "Group keys must be unique.",
                    nameof(plan));
            }

            // A matching count and equal sorted sequences together mean each assigned unit appears
            // exactly once. With units {1,2,3}, groups [1,2],[3] pass. [1,2],[2,3] fails on count
            // (4 vs 3). [1,1],[3] has the right count but sorts to 1,1,3, not 1,2,3, so it fails
            // too.
            var groupedUnits = plan.Groups
                .SelectMany(group => group.UnitIndices).ToArray();
            if (requirePartition && (groupedUnits.Length != units.Length
                || !groupedUnits.Order().SequenceEqual(
                    units.Select(unit => unit.UnitIndex).Order())))
            {
                throw new ArgumentException(
                    "Groups must partition this plan's assigned logical unit indices exactly once.",
                    nameof(plan));
            }
        }

        static void ValidatePanelGroups(
            ResolvedPanelScan scan,
            PanelExecutionPlan plan,
            PanelUnitSerial[] units)
        {
            // When the scan is in selected-debug mode the partition check is skipped, but the
            // structural group checks still run.
            ValidateGroupPreparation(scan, plan, units, !scan.IsSelectedDebug);
        }

        /// <summary>
        /// Walks only enabled steps, so a disabled step hides its whole subtree. Each state script
        /// is entered once, because HashSet.Add returns false for a script already seen, which also
        /// stops endless recursion between states that refer to each other.
        /// </summary>
        static void ValidateWorkerGroupControl(
            Step step,
            HashSet<Script> states)
        {
            if (!step.IsEnabled)
            {
                return;
            }

            if (step.Method?.Name == "RunGroup")
            {
                throw new ArgumentException(
                    "RunGroup cannot appear in a worker script or its states.");
            }

            if (step.State is Script state && states.Add(state))
            {
                ValidateWorkerGroupControl(state.GetRootStep(), states);
            }

            foreach (var child in step.Children)
            {
                ValidateWorkerGroupControl(child, states);
            }
        }

        static void ValidateOrchestrationStep(Step step)
        {
            if (!step.IsEnabled)
            {
                return;
            }

            // An orchestration step must run exactly once, must report, and must not enter a
            // state. Any one of these violations rejects the plan.
            if (step.MaxAttempts != 1
                || step.RunUntilPassed
                || step.StateId is not null
                || !step.ReportResults)
            {
                throw new NotSupportedException(
                    "Orchestration steps must report results and cannot retry or enter states. Put per-unit state work in the unit script.");
            }

            foreach (var child in step.Children)
            {
                ValidateOrchestrationStep(child);
            }
        }

        /// <summary>
        /// Resolve searches the whole flattened ScriptToRun for an exact, case-sensitive name and
        /// fails unless it finds exactly one match. The portion and method factories come from the
        /// full-script plan, which is built after the ownership check. Setup and teardown ids stay
        /// null when their names are not given.
        /// </summary>
        public PanelExecutionPlan CreateGroupedPanelPlan(
            string unitSubtreeName,
            string orchestrationSubtreeName,
            IEnumerable<VirtualNestGroupDefinition> groups,
            string setupSubtreeName = null,
            string teardownSubtreeName = null,
            bool supportsSelectedDebug = false)
        {
            int Resolve(string name)
            {
                var matches = ScriptToRun.Flatten()
                    .Where(step => step.Name == name)
                    .ToArray();
                if (matches.Length != 1)
                {
                    throw new ArgumentException(
                        $"Expected exactly one subtree named '{name}' beneath the script root; found {matches.Length}. Names are case-sensitive. Save and reload the script after editing.",
                        nameof(name));
                }

                return matches[0].Id;
            }

            EnsurePanelOwnershipAvailable();
            var fullScript = CreateFullScriptPanelPlan();
            int? setupStepId = setupSubtreeName is null ? null : Resolve(setupSubtreeName);
            int? teardownStepId = teardownSubtreeName is null ? null : Resolve(teardownSubtreeName);
            return new PanelExecutionPlan(
                Resolve(unitSubtreeName),
                fullScript.Portion,
                fullScript.MethodFactories,
                setupStepId,
                teardownStepId,
                null,
                Resolve(orchestrationSubtreeName),
                groups,
                supportsSelectedDebug);
        }

        async Task ExecuteGroupedPanelAsync(PanelContext panel, CancellationToken token)
        {
            // next is the index of the next expected group. admitting is a 0/1 flag. The callback
            // and the final check below share both values.
            var next = 0;
            var admitting = 0;
            // RunOrchestration blocks for the whole script, and each group call blocks on its
            // workers, so it runs on a LongRunning task instead of a pooled thread.
            await Task.Factory.StartNew(
                () => RunOrchestration(
                    panel,
                    key =>
                    {
                        // CompareExchange sets the flag to 1 only while it is 0. Finding 1 means
                        // another group call is still in progress.
                        if (Interlocked.CompareExchange(ref admitting, 1, 0) != 0)
                        {
                            throw new InvalidOperationException(
                                "Concurrent group invocation is forbidden.");
                        }

                        try
                        {
                            token.ThrowIfCancellationRequested();
                            WaitForPanelResume(true, token);
                            // The key must equal the group at position next. With groups A, B: the
                            // calls "A", "B" pass; "B" first fails; "A" twice fails on the second
                            // call because B is expected; and a third call fails because next has
                            // reached Count.
                            if (next >= _panelPlan.Groups.Count
                                || _panelPlan.Groups[next].Key != key)
                            {
                                throw new InvalidOperationException(
                                    $"Group '{key}' is unknown, repeated or out of order; expected '{_panelPlan.Groups.ElementAtOrDefault(next)?.Key}'.");
                            }

                            using (LogContext.PushProperty("GroupKey", key))
                            {
                                var group = _panelPlan.Groups[next];
                                panel.CurrentGroupKey = key;
                                NestStatus = string.Format(
                                    CultureInfo.CurrentCulture,
                                    Resource.PanelGroupProgress,
                                    key,
                                    next + 1,
                                    _panelPlan.Groups.Count);
                                Log.Information(
                                    "Panel group admitted {GroupKey} units {UnitIndices}",
                                    key,
                                    group.UnitIndices);
                                RunSelectedGroup(panel, group, next, token);
                                // next moves forward only after the group returned without
                                // throwing, so a failed group is never counted.
                                next++;
                                panel.CompletedGroupCount = next;
                                // Progress counts completed nests across the whole panel, not just
                                // this group. For example, 3 of 8 completed gives 37.5.
                                SetProgress(100d * panel.VirtualNests.Count(
                                    unit => unit.State == VirtualNestExecutionState.Completed)
                                    / panel.VirtualNests.Count);
                                Log.Information("Panel group completed {GroupKey}", key);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "Panel group failed {GroupKey}", key);
                            throw;
                        }
                        finally
                        {
                            // The flag is cleared even when the group throws, so the state of
                            // admitting never outlives a call.
                            Interlocked.Exchange(ref admitting, 0);
                        }
                    },
                    token),
                token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default).ConfigureAwait(false);

            // If the orchestration script returns before calling the callback for every group, the
            // run fails here.
            if (next != _panelPlan.Groups.Count)
            {
                throw new InvalidOperationException(
                    "Orchestration ended before every group was invoked.");
            }
        }

        void RunSelectedGroup(
            PanelContext panel,
            VirtualNestGroupDefinition group,
            int groupIndex,
            CancellationToken token)
        {
            // Each member nest gets its own runner. The finally block releases every runner added
            // here, even if creating a later one throws.
            var workers = new Dictionary<VirtualNestContext, TestScriptRunner>();
            var started = DateTime.Now;
            var completed = false;
            try
            {
                foreach (var unit in _panelGroupMembers[group.Key])
                {
                    unit.Resources = CreateExecutionResources(unit.Resources, false);
                    var runner = CreatePanelRunner(
                        _panelPlan.UnitRootStepId,
                        unit.Resources,
                        token,
                        true,
                        null,
                        unit);
                    // The nest's Results point at the runner's live ExecutionResults before the
                    // run starts.
                    unit.Results = runner.ExecutionResults;
                    workers.Add(unit, runner);
                }

                // Workers run in parallel on the thread pool, and this thread blocks until all of
                // them finish.
                Task.WhenAll(workers.Select(worker => Task.Run(
                        () => RunVirtualNestAsync(worker.Key, worker.Value, token))))
                    .GetAwaiter().GetResult();
                // Cancellation is checked first, so a cancelled group throws
                // OperationCanceledException instead of the abort message.
                token.ThrowIfCancellationRequested();
                if (workers.Keys.Any(unit => unit.State != VirtualNestExecutionState.Completed))
                {
                    throw new InvalidOperationException(
                        "A group worker aborted; further admission is forbidden.");
                }

                completed = true;
            }
            finally
            {
                foreach (var runner in workers.Values)
                {
                    ReleasePanelRunner(panel, runner);
                }

                // Evidence is written on every path, including failure. It is marked passed only
                // when all workers completed and the panel has no error.
                panel.GroupResults[groupIndex] = new PanelGroupEvidence(
                    group.Key,
                    group.UnitIndices,
                    started,
                    DateTime.Now,
                    completed && panel.ErrorDetails is null)
                {
                    AdmittedUnitIndices = SelectedGroupAdmission(group)
                };
            }

            if (panel.ErrorDetails is not null)
            {
                throw new InvalidOperationException(panel.ErrorDetails);
            }
        }

        /// <summary>
        /// Returns null outside selected debug. In selected debug it returns the group's indices
        /// that are present in the coordinator's scan, in group order; for example, group [0,1,2]
        /// with only unit 1 scanned gives [1].
        /// </summary>
        IReadOnlyList<int> SelectedGroupAdmission(VirtualNestGroupDefinition group)
        {
            if (!IsSelectedDebug)
            {
                return null;
            }

            return group.UnitIndices
                .Where(index => _panelCoordinator.Scan.Units.Any(unit => unit.UnitIndex == index))
                .ToArray();
        }

        void RunOrchestration(
            PanelContext panel,
            Action<string> runGroup,
            CancellationToken token)
        {
            // OrchestrationRootStepId.Value throws InvalidOperationException for a plan without an
            // orchestration root. runGroup goes to the runner so that orchestration steps can call
            // back into group admission.
            var runner = CreatePanelRunner(
                _panelPlan.OrchestrationRootStepId.Value,
                CreateExecutionResources(panel.Resources, true),
                token,
                true,
                runGroup,
                null);
            try
            {
                runner.RunScript();
                // A null result counts as failure, the same as false.
                if (runner.Result != true)
                {
                    throw new InvalidOperationException(
                        "Orchestration failed: " + runner.ErrorMessage);
                }
            }
            finally
            {
                // Lifecycle results, state results and inspection data are published before
                // disposal, even when the script failed or threw.
                panel.LifecycleResults.AddRange(
                    VirtualNestResult.SnapshotResults(runner.ExecutionResults));
                panel.LifecycleStateResults.AddRange(runner.GetStateRequestList()
                    .Select(result => new VirtualNestStateResult(result)));
                PublishRunnerInspection(panel, runner, null);
                DisposePanelRunner(runner);
            }
        }

        /// <summary>
        /// True when this result or any descendant at any depth failed.
        /// </summary>
        static bool HasInspectionFailure(VirtualNestStepResult result) =>
            !result.Passed || result.Children.Any(HasInspectionFailure);

        static InspectionStepResult CreateInspectionResult(
            VirtualNestStepResult source,
            Step step,
            bool isShared = false,
            int? unitIndex = null) =>
            new InspectionStepResult
            {
                IsShared = isShared,
                VirtualNestIndex = unitIndex,
                Step = step,
                StepName = source.StepName,
                MethodName = source.MethodName,
                StateName = source.StateName,
                Passed = source.Passed,
                FailType = source.FailType,
                Attempts = source.Attempts,
                FailedAttempts = source.FailedAttempts,
                StartTime = source.StartTime,
                DurationInMillis = source.DurationInSeconds * MillisecondsPerSecond,
                MethodDurationInMillis = source.MethodDurationInMillis,
                TimeSinceLastFailedAttemptInMillis = source.TimeSinceLastFailedAttemptInMillis,
                Details = source.Details,
                TimeoutCondition = source.TimeoutCondition,
                MaxAttemptsCondition = source.MaxAttemptsCondition
            };

        /// <summary>
        /// The virtual nest whose steps and results are shown for inspection.
        /// </summary>
        public VirtualNestContext SelectedVirtualNest
        {
            get => _selectedVirtualNest;
            set
            {
                // Setting the same instance again does nothing, so there is no rebuild and no
                // notifications.
                if (ReferenceEquals(value, _selectedVirtualNest))
                {
                    return;
                }

                // A non-null nest must belong to the current panel. With no panel, every non-null
                // value is rejected.
                if (value is not null
                    && Panel?.VirtualNests.Contains(value) != true)
                {
                    throw new ArgumentException(
                        "The selected virtual nest must belong to this manager's panel.",
                        nameof(value));
                }

                // The field is stored before the inspection steps are rebuilt and refreshed,
                // because those steps read the newly selected nest. Both properties are raised
                // last.
                _selectedVirtualNest = value;
                EnsureInspectionSteps();
                RefreshInspection();
                RaisePropertyChanged(nameof(SelectedVirtualNest));
                RaisePropertyChanged(nameof(InspectionStepTree));
            }
        }

        /// <summary>
        /// With a panel, the inspection roots are shown; without one, the plain step tree is shown.
        /// </summary>
        public IEnumerable<Step> InspectionStepTree =>
            Panel is not null ? _inspectionRoots : StepTree;

        public IEnumerable<StepResult> InspectionStepResults
        {
            get
            {
                if (Panel is not null)
                {
                    return _inspectionResults;
                }

                return LastRun?.StepResults;
            }
        }

        public string InspectionPanelError => Panel?.ErrorDetails;

        /// <summary>
        /// With a panel, a null list gives false, because a lifted comparison with null is false.
        /// Without a panel, only the existence of a last run matters.
        /// </summary>
        public bool HasInspectionResults =>
            Panel is not null
                ? _inspectionResults?.Count > 0
                : LastRun is not null;

        public void SetInspectionSynchronizationContext(SynchronizationContext context)
        {
            ArgumentNullException.ThrowIfNull(context);
            // An explicitly set context is kept, because InitializeInspection only captures the
            // current context when none is set.
            _inspectionContext = context;
        }

        void InitializeInspection()
        {
            // Requires Panel to be non-null, because its VirtualNests are read without a check.
            _inspectionContext ??= SynchronizationContext.Current;
            lock (_inspectionLock)
            {
                _inspectionPanel = Panel;
            }

            foreach (var unit in Panel.VirtualNests)
            {
                unit.PropertyChanged += InspectionUnitChanged;
            }

            // Selects the nest with the lowest index. An empty panel gives null, which is a no-op
            // when nothing was selected before.
            SelectedVirtualNest = Panel.VirtualNests
                .OrderBy(unit => unit.VirtualNestIndex)
                .FirstOrDefault();
            NotifyInspectionResults();
        }
    }
}
