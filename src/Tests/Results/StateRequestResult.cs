using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Models;

namespace GALMEZA.TestExecutive.Tests.Results
{
    public class StateRequestResult
    {
        /// <summary>
        /// Gets the type of request.
        /// </summary>
        public StateRequestType RequestType { get; }

        /// <summary>
        /// Step that requested the change of state.
        /// </summary>
        public Step RequestingStep { get; }

        /// <summary>
        /// Result of the conditional state expected by the step.
        /// </summary>
        public TestRun StateRun { get; }

        /// <summary>
        /// Mirrors the pass state of the conditional-state run, so it reflects that run's current
        /// Passed value.
        /// </summary>
        public bool Result => StateRun.Passed;

        /// <summary>
        /// Represents a Result to a Request for a State change.
        /// </summary>
        /// <param name="requestingStep">Step requesting the change of states.</param>
        /// <param name="stateRun">Result of the conditional state.</param>
        public StateRequestResult(Step requestingStep, TestRun stateRun, StateRequestType requestType)
        {
            // Both references are checked before any property is assigned, so a half-built result
            // is never observed.
            _ = requestingStep ?? throw new ArgumentNullException(nameof(requestingStep));
            _ = stateRun ?? throw new ArgumentNullException(nameof(stateRun));
            StateRun = stateRun;
            RequestType = requestType;
            RequestingStep = requestingStep;
        }

        /// <summary>
        /// Exit and Enter requests differ only in RequestType; both still require a non-null step
        /// and run.
        /// </summary>
        public static StateRequestResult CreateExitRequest(Step requestingStep, TestRun stateRun)
        {
            return new StateRequestResult(requestingStep, stateRun, StateRequestType.Exit);
        }

        public static StateRequestResult CreateEnterRequest(Step requestingStep, TestRun stateRun)
        {
            return new StateRequestResult(requestingStep, stateRun, StateRequestType.Enter);
        }
    }
}
