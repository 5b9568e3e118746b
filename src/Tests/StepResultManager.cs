using System.Diagnostics;
using GALMEZA.CommonModels.Tests;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Tests.Models;

namespace GALMEZA.TestExecutive.Tests
{
    /// <summary>
    /// Holds one result per step of a run, linked as the steps are, with the time since each step's first
    /// attempt. Safe to read from another thread while the run writes.
    /// </summary>
    public class StepResultManager
    {
        private readonly object _lock = new();
        private readonly Dictionary<int, StepResult> _results = [];
        private readonly Dictionary<int, Stopwatch> _timers = [];
        private readonly Dictionary<int, bool> _ownResults = [];
        private readonly Dictionary<int, double> _lastFailedAttemptMillis = [];

        /// <param name="firstStep">The step the run starts at; its result is the top of the result tree.</param>
        public StepResultManager(Step firstStep)
        {
            FirstStep = firstStep ?? throw new ArgumentNullException(nameof(firstStep));
        }

        /// <summary>
        /// Gets the step the run starts at.
        /// </summary>
        public Step FirstStep { get; }

        /// <summary>
        /// Gets the number of step results.
        /// </summary>
        public int Count
        {
            get { lock (_lock) return _results.Count; }
        }

        /// <summary>
        /// Gets the result of a step, or null when it has not run.
        /// </summary>
        public StepResult GetResult(Step step)
        {
            ArgumentNullException.ThrowIfNull(step);
            lock (_lock) return _results.GetValueOrDefault(step.Id);
        }

        /// <summary>
        /// Starts the step's time on its first attempt; later attempts keep counting from there.
        /// </summary>
        public void StartAttempt(Step step)
        {
            ArgumentNullException.ThrowIfNull(step);
            lock (_lock)
            {
                if (!_timers.ContainsKey(step.Id))
                    _timers.Add(step.Id, Stopwatch.StartNew());
            }
        }

        /// <summary>
        /// Adds an attempt begun with <see cref="StartAttempt"/> to the result of its step, creating the result on the
        /// first attempt.
        /// </summary>
        /// <param name="attempt">The attempt.</param>
        /// <param name="startTime">When the attempt started.</param>
        /// <param name="position">The global position of the step in the run.</param>
        /// <returns>The step result.</returns>
        public StepResult AddAttempt(RetryableStepResult attempt, DateTime startTime, int position)
        {
            ArgumentNullException.ThrowIfNull(attempt);
            var step = attempt.Step;
            lock (_lock)
            {
                if (!_results.TryGetValue(step.Id, out var result))
                {
                    result = new StepResult
                    {
                        Step = step,
                        StepName = step.Name,
                        MethodName = step.Method?.Name,
                        StateName = step.State?.Name,
                        StartTime = startTime,
                        Position = position
                    };
                    // The result hangs below its parent's, except at the first step, whose parent is outside the run.
                    if (step.Id != FirstStep.Id && step.Parent != null && _results.TryGetValue(step.Parent.Id, out var parentResult))
                    {
                        result.Parent = parentResult;
                        parentResult.Children.Add(result);
                    }
                    _results.Add(step.Id, result);
                }

                var elapsed = _timers[step.Id].Elapsed.TotalMilliseconds;
                result.Attempts++;
                if (!attempt.Passed)
                {
                    result.FailedAttempts++;
                    _lastFailedAttemptMillis[step.Id] = elapsed;
                }

                _ownResults[step.Id] = attempt.Passed;
                result.Passed = attempt.Passed;
                result.FailType = attempt.Passed ? null : attempt.FailType;
                result.Details = attempt.Details;
                result.MethodDurationInMillis = attempt.Timer.MethodDurationInMillis;
                UpdateTimes(result, elapsed);
                step.Passed = result.Passed;
                return result;
            }
        }

