/*
 * Runs the enter part of a state script by naming the root child at position 0 with
 * Step.StateEnterStepName as the first step. It passes every constructor argument unchanged to
 * TestStateRunner, which does the lookup, the enabled checks and the rejection of non-state
 * scripts.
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
    /// A runner class to run a test state 'Enter State' script.
    /// </summary>
    public class TestEnterStateRunner : TestStateRunner
    {
        /// <summary>
        /// The child must have both this position and the enter step name, or GetFirstStep throws.
        /// </summary>
        private const int _enterStepPosition = 0;

        protected override int FirstStepPosition => _enterStepPosition;
        protected override string FirstStepName => Step.StateEnterStepName;

        public TestEnterStateRunner(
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
