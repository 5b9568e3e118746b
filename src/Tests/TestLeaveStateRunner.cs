/*
 * Runs the leave part of a state script by naming the root child at position 1 with
 * Step.StateLeaveStepName as the first step. TestStateRunner does the lookup, the enabled checks
 * and the rejection of non-state scripts.
 */
using GALMEZA.CommonModels.Tests;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Tests.Interfaces;
using System.Threading;

namespace GALMEZA.TestExecutive.Tests
{
    /// <summary>
    /// A test state runner class specifically for 'Leave State' steps.
    /// </summary>
    public class TestLeaveStateRunner : TestStateRunner
    {
        /// <summary>
        /// Position 1 must match the leave child's Position under the script root, and its name
        /// must match Step.StateLeaveStepName, or GetFirstStep throws.
        /// </summary>
        private const int _leaveStepPosition = 1;

        protected override int FirstStepPosition => _leaveStepPosition;
        protected override string FirstStepName => Step.StateLeaveStepName;

        public TestLeaveStateRunner(
            int nest,
            string barcode,
            Script scriptToRun,
            TestMethodSetContainer testMethodCatalog,
            ITestScriptStatusReporter? statusReporter = null,
            CancellationToken? cancellationToken = default,
            ITestLogger? logger = null) :
            base(nest, barcode, scriptToRun, testMethodCatalog, statusReporter, cancellationToken, logger)
        {
        }
    }
}