        /// <summary>
        /// Brings a step's result up to date after its children ran: with UseChildrenResult, the step passes only
        /// when its own attempt and every child passed.
        /// </summary>
        public void UpdateResultThroughChildren(Step step)
        {
            ArgumentNullException.ThrowIfNull(step);
            lock (_lock)
            {
                if (!_results.TryGetValue(step.Id, out var result))
                    return;

                if (step.UseChildrenResult)
                {
                    result.Passed = _ownResults[step.Id] && result.Children.All(child => child.Passed);
                    step.Passed = result.Passed;
                }

                if (_timers.TryGetValue(step.Id, out var timer))
                    UpdateTimes(result, timer.Elapsed.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Removes the results of a step's descendants, before the step runs again.
        /// </summary>
        public void RemoveDescendantResults(Step step)
        {
            ArgumentNullException.ThrowIfNull(step);
            lock (_lock)
            {
                if (!_results.TryGetValue(step.Id, out var result))
                    return;

                foreach (var child in result.Children.ToArray())
                    Remove(child);
                result.Children.Clear();
            }
        }

        /// <summary>
        /// Gets a copy of the results ordered by the steps' global position.
        /// </summary>
        /// <param name="onlyReported">Whether only the results of steps with ReportResults are taken.</param>
        public IReadOnlyList<StepResult> GetOrderedPositionedResultsCopy(bool onlyReported)
        {
            lock (_lock)
            {
                return _results.Values
                    .Where(result => !onlyReported || result.Step.ReportResults)
                    .OrderBy(result => result.Position)
                    .ToList();
            }
        }

        /// <summary>
        /// Gets a read-only copy of every result for inspection, parents before their children.
        /// </summary>
        public IReadOnlyList<VirtualNestStepResult> GetInspectionSnapshot()
        {
            static IEnumerable<VirtualNestStepResult> Flatten(VirtualNestStepResult result) =>
                result.Children.SelectMany(Flatten).Prepend(result);

            lock (_lock)
            {
                return _results.Values
                    .Where(result => result.Parent == null)
                    .OrderBy(result => result.Position)
                    .SelectMany(result => Flatten(new VirtualNestStepResult(result)))
                    .ToArray();
            }
        }

        /// <summary>
        /// Gets whether every step passed, or null when no step ran.
        /// </summary>
        /// <param name="includesSkipped">Whether skipped steps count; otherwise they are left out.</param>
        public bool? GetGlobalResult(bool includesSkipped = false)
        {
            lock (_lock)
            {
                if (_results.Count == 0)
                    return null;

                return _results.Values
                    .Where(result => includesSkipped || result.FailType != StepFailType.Skipped)
                    .All(result => result.Passed);
            }
        }

        /// <summary>
        /// Writes the global result on the first step's result.
        /// </summary>
        /// <param name="globalResult">The result to write; null takes <see cref="GetGlobalResult"/>.</param>
        public void UpdateGlobalResultOnFirstStep(bool? globalResult = null)
        {
            var passed = globalResult ?? GetGlobalResult();
            lock (_lock)
            {
                if (!passed.HasValue || !_results.TryGetValue(FirstStep.Id, out var result))
                    return;

                result.Passed = passed.Value;
                FirstStep.Passed = passed.Value;
            }
        }

        /// <summary>
        /// Stops the time of every step.
        /// </summary>
        public void StopTimers()
        {
            lock (_lock)
            {
                foreach (var timer in _timers.Values)
                    timer.Stop();
            }
        }

        /// <summary>
        /// Removes every result.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _results.Clear();
                _timers.Clear();
                _ownResults.Clear();
                _lastFailedAttemptMillis.Clear();
            }
        }

        private void Remove(StepResult result)
        {
            foreach (var child in result.Children)
                Remove(child);

            var stepId = result.Step.Id;
            _results.Remove(stepId);
            _timers.Remove(stepId);
            _ownResults.Remove(stepId);
            _lastFailedAttemptMillis.Remove(stepId);
        }

        private void UpdateTimes(StepResult result, double elapsedMillis)
        {
            var step = result.Step;
            result.DurationInMillis = elapsedMillis;
            result.TimeSinceLastFailedAttemptInMillis = _lastFailedAttemptMillis.TryGetValue(step.Id, out var failedAt)
                ? elapsedMillis - failedAt
                : 0;

            // Both limits only apply to a step run until it passes; zero or less means no limit.
            result.MaxAttemptsCondition = !step.RunUntilPassed || step.MaxAttempts <= 0
                ? StepMaxAttemptsState.NotApplicable
                : result.Attempts >= step.MaxAttempts ? StepMaxAttemptsState.MaxAttemptsReached : StepMaxAttemptsState.BelowMaxAttempts;
            result.TimeoutCondition = !step.RunUntilPassed || step.Timeout <= 0
                ? StepTimeoutState.NotApplicable
                : elapsedMillis >= step.Timeout ? StepTimeoutState.TimedOut : StepTimeoutState.InTime;
        }
    }
}
