/*
 * Runs one side of a state script, enter or leave, as a step sequence that starts at a single
 * child of the script's root step. Subclasses supply that child's name and position, and
 * GetFirstStep finds it through GetMainChildStep. Any missing or disabled root or child stops the
 * run with InvalidOperationException. The constructor rejects scripts that are not states, and
 * RunStep refuses steps that carry their own state.
 */
using GALMEZA.CommonModels.Tests;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Tests.Interfaces;
using System;
using System.Linq;
using System.Threading;

namespace GALMEZA.TestExecutive.Tests
{
#nullable enable
    /// <summary>
    /// Abstract base class for running 'test state' scripts, that must be enabled and must
    /// have both their step groups 'Enter State' AND 'Exit State' configured with
    /// a first scripct statric step. The runner provides the logic to run as needed.
    /// </summary>
    public abstract class TestStateRunner : StepSequenceRunner
    {
        /// <summary>
        /// The child's name is matched after both sides are trimmed, ignoring case, and together
        /// with FirstStepPosition.
        /// </summary>
        protected abstract string FirstStepName { get; }
        protected abstract int FirstStepPosition { get; }

        public TestStateRunner(
            int nest,
            string barcode,
            Script scriptToRun,
            TestMethodSetContainer testMethodCatalog,
            ITestScriptStatusReporter? statusReporter = null,
            CancellationToken? cancellationToken = default,
            ITestLogger? logger = null) :
            base(nest, barcode, scriptToRun, testMethodCatalog, null, statusReporter, cancellationToken, logger)
        {
            // This check runs only after the base constructor has finished, so a non-state script
            // still goes through base construction before it is rejected here.
            if (!scriptToRun.IsState)
            {
                throw new InvalidOperationException($"Script with name '{scriptToRun.Name}' is not a valid state.");
            }
        }

        protected override Step GetFirstStep(Script script)
        {
            if (script == null)
            {
                throw new ArgumentNullException(nameof(script));
            }

            Step? step = GetMainChildStep(script, FirstStepName, FirstStepPosition);
            if (step == null)
            {
                throw new InvalidOperationException("Could not get the first executable step.");
            }
            else if (!step.IsEnabled)
            {
                throw new InvalidOperationException($"Script state enter/exit root step '{step.Name}' is disabled.");
            }

            return step;
        }

        /// <summary>
        /// The checks run in order: root present, root enabled, matching child present, child
        /// enabled. The first one that fails throws, so a disabled root is reported even when the
        /// child is also missing.
        /// </summary>
        private static Step GetMainChildStep(Script script, string mainChildName, int stepPosition)
        {
            Step? root = script.GetRootStep();
            if (root == null)
            {
                throw new InvalidOperationException("Could not get root step.");
            }

            if (!root.IsEnabled)
            {
                throw new InvalidOperationException($"Script root step '{root.Name}' is disabled.");
            }

            // For example, with a name of ' Enter ' and position 0, a child named 'enter' at
            // position 0 matches, while the same name at position 1 does not. If several children
            // match, the first one in Children order is used.
            Step? mainChild = root.Children.FirstOrDefault(s => s.Position.Equals(stepPosition) && s.Name.Trim().Equals(mainChildName.Trim(), StringComparison.OrdinalIgnoreCase));
            if (mainChild == null)
            {
                throw new InvalidOperationException($"Could not find '{mainChildName}' main child step for state {script.Name}.");
            }

            if (!mainChild.IsEnabled)
            {
                throw new InvalidOperationException($"Main child step with name '{mainChildName}' for state {script.Name} is not enabled.");
            }

            return mainChild;
        }

        protected override RetryableStepResult RunStep(Step stepToRun, StepResultTimer timer)
        {
            // A step with a non-null State inside a state script is not run. It comes back as a
            // failed attempt with a new stopped timer instead of the given one.
            if (stepToRun.State != null)
            {
                // recursion attempt
                return RetryableStepResult.CreateFailedAttempt(
                    stepToRun,
                    StepResultTimer.CreateStoppedTimer(),
                    StepFailType.VersioningError,
                    $"Step '{stepToRun.Name}' has state id {stepToRun.StateId} while belonging to a state script.",
                    null,
                    null);
            }

            // All other steps run through the base runner with the caller's timer.
            return base.RunStep(stepToRun, timer);
        }

    }
}
