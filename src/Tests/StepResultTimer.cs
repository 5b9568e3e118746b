using System.Diagnostics;

namespace GALMEZA.TestExecutive.Tests
{
    /// <summary>
    /// Measures how long the test method of one step attempt runs.
    /// </summary>
    public class StepResultTimer
    {
        private readonly Stopwatch _stopwatch = new();

        /// <summary>
        /// Gets the method time recorded by <see cref="SetStepExecutionTime"/>, in milliseconds.
        /// </summary>
        public double MethodDurationInMillis { get; private set; }

        /// <summary>
        /// Starts, or goes on, measuring.
        /// </summary>
        public void Start()
        {
            _stopwatch.Start();
        }

        /// <summary>
        /// Stops measuring and records the time measured as the method time.
        /// </summary>
        public void SetStepExecutionTime()
        {
            _stopwatch.Stop();
            MethodDurationInMillis = _stopwatch.Elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// Creates a timer that never ran, for attempts whose method was not called.
        /// </summary>
        public static StepResultTimer CreateStoppedTimer() => new();
    }
}
