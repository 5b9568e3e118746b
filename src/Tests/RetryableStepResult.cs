using GALMEZA.CommonModels.Tests;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Tests
{
    /// <summary>
    /// The outcome of one attempt to run a step; a step retried until it passes has one per attempt.
    /// </summary>
    public class RetryableStepResult
    {
        private RetryableStepResult(Step step, StepResultTimer timer, bool passed, StepFailType? failType, string details,
            StepExecutionInput input, Exception exception)
        {
            Step = step ?? throw new ArgumentNullException(nameof(step));
            Timer = timer ?? throw new ArgumentNullException(nameof(timer));
            Passed = passed;
            FailType = failType;
            Details = details;
            Input = input;
            Exception = exception;
        }

        /// <summary>
        /// Gets the step the attempt ran.
        /// </summary>
        public Step Step { get; }

        /// <summary>
        /// Gets the timer of the attempt's method.
        /// </summary>
        public StepResultTimer Timer { get; }

        /// <summary>
        /// Gets whether the attempt passed.
        /// </summary>
        public bool Passed { get; }

        /// <summary>
        /// Gets why the attempt failed, or null when it passed.
        /// </summary>
        public StepFailType? FailType { get; }

        /// <summary>
        /// Gets the text reported with the attempt.
        /// </summary>
        public string Details { get; }

        /// <summary>
        /// Gets the input the method ran with, or null when no method ran.
        /// </summary>
        public StepExecutionInput Input { get; }

        /// <summary>
        /// Gets the exception the method threw, if any.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Creates a passed attempt.
        /// </summary>
        public static RetryableStepResult CreatePassedAttempt(Step step, StepResultTimer timer, string details = null, StepExecutionInput input = null)
            => new(step, timer, true, null, details, input, null);

        /// <summary>
        /// Creates a failed attempt.
        /// </summary>
        public static RetryableStepResult CreateFailedAttempt(Step step, StepResultTimer timer, StepFailType failType, string details,
            StepExecutionInput input = null, Exception exception = null)
            => new(step, timer, false, failType, details, input, exception);
    }
}
