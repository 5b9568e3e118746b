/*
 * Turns result snapshots from units, runners and the panel into a tree of inspection rows and
 * steps for display. PublishInspection, PublishRunnerInspection and PublishPanelInspection store
 * snapshots under _inspectionLock, but only for the current panel, and then queue a refresh.
 * RefreshInspectionCore builds copies of the script's steps, sets their pass marks, creates and
 * links result rows, and keeps the list of visible roots up to date. Steps in every tree share one
 * change handler, so selection, expansion and breakpoints act as one. ClearInspection drops all of
 * this state, and the next refresh rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using GALMEZA.Extensions;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Tests.Models;

namespace GALMEZA.TestExecutive.Tests
{
    public partial class TestManager
    {
        /// <summary>
        /// Unsubscribes from the units before taking the lock, and raises the SelectedVirtualNest
        /// change only after the lock is released.
        /// </summary>
        private void ClearInspection()
        {
            foreach (VirtualNestContext unit in Panel.VirtualNests)
            {
                unit.PropertyChanged -= InspectionUnitChanged;
            }

            // With _inspectionPanel set to null, every Publish method now fails its panel check.
            // Late snapshots for the old panel are dropped instead of stored.
            lock (_inspectionLock)
            {
                _inspectionSnapshots.Clear();
                _sharedInspectionSnapshots.Clear();
                _inspectionStates.Clear();
                _inspectionOwners.Clear();
                _inspectionPanel = null;
                ReleaseInspectionSteps();
                _selectedVirtualNest = null;
            }
            // Raised outside the lock, so handlers that read inspection state do not run while the
            // lock is held.
            RaisePropertyChanged(nameof(SelectedVirtualNest));
        }

        /// <summary>
        /// Unsubscribing must come before the fields are nulled, because AllInspectionSteps finds
        /// the steps through those same dictionaries.
        /// </summary>
        private void ReleaseInspectionSteps()
        {
            foreach (Step step in AllInspectionSteps())
            {
                step.PropertyChanged -= InspectionStepChanged;
            }

            _inspectionScript = null;
            _inspectionExpansionSources = null;
            _inspectionSteps = null;
            _inspectionUnitScript = null;
            _inspectionUnitSteps = null;
            _inspectionResults = null;
            _inspectionStateRows.Clear();
            _sharedInspectionRows.Clear();
            _inspectionRoots.Clear();
        }

        /// <summary>
        /// One handler serves the main tree, the unit tree and every state root and step. A single
        /// selected step therefore holds across all of them.
        /// </summary>
        private void InspectionStepChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(Step.HasBreakpoint) && sender is Step changed)
            {
                UpdateSelectedBreakpoint(changed);
                return;
            }

            if (args.PropertyName == nameof(Step.IsExpanded) && sender is Step expanded)
            {
                StoreInspectionExpansion(expanded);
                return;
            }

            // Only a step that has just become selected goes on from here. When other steps are
            // cleared to false below, they come back through this handler and stop here, so the
            // handler does not loop.
            if (args.PropertyName != nameof(Step.IsSelected) ||
                sender is not Step selected ||
                !selected.IsSelected)
            {
                return;
            }

            foreach (Step step in AllInspectionSteps().Where(step => step != selected))
            {
                step.IsSelected = false;
            }
            selected.ExpandParent();
        }

        private void InspectionUnitChanged(object sender, PropertyChangedEventArgs args)
        {
            // Progress while a unit is pending or still running is ignored; only other state
            // changes publish its results.
            if (args.PropertyName != nameof(VirtualNestContext.State) ||
                sender is not VirtualNestContext unit ||
                unit.State == VirtualNestExecutionState.Pending ||
                unit.State == VirtualNestExecutionState.Running)
            {
                return;
            }

            PublishInspection(Panel, unit);
        }

        /// <summary>
        /// The unit's snapshot is taken before the lock, so the lock is held only while the result
        /// is stored.
        /// </summary>
        private void PublishInspection(
            PanelContext panel,
            VirtualNestContext unit)
        {
            var results = unit.Results.GetInspectionSnapshot();
            lock (_inspectionLock)
            {
                // A snapshot is kept only if both the active Panel and the inspected panel are the
                // one it was taken from. Otherwise it belongs to a panel that has been replaced or
                // cleared.
                if (!ReferenceEquals(Panel, panel) ||
                    !ReferenceEquals(_inspectionPanel, panel))
                {
                    return;
                }
                _inspectionSnapshots[unit] = results;
            }

            QueueInspectionRefresh(panel);
        }

        /// <summary>
        /// Builds the main copy of the script's steps only once per inspection. After
        /// ClearInspection nulls _inspectionScript, the next refresh builds it again.
        /// </summary>
        private void EnsureInspectionSteps()
        {
            if (_inspectionScript != null || Panel == null)
            {
                return;
            }

            // Uses the panel script when one is set, and falls back to ScriptToRun otherwise.
            Script shared = _panelScript ?? ScriptToRun;
            _inspectionScript = PanelScriptCopy.Create(shared, shared.GetRootStep().Id);
            RestoreInspectionExpansion(_inspectionScript);
            RestoreSelectedInspectionBreakpoints(_inspectionScript);
            // Steps are looked up by Id. ToDictionary throws if two steps share an Id.
            _inspectionSteps = _inspectionScript.Steps.ToDictionary(step => step.Id);
            _inspectionRoots.Add(_inspectionScript.GetRootStep());
            // The copied root is expanded only when the first StepTree item is expanded. If
            // StepTree is null or empty, the root stays collapsed.
            _inspectionScript.GetRootStep().IsExpanded =
                StepTree?.FirstOrDefault()?.IsExpanded == true;

            foreach (Step step in _inspectionSteps.Values)
            {
                step.PropertyChanged += InspectionStepChanged;
            }
        }

        /// <summary>
        /// Yields the main steps, then the unit steps, then each state presentation's root followed
        /// by its steps. A tree that has not been built adds nothing.
        /// </summary>
        private IEnumerable<Step> AllInspectionSteps()
        {
            IEnumerable<Step> main = _inspectionSteps?.Values.AsEnumerable() ?? [];
            IEnumerable<Step> unit = _inspectionUnitSteps?.Values.AsEnumerable() ?? [];
            return main.Concat(unit).Concat(_inspectionStateRows.Values
                .SelectMany(state => state.Steps.Values.Prepend(state.Root)));
        }

        private void PublishRunnerInspection(
            PanelContext panel,
            TestScriptRunner runner,
            VirtualNestContext unit)
        {
            if (runner == null)
            {
                return;
            }

            var results = runner.ExecutionResults.GetInspectionSnapshot();
            // Each evidence item is tagged with its unit's VirtualNestIndex. For a runner with no
            // unit the tag is null.
            var evidence = runner.InspectionStateEvidence
                .Select(evidence => new InspectionStateOccurrence(evidence, unit?.VirtualNestIndex))
                .ToArray();
            lock (_inspectionLock)
            {
                if (!ReferenceEquals(Panel, panel) ||
                    !ReferenceEquals(_inspectionPanel, panel))
                {
                    return;
                }
                // Owners and states are written together under the same key. RefreshInspectionCore
                // relies on this when it looks up the owner of each state entry.
                _inspectionOwners[runner] = unit;
                _inspectionStates[runner] = evidence;
                StoreRunnerSteps(runner, unit, results);
            }
            QueueInspectionRefresh(panel);
        }

        private void PublishPanelInspection(PanelContext panel)
        {
            var results = panel.Results.GetInspectionSnapshot();
            lock (_inspectionLock)
            {
                if (!ReferenceEquals(Panel, panel) ||
                    !ReferenceEquals(_inspectionPanel, panel))
                {
                    return;
                }
                _sharedInspectionSnapshots[panel] = results;
            }
            QueueInspectionRefresh(panel);
        }

        /// <summary>
        /// Refreshes right away when no context has been captured or when the caller is already on
        /// that context. In every other case the refresh is posted to the context, so it runs
        /// there.
        /// </summary>
        private void QueueInspectionRefresh(PanelContext panel)
        {
            SynchronizationContext context = _inspectionContext;
            if (context == null || ReferenceEquals(context, SynchronizationContext.Current))
            {
                RefreshInspection();
                return;
            }
            context.Post(_ => RefreshInspection(), null);
        }

        /// <summary>
        /// A runner with no unit adds its snapshot to the shared set, stored under the runner
        /// itself. A runner with a unit replaces that unit's snapshot, just as PublishInspection
        /// does.
        /// </summary>
        private void StoreRunnerSteps(
            TestScriptRunner runner,
            VirtualNestContext unit,
            IReadOnlyList<VirtualNestStepResult> results)
        {
            if (unit == null)
            {
                _sharedInspectionSnapshots[runner] = results;
                return;
            }

            _inspectionSnapshots[unit] = results;
        }

        /// <summary>
        /// RefreshInspectionCore takes _inspectionLock again. Monitor locks are re-entrant, so this
        /// nested lock does not block.
        /// </summary>
        private void RefreshInspection()
        {
            lock (_inspectionLock)
            {
                RefreshInspectionCore();
            }
        }

        private void RefreshInspectionCore()
        {
            EnsureInspectionSteps();

            IReadOnlyList<VirtualNestStepResult> selectedRows = [];
            VirtualNestStepResult[] sharedRows;
            InspectionStateOccurrence[] stateOccurrences;
            lock (_inspectionLock)
            {
                // With no unit selected, or no snapshot stored for the selected one, selectedRows
                // stays empty.
                if (_selectedVirtualNest != null)
                {
                    _inspectionSnapshots.TryGetValue(_selectedVirtualNest, out selectedRows);
                }
                sharedRows = _sharedInspectionSnapshots.Values
                    .SelectMany(snapshot => snapshot)
                    .ToArray();
                // State evidence is shown when it came from a runner with no unit, or from a
                // runner working for the selected unit.
                stateOccurrences = _inspectionStates
                    .Where(pair =>
                        _inspectionOwners[pair.Key] == null ||
                        _inspectionOwners[pair.Key] == _selectedVirtualNest)
                    .SelectMany(pair => pair.Value)
                    .ToArray();
            }

            // Pass marks are cleared first, so a step that no current snapshot reports shows no
            // result from an earlier refresh.
            foreach (Step step in (_inspectionSteps?.Values.AsEnumerable() ?? [])
                .Concat(_inspectionUnitSteps?.Values.AsEnumerable() ?? []))
            {
                step.ClearPassedFlag();
            }

            selectedRows ??= [];
            // The unit's rows get their own tree only when a step id appears in both the shared
            // and the selected rows. For example, if both report step 5, the unit's pass mark and
            // rows would overwrite the shared ones in a single tree, so a second copy is used.
            bool separateUnitTree = sharedRows
                .Select(result => result.StepId)
                .Intersect(selectedRows.Select(result => result.StepId))
                .Any();
            Dictionary<int, Step> unitSteps = GetUnitInspectionSteps(separateUnitTree);
            List<StepResult> rows = [];
            // Shared rows are linked among themselves before unit rows are added. This keeps a
            // unit row from becoming the parent of a shared row with the same step id.
            AddInspectionRows(sharedRows, rows, true, _inspectionSteps);
            LinkInspectionRows(rows);
            List<StepResult> unitRows = [];
            AddInspectionRows(selectedRows, unitRows, false, unitSteps);
            LinkInspectionRows(unitRows);
            rows.AddRange(unitRows);

            // Cached shared rows whose results are gone from every shared snapshot are dropped.
            // Cached rows that are still current are reused by later refreshes.
            HashSet<VirtualNestStepResult> currentShared = [.. sharedRows];
            foreach (VirtualNestStepResult unreported in _sharedInspectionRows.Keys
                .Where(key => !currentShared.Contains(key)).ToArray())
            {
                _sharedInspectionRows.Remove(unreported);
            }

            List<Step> stateRoots = [];
            foreach (InspectionStateOccurrence state in stateOccurrences)
            {
                InspectionStatePresentation presentation = GetStateInspectionPresentation(state);
                stateRoots.Add(presentation.Root);
                rows.AddRange(presentation.Rows);
            }

            // Updates the visible roots and the overall pass mark before the new rows are
            // published, so the notification sees a consistent tree.
            UpdateStateInspectionRoots(stateRoots, separateUnitTree);
            UpdateOverallInspectionMain();
            RefreshSelectedDebugHit();
            _inspectionResults = rows;
            NotifyInspectionResults();
        }

        private void UpdateOverallInspectionMain()
        {
            Step main = _inspectionScript?.GetRootStep();
            if (main == null)
            {
                return;
            }
            main.Passed = GetOverallInspectionPassed();
        }

        /// <summary>
        /// Returns null when there is no panel. Returns false if any error detail, unit, snapshot
        /// row or effective state evidence shows a failure. Otherwise it returns the finalized
        /// result's Passed, which is null until the panel has a finalized result.
        /// </summary>
        private bool? GetOverallInspectionPassed()
        {
            if (Panel == null)
            {
                return null;
            }

            bool failed = Panel.ErrorDetails != null ||
                Panel.VirtualNests.Any(unit => unit.Passed == false) ||
                _inspectionSnapshots.Values.Concat(_sharedInspectionSnapshots.Values)
                    .SelectMany(snapshot => snapshot)
                    .Any(HasInspectionFailure) ||
                _inspectionStates.Values.SelectMany(states => states).Any(state =>
                    state.Result.IsEffective &&
                    (state.Result.Passed == false || state.Result.StepResults.Any(HasInspectionFailure)));
            return failed ? false : Panel.FinalizedResult?.Passed;
        }

        /// <summary>
        /// Keeps the main root in place, removes roots that are no longer wanted, and appends the
        /// new ones. When a separate unit tree is in use, its root comes first among the roots
        /// added after the main root.
        /// </summary>
        private void UpdateStateInspectionRoots(
            IReadOnlyCollection<Step> states,
            bool separateUnitTree)
        {
            Step main = _inspectionScript?.GetRootStep();
            List<Step> additionalRoots = states.ToList();
            if (separateUnitTree)
            {
                additionalRoots.Insert(0, _inspectionUnitScript.GetRootStep());
            }

            // The list is copied with ToArray before the loop, because _inspectionRoots is changed
            // while it is being walked.
            foreach (Step root in _inspectionRoots
                .Where(step => step != main && !additionalRoots.Contains(step))
                .ToArray())
            {
                _inspectionRoots.Remove(root);
            }

            foreach (Step root in additionalRoots.Where(step => !_inspectionRoots.Contains(step)))
            {
                _inspectionRoots.Add(root);
            }
        }

        /// <summary>
        /// Without a separate tree, unit rows go on the main steps. The unit copy is built on first
        /// need and reused after that, even while its root is hidden.
        /// </summary>
        private Dictionary<int, Step> GetUnitInspectionSteps(bool separateTree)
        {
            if (!separateTree)
            {
                return _inspectionSteps;
            }
            if (_inspectionUnitSteps != null)
            {
                return _inspectionUnitSteps;
            }

            Script shared = _panelScript ?? ScriptToRun;
            _inspectionUnitScript = PanelScriptCopy.Create(shared, shared.GetRootStep().Id);
            RestoreInspectionExpansion(_inspectionUnitScript);
            RestoreSelectedInspectionBreakpoints(_inspectionUnitScript);
            // The unit copy restores the same stored expansion and breakpoints as the main copy,
            // so both trees start out looking alike.
            _inspectionUnitSteps = _inspectionUnitScript.Steps.ToDictionary(step => step.Id);
            foreach (Step step in _inspectionUnitSteps.Values)
            {
                step.PropertyChanged += InspectionStepChanged;
            }

            return _inspectionUnitSteps;
        }

        private void LinkInspectionRows(List<StepResult> rows)
        {
            // When two snapshots report one step id, its last row is the parent its children link
            // to, as the step's pass mark also takes the last result.
            Dictionary<int, StepResult> byStepId = rows.GroupBy(row => row.Step.Id)
                .ToDictionary(group => group.Key, group => group.Last());
            foreach (StepResult row in rows)
            {
                LinkInspectionResult(row, byStepId);
            }
        }

        private void AddInspectionRows(
            IEnumerable<VirtualNestStepResult> snapshot,
            List<StepResult> rows,
            bool isShared,
            Dictionary<int, Step> steps)
        {
            foreach (VirtualNestStepResult result in snapshot)
            {
                // Results for step ids that are not in the target tree, or for a tree that has not
                // been built, are skipped without adding a row.
                if (steps == null || !steps.TryGetValue(result.StepId, out Step step))
                {
                    continue;
                }

                // When a step id is reported more than once, the later result overwrites the pass
                // mark. This matches the last-row parent chosen in LinkInspectionRows.
                step.Passed = result.Passed;
                rows.Add(GetInspectionRow(result, step, isShared));
            }
        }

        /// <summary>
        /// Unit rows are created anew on every refresh and tagged with the selected unit's index.
        /// Shared rows are cached per source result and carry no index.
        /// </summary>
        private StepResult GetInspectionRow(
            VirtualNestStepResult source,
            Step step,
            bool isShared)
        {
            if (!isShared)
            {
                return CreateInspectionResult(source, step, false, SelectedVirtualNest?.VirtualNestIndex);
            }

            // A cached row keeps its identity across refreshes. Its parent and children are reset
            // so that LinkInspectionRows can link it again from scratch.
            if (_sharedInspectionRows.TryGetValue(source, out StepResult existing))
            {
                existing.Children.Clear();
                existing.Parent = null;
                return existing;
            }

            StepResult shared = CreateInspectionResult(source, step, true, null);
            _sharedInspectionRows.Add(source, shared);
            return shared;
        }

        /// <summary>
        /// Presentations are cached by evidence Identity. They are rebuilt only when a different
        /// evidence instance arrives for that identity.
        /// </summary>
        private InspectionStatePresentation GetStateInspectionPresentation(
            InspectionStateOccurrence occurrence)
        {
            InspectionStateEvidence evidence = occurrence.Result;
            if (!_inspectionStateRows.TryGetValue(evidence.Identity, out InspectionStatePresentation presentation))
            {
                presentation = CreateStateInspectionPresentation(evidence);
                _inspectionStateRows.Add(evidence.Identity, presentation);
            }

            // A new presentation has no Evidence yet, so it always falls through and is built the
            // first time it is seen.
            if (ReferenceEquals(presentation.Evidence, evidence))
            {
                return presentation;
            }

            presentation.Evidence = evidence;
            presentation.Root.Passed = evidence.Passed;
            // Expansion state is captured by key before the children are rebuilt, and restored
            // afterward, so a user's expanded nodes survive the rebuild.
            var expansions = presentation.Steps.ToDictionary(
                pair => pair.Key,
                pair => pair.Value.IsExpanded);
            bool rootExpanded = presentation.Root.IsExpanded;
            var rows = new List<StepResult>();
            InspectionStepResult request = CreateStateRequestRow(occurrence, presentation.Root);
            if (request != null)
            {
                rows.Add(request);
            }
            foreach (VirtualNestStepResult result in evidence.StepResults)
            {
                AddStateInspectionChild(result, presentation.Root, request, occurrence, presentation, rows);
            }
            RestoreStateInspectionExpansion(presentation, expansions, rootExpanded);
            presentation.Rows = rows;
            return presentation;
        }

        /// <summary>
        /// The root's name joins the request type, the requesting step id and the start time in
        /// round-trip "O" format. The root is wired to the shared step handler like every other
        /// inspection step.
        /// </summary>
        private InspectionStatePresentation CreateStateInspectionPresentation(
            InspectionStateEvidence evidence)
        {
            var root = new Step
            {
                Name = $"{evidence.RequestType}: {evidence.RequestingStepId} ({evidence.StartTime:O})"
            };
            root.PropertyChanged += InspectionStepChanged;
            return new InspectionStatePresentation { Root = root };
        }

    }
}
