/*
 * Walks a script's step tree to choose which step runs next and records each run's result through
 * a StepResultManager. The constructor sets the root as StepToRun. Callers run StepToRun and pass
 * the attempt to UpdateResultsAndStepToRun, which stores the result and advances through
 * TryGetNextStep. Candidates are tried in order: enabled children when the step's children
 * condition allows, a retry of the same step, the next enabled sibling unless a failure discards
 * the group, then ancestors that may retry or move on. GetRootStepTraversal walks enabled steps
 * depth-first using only the node helper and never touches results.
 */
using GALMEZA.TestExecutive.Models;
using System;
using System.Collections.Generic;
using DB = GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Tests
{
    public class TestScriptTreeNavigator
    {
        /// <summary>
        /// Marks where upward climbing stops in TryGetNextRunnableAncestor, through IsRootStep.
        /// </summary>
        private readonly DB.Step _rootStep;
        public readonly StepResultManager _resultManager;
        /// <summary>
        /// Built once from the script and root, and answers every first-enabled-child and
        /// next-enabled-sibling query.
        /// </summary>
        private readonly ScriptNodeHelper _treeConnHelper;

        /// <summary>
        /// May be null; called with the last step handled when no next step exists.
        /// </summary>
        protected Action<DB.Step> OnSequenceEnding { get; }

        // = Full step to run
        public DB.Step StepToRun { get; private set; }

        /// <summary>
        /// Becomes false once the sequence has ended.
        /// </summary>
        public bool HasStepToRun => StepToRun != null;

        /// <summary>
        /// An explicit root skips the null and enabled checks that GetRootStep applies to the
        /// script's own root.
        /// </summary>
        public TestScriptTreeNavigator(DB.Script script, StepResultManager resultManager, DB.Step explicitRootStep = null, Action<DB.Step> onSequenceEnding = null)
        {
            if (resultManager == null) throw new ArgumentNullException(nameof(resultManager));

            _resultManager = resultManager;
            OnSequenceEnding = onSequenceEnding;

            var rootStep = explicitRootStep ?? GetRootStep(script);

            _rootStep = StepToRun = rootStep;
            _treeConnHelper = new ScriptNodeHelper(script, _rootStep);
        }

        private static DB.Step GetRootStep(DB.Script script)
        {
            var scriptRoot = script.GetRootStep(true, true);

            if (scriptRoot == null) throw new InvalidOperationException("Could not get root step.");
            // A disabled root is rejected here, so navigation never starts from it.
            if (!scriptRoot.IsEnabled) throw new InvalidOperationException($"Script root step '{scriptRoot.Name}' is disabled.");

            return scriptRoot;
        }

        /// <summary>
        /// Depth-first search algorithm to iterate over the step tree.
        /// </summary>
        public IEnumerable<DB.Step> GetRootStepTraversal()
        {
            if (_rootStep == null) throw new InvalidOperationException("Root step is null.");

            DB.Step currentStep = _rootStep;

            // The root is yielded first, whether or not it is enabled.
            yield return currentStep;

            // Each round goes down from the step reached, then back up to the next ancestor
            // sibling, whose subtree the next round walks.
            while (true)
            {
                while (true)
                {
                    // In the down phase a step's first child is preferred, and a leaf falls
                    // through to its next sibling. For the tree R{A{A1},B} this yields R, A, A1,
                    // then breaks at A1.
                    if (_treeConnHelper.TryGetFirstEnabledChild(currentStep, out DB.Step nextStepToGo))
                    {
                        currentStep = nextStepToGo;
                        yield return currentStep;
                    }
                    else if (_treeConnHelper.TryGetNextEnabledSibling(currentStep, out DB.Step nextSiblingStep))
                    {
                        currentStep = nextSiblingStep;
                        yield return currentStep;
                    }
                    else
                    {
                        break;
                    }
                }

                // Tree has be leaf-traversed at this point, going back up 

                while (true)
                {
                    // In the up phase A1 climbs to A, whose sibling B is yielded. The outer loop
                    // then descends from B. B has no child or sibling, so the walk climbs to R and
                    // then to null, giving the order R, A, A1, B.
                    currentStep = currentStep.Parent;

                    // The walk ends only when climbing passes a step whose Parent is null.
                    if (currentStep == null) yield break; // Tree entirely traversed

                    if (_treeConnHelper.TryGetNextEnabledSibling(currentStep, out var nextAncestorSibling))
                    {
                        currentStep = nextAncestorSibling;
                        yield return currentStep;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the navigator result with 'runData' information and moves the step to run
        /// </summary>
        public void UpdateResultsAndStepToRun(StepRunAttempt currentResult)
        {
            if (currentResult == null) throw new ArgumentNullException(nameof(currentResult));
            if (currentResult.Step == null) throw new ArgumentException("Step cannot be null.", nameof(currentResult));
            // Results may only be recorded for the step currently handed out. After the sequence
            // ends StepToRun is null, and reading its Id here throws.
            if (StepToRun.Id != currentResult.Step.Id)
            {
                throw new ArgumentException($"Cannot update result. Current step is '{StepToRun.Name}' (Id = {StepToRun.Id})," +
                                            $" but result points to step '{currentResult.Step.Name}' (Id = {currentResult.Step.Id}).");
            }

            // A false return leaves StepToRun null, which ends the sequence for the caller.
            if (TryGetNextStep(StepToRun, currentResult, out DB.Step nextStep))
                StepToRun = nextStep;
            else
                StepToRun = null;
        }

        private bool TryGetNextStep(DB.Step step, StepRunAttempt runAttempt, out DB.Step nextStep)
        {
            if (step == null) throw new ArgumentNullException(nameof(step));
            if (runAttempt == null) throw new ArgumentNullException(nameof(runAttempt));

            nextStep = null;

            // Stays null for an ignored attempt. The rule checks below return early on Ignored, so
            // they never read it.
            StepResult stepResult = null;

            // We only care changing the result if the step actually had a change at running
            if (!runAttempt.Ignored)
            {
                // The attempt is re-pointed to the manager's stored result, so the retry and
                // timeout checks read that result's Attempts and elapsed time.
                stepResult = _resultManager.AddOrUpdateResult(step, runAttempt.StepResult);

                if (stepResult == null) throw new InvalidOperationException("Could not get updated result manager.");

                runAttempt.UpdateStepResult(stepResult);
            }

            // Try to execute children first
            if (CanExecuteChildren(runAttempt) && _treeConnHelper.TryGetFirstEnabledChild(step, out DB.Step nextChildStep))
            {
                // Children go first. The parent's retry or sibling move is decided later, when
                // TryGetNextRunnableAncestor climbs back through it.
                nextStep = nextChildStep;
                return true;
            }
            
            // Then try to run until passed
            if (CanRunAgain(runAttempt))
            {
                // A retry returns the same step and calls the manager's antecessor cleanup on it
                // first.
                nextStep = step;
                _resultManager.CleanAllAntecessorsResults(nextStep);
                return true;
            }

            // Adding time to pass/fail the step
            stepResult?.StopTimeSinceFirstRun();

            // Then repeat the process for siblings
            if (CanExecuteSiblings(runAttempt) && _treeConnHelper.TryGetNextEnabledSibling(step, out var nextSiblingStep))
            {
                // Reached only after the step has passed, hit its retry limits, or has no retry
                // enabled.
                nextStep = nextSiblingStep;
                return true;
            }

            // Try to get next runnable step from parents up the hierarchy
            if (TryGetNextRunnableAncestor(step, runAttempt, out DB.Step nextRunnableAncestor))
            {
                nextStep = nextRunnableAncestor;
                return true;
            }

            // Nothing new to run, hence sequence is done
            OnSequenceEnding?.Invoke(step);
            // Reached only when no child, retry, sibling or ancestor candidate exists.
            return false;
        }

        /// <summary>
        /// Each ancestor's result is first rebuilt from its children and then checked for a retry
        /// or a sibling move. The original attempt's Ignored flag is used at every level. With
        /// Ignored true, no ancestor retries, and the next enabled ancestor sibling is chosen.
        /// </summary>
        private bool TryGetNextRunnableAncestor(DB.Step step, StepRunAttempt stepRunData, out DB.Step nextRunnableAncestor)
        {
            nextRunnableAncestor = null;

            var ancestorStep = step;

            while (true)
            {
                // Stops at the navigator's root even when that step has a parent, so an explicit
                // root bounds the climb.
                if (IsRootStep(ancestorStep))
                    return false;

                ancestorStep = ancestorStep.Parent;
                _resultManager.UpdateResultThroughChildren(ancestorStep);

                var decisionResult = _resultManager.GetResult(ancestorStep);

                if (CanRunAgain(decisionResult, stepRunData.Ignored))
                {
                    nextRunnableAncestor = ancestorStep;

                    _resultManager.CleanAllAntecessorsResults(nextRunnableAncestor);

                    return true;
                }

                if (CanExecuteSiblings(decisionResult, stepRunData.Ignored) && _treeConnHelper.TryGetNextEnabledSibling(ancestorStep, out var nextAncestorSibling))
                {
                    nextRunnableAncestor = nextAncestorSibling;
                    return true;
                }
            }
        }

        private bool IsRootStep(DB.Step step) => step.Parent == null || step.Id == _rootStep.Id;

        #region Execute Rules Check

        private static bool CanExecuteSiblings(StepRunAttempt stepRunAttempt)
            => CanExecuteSiblings(stepRunAttempt.StepResult, stepRunAttempt.Ignored);

        /// <summary>
        /// Returns true when the step was ignored or passed. A failed step blocks its siblings only
        /// when DiscardGroupOnFail is set.
        /// </summary>
        private static bool CanExecuteSiblings(StepResult stepResult, bool isIgnored)
        {
            if (isIgnored) return true;

            if (stepResult == null) throw new ArgumentException("Step result is null (Ignored = false)", nameof(stepResult));
            if (stepResult.Passed) return true;

            return !stepResult.Step.DiscardGroupOnFail;
        }

        private static bool CanRunAgain(StepRunAttempt stepRunAttempt)
            => CanRunAgain(stepRunAttempt.StepResult, stepRunAttempt.Ignored);

        /// <summary>
        /// Returns false when the step was ignored or passed, or when RunUntilPassed is off. A zero
        /// MaxAttempts or Timeout means no limit. With MaxAttempts 3 and Attempts 3, no retry
        /// happens. With Timeout 5000 and 5200 ms elapsed, the timer is stopped and no retry
        /// happens.
        /// </summary>
        private static bool CanRunAgain(StepResult stepResult, bool isIgnored)
        {
            if (isIgnored) return false;

            if (stepResult == null) throw new ArgumentException("Step result is null (Ignored = false)", nameof(stepResult));
            if (stepResult.Passed) return false;

            var step = stepResult.Step;
            if (!step.RunUntilPassed) return false;

            var maxAttempts = step.MaxAttempts;

            if (maxAttempts > 0 && stepResult.Attempts >= maxAttempts) return false;

            var maxTimeout = step.Timeout;

            if (maxTimeout > 0 && stepResult.TimeSinceFirstRunInMillis >= maxTimeout)
            {
                stepResult.StopTimeSinceFirstRun();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ignored attempts never descend into children.
        /// </summary>
        private static bool CanExecuteChildren(StepRunAttempt stepRunAttempt)
        {
            if (stepRunAttempt.Ignored) return false;

            var result = stepRunAttempt.StepResult;
            var passed = result.Passed;

            // With Fail, children run only after a failed result. For example, a failed step with
            // condition Fail yields true and a passed one yields false. An unknown value throws.
            return result.Step.ExecChildrenCond switch
            {
                DB.ChildrenExecuteCondition.Always => true,
                DB.ChildrenExecuteCondition.Pass => passed,
                DB.ChildrenExecuteCondition.Fail => !passed,
                _ => throw new NotImplementedException($"Children execution condition '{result.Step.ExecChildrenCond}' is not valid.")
            };
        }
        #endregion
    }
}
