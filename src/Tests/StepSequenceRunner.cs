using System.Text;
using GALMEZA.CommonModels;
using GALMEZA.CommonModels.Tests;
using GALMEZA.TestExecutive.Core.Enums;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Properties;
using GALMEZA.TestExecutive.Tests.Interfaces;
using GALMEZA.TestExecutive.Tests.Models;
using GALMEZA.TestExecutive.Tests.Navigation;
using Serilog;

namespace GALMEZA.TestExecutive.Tests
{
    /// <summary>
    /// Runs the enabled steps of a script from its first step: each step's children first, then its retries, then
    /// its siblings, then back up the tree. A run stops before a step with a breakpoint, after <see cref="Pause"/>,
    /// or where a step command asks, and the same thread resumes it with <see cref="Continue"/>,
    /// <see cref="StepInto"/>, <see cref="StepOver"/> or <see cref="StepOut"/>. Each of these calls returns when
    /// the run stops again or ends (<see cref="Finished"/>).
    /// </summary>
    public abstract class StepSequenceRunner : IStepSequenceDebugger
    {
        /// <summary>
        /// The data table column whose value replaces the value of a parameter bound to a table row.
        /// </summary>
        public const string DataTableReplaceColumnName = "Value";

        private readonly ITestScriptStatusReporter? _statusReporter;
        private readonly StepTravelerModel _stepTraveler;
        private Action<StepTravelerModel>? _onNewStepReached;
        private StepTreeMapper _treeMapper;
        private Step _stepToRun;
        private Step? _resumedStep;
        private StepNavigationLevelSearcher? _stepSearcher;
        private RetryableStepResult? _firstStepAttempt;
        private volatile bool _pauseRequested;
        private volatile bool _running;

        /// <summary>
        /// Gets the nest the script runs on.
        /// </summary>
        public int Nest { get; }

        /// <summary>
        /// Gets the serial code of the unit under test.
        /// </summary>
        public string SerialCode { get; }

        /// <summary>
        /// Gets the script to run.
        /// </summary>
        public Script ScriptToRun { get; }

        /// <summary>
        /// Gets the step the run starts at and does not climb above.
        /// </summary>
        protected Step FirstStep { get; }

        /// <summary>
        /// Gets the catalog the steps' methods are looked up in.
        /// </summary>
        public TestMethodSetContainer TestMethodCatalog { get; }

        /// <summary>
        /// Gets the token that cancels the run.
        /// </summary>
        public CancellationToken CancellationToken { get; }

        /// <summary>
        /// Gets the logger of the run.
        /// </summary>
        public ITestLogger TestLogger { get; }

        /// <summary>
        /// Gets when the last run started.
        /// </summary>
        public DateTime? StartTime { get; protected set; }

        /// <summary>
        /// Gets when the last run ended.
        /// </summary>
        public DateTime? EndTime { get; protected set; }

        /// <summary>
        /// Gets whether the last run passed, or null while it has not ended.
        /// </summary>
        public bool? Result { get; protected set; }

        /// <summary>
        /// Gets why the last run was aborted, or null.
        /// </summary>
        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// Gets the step results of the run.
        /// </summary>
        public StepResultManager ExecutionResults { get; }

        /// <summary>
        /// Gets the step the run is paused before, or the last step reached once it ended.
        /// </summary>
        public Step CurrentDebugStep { get; private set; }

        /// <summary>
        /// Gets whether the last run ended.
        /// </summary>
        public bool Finished { get; private set; }

        /// <summary>
        /// Gets whether a run is stopped and waits for a resume command.
        /// </summary>
        public bool IsPaused => StartTime.HasValue && !Finished && !_running;

        /// <summary>
        /// Called after each step result is recorded and when the run ends.
        /// </summary>
        public Action? InspectionBoundaryReached { get; set; }

        /// <param name="nest">The nest the script runs on.</param>
        /// <param name="serialCode">The serial code of the unit under test.</param>
        /// <param name="script">The script to run.</param>
        /// <param name="testMethodCatalog">The catalog the steps' methods are looked up in.</param>
        /// <param name="onNewStepReached">Called each time the run reaches a step, and once when it ends.</param>
        /// <param name="statusReporter">Receives the status and progress of the run.</param>
        /// <param name="cancellationToken">Cancels the run before its next step.</param>
        /// <param name="logger">The logger of the run; none logs nothing.</param>
        protected StepSequenceRunner(
            int nest,
            string serialCode,
            Script script,
            TestMethodSetContainer testMethodCatalog,
            Action<StepTravelerModel>? onNewStepReached,
            ITestScriptStatusReporter? statusReporter,
            CancellationToken? cancellationToken,
            ITestLogger? logger)
        {
            ScriptToRun = script ?? throw new ArgumentNullException(nameof(script));
            TestMethodCatalog = testMethodCatalog ?? throw new ArgumentNullException(nameof(testMethodCatalog));
            Nest = nest;
            SerialCode = serialCode;
            _onNewStepReached = onNewStepReached;
            _statusReporter = statusReporter;
            CancellationToken = cancellationToken ?? CancellationToken.None;
            TestLogger = logger ?? new TestLogger();

            FirstStep = GetFirstStep(script)
                ?? throw new InvalidOperationException($"Could not get first executable step from script '{script.Name}' (IsState = {script.IsState}).");
            CurrentDebugStep = FirstStep;
            ExecutionResults = new StepResultManager(FirstStep);
            _stepTraveler = new StepTravelerModel(FirstStep, traveler => _onNewStepReached?.Invoke(traveler));
        }

        #region Public methods

        /// <summary>
        /// Runs the script from its first step until it ends or stops at a breakpoint or a pause.
        /// </summary>
        public void RunScript()
        {
            StartRun();
            Execute();
        }

        /// <summary>
        /// Starts the script and stops before its first step.
        /// </summary>
        public void BeginScript()
        {
            StartRun();
            _pauseRequested = true;
            Execute();
        }

        /// <inheritdoc/>
        public bool Pause()
        {
            if (!_running || Finished)
            {
                return false;
            }

            _pauseRequested = true;
            return true;
        }

        /// <inheritdoc/>
        public bool Continue() => Resume(ScriptOperation.Continue);

        /// <inheritdoc/>
        public bool StepInto() => Resume(ScriptOperation.StepInto);

        /// <inheritdoc/>
        public bool StepOver() => Resume(ScriptOperation.StepOver);

        /// <inheritdoc/>
        public bool StepOut() => Resume(ScriptOperation.StepOut);

        /// <summary>
        /// Resumes a paused run: runs the step it stopped before and goes on until the operation's stop, a
        /// breakpoint, a pause or the end.
        /// </summary>
        /// <returns><see langword="false"/> when no run was paused.</returns>
        public bool Resume(ScriptOperation operation)
        {
            if (!IsPaused)
            {
                return false;
            }

            _stepSearcher = operation switch
            {
                ScriptOperation.Continue => null,
                ScriptOperation.StepInto => new StepNavigationLevelSearcher(_stepToRun, TreeNodeJumpType.Into),
                ScriptOperation.StepOver => new StepNavigationLevelSearcher(_stepToRun, TreeNodeJumpType.Over),
                ScriptOperation.StepOut => new StepNavigationLevelSearcher(_stepToRun, TreeNodeJumpType.Out),
                _ => throw new ArgumentOutOfRangeException(nameof(operation), $"Unknown script operation '{operation}'.")
            };
            // The step the run stopped before runs now, even if it has a breakpoint.
            _resumedStep = _stepToRun;
            Execute();
            return true;
        }

        /// <summary>
        /// Detaches the step callback and stops the result timers; a released runner notifies nobody.
        /// </summary>
        public void ReleaseExecutionResources()
        {
            _onNewStepReached = null;
            ExecutionResults.StopTimers();
        }

        /// <summary>
        /// Creates the test run record of the last run, with the results of the steps that report results.
        /// </summary>
        /// <exception cref="InvalidOperationException">The run has not ended.</exception>
        public TestRun GenerateTestRun()
        {
            if (!Result.HasValue)
                throw new InvalidOperationException("No run results.");

            var runResult = Result.Value;
            var stepResults = ExecutionResults.GetOrderedPositionedResultsCopy(false);
            return new TestRun
            {
                Nest = Nest,
                SerialCode = SerialCode,
                Script = ScriptToRun,
                ScriptName = ScriptToRun.Name,
                Passed = runResult,
                ErrorDetails = ErrorMessage ?? GetCustomRunErrorMessage(runResult, stepResults),
                StartTime = StartTime.Value,
                EndTime = EndTime,
                DurationInSeconds = GetTotalScriptDurationInSeconds(_firstStepAttempt),
                StepResults = stepResults.Where(result => result.Step.ReportResults).ToList()
            };
        }

        #endregion

        #region Hooks

        /// <summary>
        /// Gets the step the run starts at: the script's enabled root.
        /// </summary>
        protected virtual Step GetFirstStep(Script script)
        {
            if (script is null)
                throw new ArgumentNullException(nameof(script));

            var firstStep = script.GetRootStep();
            if (firstStep is null)
                throw new InvalidOperationException("Could not get root step.");

            // A disabled root would leave nothing to run, so this is rejected instead of giving an empty pass.
            if (!firstStep.IsEnabled)
                throw new InvalidOperationException($"Script root step '{firstStep.Name}' is disabled.");

            return firstStep;
        }

        /// <summary>
        /// Runs one attempt of a step: its method, or a pass for a step without one.
        /// </summary>
        protected virtual RetryableStepResult RunStep(Step stepToRun, StepResultTimer timer)
        {
            if (stepToRun is null)
                throw new ArgumentNullException(nameof(stepToRun));

            // Steps without a method, such as grouping nodes, count as passed so their children can still run.
            return HasMethod(stepToRun) ? ExecuteMethod(stepToRun, timer) : RetryableStepResult.CreatePassedAttempt(stepToRun, timer);
        }

        /// <summary>
        /// Returning null leaves navigation to the rules; derived classes can force or forbid moves after an attempt.
        /// </summary>
        protected virtual StepNavigationConditions? GetExplicitNavigationConditions(RetryableStepResult runAttempt) => null;

        /// <summary>
        /// Clears what a previous run left, before a run starts.
        /// </summary>
        protected virtual void CleanResourcesBeforeRun()
        {
            ExecutionResults.Clear();
        }

        /// <summary>
        /// Called before a step runs again, with its descendants' results already removed.
        /// </summary>
        protected virtual void OnStepRetrying(Step stepToRetry)
        {
        }

        /// <summary>
        /// Called when no step is left to run, before the run's result is taken.
        /// </summary>
        /// <param name="lastStep">The last step that ran.</param>
        protected virtual void OnSequenceEnding(Step lastStep)
        {
        }

        /// <summary>
        /// Gets the run's duration: the time of the first step's result, which spans every step below it.
        /// </summary>
        /// <param name="firstStepResult">The last attempt of the first step, or null when it never ran.</param>
        protected virtual double GetTotalScriptDurationInSeconds(RetryableStepResult firstStepResult)
        {
            var result = firstStepResult is null ? null : ExecutionResults.GetResult(firstStepResult.Step);
            if (result is null)
                return ((EndTime ?? DateTime.Now) - (StartTime ?? DateTime.Now)).TotalSeconds;

            return result.DurationInSeconds;
        }

        /// <summary>
        /// Gets whether a step calls a test method.
        /// </summary>
        protected static bool HasMethod(Step step) => step.MethodId.HasValue || step.Method != null;

        /// <summary>
        /// Gets whether a step needs a state.
        /// </summary>
        protected static bool HasState(Step step) => step.State != null;

        #endregion

        #region Execution

        private void StartRun()
        {
            ErrorMessage = null;
            Result = null;
            EndTime = null;
            Finished = false;
            _pauseRequested = false;
            _stepSearcher = null;
            _resumedStep = null;
            _firstStepAttempt = null;
            StartTime = DateTime.Now;

            // Mapped at each start, so a step enabled or disabled since the last run is seen.
            _treeMapper = new StepTreeMapper(ScriptToRun, FirstStep);
            CleanResourcesBeforeRun();

            _stepToRun = CurrentDebugStep = FirstStep;
            _stepTraveler.StartTravel();
            _statusReporter?.SetStatusAndProgress(ScriptRunnerStatus.Running, 0);
        }

        private void Execute()
        {
            _running = true;
            try
            {
                while (!Finished)
                {
                    if (CancellationToken.IsCancellationRequested)
                    {
                        Log.Information("Script '{ScriptName}' cancelled before step '{StepName}'.", ScriptToRun.Name, _stepToRun.Name);
                        TestLogger.AddLogEntry($"Script '{ScriptToRun.Name}' cancelled before step '{_stepToRun.Name}'.", TestLogMessageSeverity.Warning);
                        ErrorMessage = $"Script '{ScriptToRun.Name}' was cancelled.";
                        EndRun(false);
                        return;
                    }

                    if (MustStopBefore(_stepToRun))
                    {
                        _pauseRequested = false;
                        _stepSearcher = null;
                        _statusReporter?.SetStatus(ScriptRunnerStatus.Paused);
                        return;
                    }

                    _resumedStep = null;
                    var stepToRun = _stepToRun;
                    var attempt = RunAttempt(stepToRun);
                    MoveToNextStep(stepToRun, attempt);
                }
            }
            catch (Exception ex)
            {
                // The run ends failed, so GenerateTestRun can still build a record of it.
                ErrorMessage = ex.Message;
                EndRun(false);
                throw;
            }
            finally
            {
                _running = false;
            }
        }

        private bool MustStopBefore(Step step)
        {
            if (ReferenceEquals(step, _resumedStep))
                return false;

            return _pauseRequested || step.HasBreakpoint || (_stepSearcher?.IsValidStop() ?? false);
        }

        private RetryableStepResult RunAttempt(Step step)
        {
            _statusReporter?.SetStatusAndProgress(ScriptRunnerStatus.Running, GetProgress(step));

            var startTime = DateTime.Now;
            ExecutionResults.StartAttempt(step);
            var attempt = RunStep(step, new StepResultTimer());
            if (step.Id == FirstStep.Id)
                _firstStepAttempt = attempt;

            ExecutionResults.AddAttempt(attempt, startTime, _treeMapper.GetStepGlobalPosition(step));
            InspectionBoundaryReached?.Invoke();
            return attempt;
        }

        /// <summary>
        /// Children first; then the step again while it may be retried; then its next sibling unless the group is
        /// discarded; then up the tree, where each ancestor's result is brought up to date and the ancestor is
        /// retried or left for its next sibling. The climb stops at the first step.
        /// </summary>
        private void MoveToNextStep(Step step, RetryableStepResult attempt)
        {
            var conditions = GetExplicitNavigationConditions(attempt);
            var result = ExecutionResults.GetResult(step);

            if ((conditions?.ExplicitMoveToFirstChildren ?? CanExecuteChildren(result)) && _treeMapper.TryGetFirstEnabledChild(step, out var firstChild))
            {
                GoTo(firstChild, 1);
                return;
            }

            if (conditions?.ExplicitStayOnCurrentStep ?? CanRunAgain(result))
            {
                Retry(step, 0);
                return;
            }

            if ((conditions?.ExplicitMoveToSibling ?? CanExecuteSiblings(result)) && _treeMapper.TryGetNextEnabledSibling(step, out var sibling))
            {
                GoTo(sibling, 0);
                return;
            }

            var ancestor = step;
            var levelChange = 0;
            while (!IsFirstStep(ancestor))
            {
                ancestor = ancestor.Parent;
                levelChange--;
                ExecutionResults.UpdateResultThroughChildren(ancestor);
                var ancestorResult = ExecutionResults.GetResult(ancestor);

                if (conditions?.ExplicitMoveToAncestor ?? CanRunAgain(ancestorResult))
                {
                    Retry(ancestor, levelChange);
                    return;
                }

                if ((conditions?.ExplicitMoveToAncestorSibling ?? CanExecuteSiblings(ancestorResult)) && _treeMapper.TryGetNextEnabledSibling(ancestor, out var ancestorSibling))
                {
                    GoTo(ancestorSibling, levelChange);
                    return;
                }
            }

            // Nothing is left to run.
            OnSequenceEnding(step);
            EndRun(ExecutionResults.GetGlobalResult() ?? false);
        }

        private void Retry(Step step, int levelChange)
        {
            ExecutionResults.RemoveDescendantResults(step);
            OnStepRetrying(step);
            GoTo(step, levelChange);
        }

        private void GoTo(Step step, int levelChange)
        {
            _stepSearcher?.UpdateCurrentStop(step, new TreeNodeSeparationLevel(levelChange));
            _stepToRun = CurrentDebugStep = step;
            _stepTraveler.GoTo(step);
        }

        private void EndRun(bool passed)
        {
            Result = passed;
            EndTime = DateTime.Now;
            Finished = true;
            ExecutionResults.StopTimers();
            _stepTraveler.FinishTravel();
            _statusReporter?.SetStatusAndProgress(passed ? ScriptRunnerStatus.Passed : ScriptRunnerStatus.Failed, 100);
            InspectionBoundaryReached?.Invoke();
        }

        private bool IsFirstStep(Step step) => step.Parent == null || step.Id == FirstStep.Id;

        private double GetProgress(Step step) => 100d * _treeMapper.GetStepGlobalPosition(step) / _treeMapper.StepsCount;

        #endregion

        #region Execute rules check

        private static bool CanExecuteChildren(StepResult result)
        {
            return result.Step.ExecChildrenCond switch
            {
                ChildrenExecuteCondition.Always => true,
                ChildrenExecuteCondition.Pass => result.Passed,
                ChildrenExecuteCondition.Fail => !result.Passed,
                _ => throw new NotImplementedException($"Children execution condition '{result.Step.ExecChildrenCond}' is not valid.")
            };
        }

        /// <summary>
        /// A failed step ends its group only when DiscardGroupOnFail is set.
        /// </summary>
        private static bool CanExecuteSiblings(StepResult result) => result.Passed || !result.Step.DiscardGroupOnFail;

        /// <summary>
        /// A failed step with RunUntilPassed runs again until MaxAttempts attempts or Timeout milliseconds since
        /// its first attempt are reached; zero or less means no limit.
        /// </summary>
        private static bool CanRunAgain(StepResult result)
        {
            if (result is null || result.Passed || !result.Step.RunUntilPassed)
                return false;

            return result.MaxAttemptsCondition != StepMaxAttemptsState.MaxAttemptsReached
                && result.TimeoutCondition != StepTimeoutState.TimedOut;
        }

        #endregion

        #region Method execution

        /// <summary>
        /// Assumes the step is the correct one to execute.
        /// </summary>
        private RetryableStepResult ExecuteMethod(Step stepToRun, StepResultTimer timer)
        {
            if (stepToRun.Method is null)
                throw new InvalidOperationException($"Step '{stepToRun.Name}' has method id {stepToRun.MethodId} but no method is loaded.");

            // A step whose method no package registers fails with MethodNotFound; the run goes on.
            if (!TestMethodCatalog.TryGetRunnableTestMethod(stepToRun.Method.Name, out var runnableMethod))
            {
                var message = $"Method <{stepToRun.Method.Name}> not found in registered test methods";
                Log.Error("Method <{MethodName}> of step '{StepName}' not found in registered test methods", stepToRun.Method.Name, stepToRun.Name);
                TestLogger.AddLogEntry(message, TestLogMessageSeverity.Error);
                return RetryableStepResult.CreateFailedAttempt(stepToRun, timer, StepFailType.MethodNotFound, message);
            }

            var input = GenerateExecutionInput(stepToRun);
            var automaticReporting = stepToRun.ReportResults;
            timer.Start();
            try
            {
                var methodResult = runnableMethod!.Run(input);
                timer.SetStepExecutionTime();

                // With reporting disabled only the outcome is kept; the method's text is replaced by a fixed one.
                var details = automaticReporting ? methodResult.Details : Resource.ReportResultsAreDisabled;
                return methodResult.Passed
                    ? RetryableStepResult.CreatePassedAttempt(stepToRun, timer, details, input)
                    : RetryableStepResult.CreateFailedAttempt(stepToRun, timer, StepFailType.MethodNegativeResult, details, input);
            }
            catch (Exception ex)
            {
                timer.SetStepExecutionTime();
                Log.Error(ex, "Step execution exception");
                if (!automaticReporting)
                    return RetryableStepResult.CreateFailedAttempt(stepToRun, timer, StepFailType.MethodNegativeResult, Resource.ReportResultsAreDisabled, input, ex);

                TestLogger.AddLogEntry("Step execution exception " + ex.Message, TestLogMessageSeverity.Info);
                TestLogger.AddLogEntry($"Step execution inner exception {ex.InnerException}", TestLogMessageSeverity.Info);
                TestLogger.AddLogEntry(ex.StackTrace ?? "", TestLogMessageSeverity.Info);

                return RetryableStepResult.CreateFailedAttempt(stepToRun, timer, StepFailType.MethodNegativeResult,
                    stepToRun.Name + " error: " + ex.Message + ". " + (ex.InnerException is null ? string.Empty : $"Inner ex: {ex.InnerException}"),
                    input, ex);
            }
        }

        /// <summary>
        /// Only user-visible parameter values reach the method; a value bound to a table row takes the row's
        /// <see cref="DataTableReplaceColumnName"/> cell.
        /// </summary>
        private static StepExecutionInput GenerateExecutionInput(Step runnableStep)
        {
            var parameterValues = new Dictionary<string, string>();
            foreach (ParameterValue paramValue in runnableStep.ParameterValues.Where(pv => pv.IsUserVisible))
            {
                var paramType = paramValue.MethodParameter.DataType;
                var paramName = paramValue.MethodParameter.Name;
                var paramValueStr = paramValue.Value;

                if (paramType == DataType.DataTable && !paramValue.DataId.HasValue)
                    Log.Debug("Parameter value '{StepParameterName}' for step '{StepName}', Id: {StepId} has data type {ParamValueType} but no data is provided.", paramName, runnableStep.Name, runnableStep.Id, paramType);

                if (paramValue.DataId.HasValue)
                    paramValueStr = GetDataBasedValue(runnableStep, paramValue, paramValueStr);

                // Two visible parameters with the same name make Add throw, so names must be unique per step.
                parameterValues.Add(paramName, paramValueStr);
            }

            return new StepExecutionInput(runnableStep.Name, parameterValues);
        }

        private static string GetDataBasedValue(Step stepToRun, ParameterValue parameterValue, string value)
        {
            Data dataParam = parameterValue.Data
                ?? throw new ArgumentException("Parameter value does not contain a referenced data.", nameof(parameterValue));

            foreach (Data data in dataParam.RowValues)
            {
                if (string.IsNullOrWhiteSpace(data.Column.Name))
                    throw new InvalidOperationException($"Table '{dataParam.DataTable.Name}' contains a column with no name.");

                // Only the first column named "Value", ignoring case, replaces the parameter value.
                if (!string.Equals(data.Column.Name, DataTableReplaceColumnName, StringComparison.OrdinalIgnoreCase))
                    continue;

                Log.Debug("Parameter value is about to be changed with table-stored value in column '{ColumnName}', row '{RowName}', DT '{DataTableName}'.", data.Column.Name, dataParam.Value, dataParam.DataTable.Name);
                // A type mismatch only logs a warning; the cell's text is still used.
                if (parameterValue.MethodParameter.DataType != data.Column.DataType)
                    Log.Warning("Parameter value '{StepParameterName}' for step '{StepName}' has different data type than the table-stored value in column '{ColumnName}', row '{RowName}', DT '{DataTableName}' (Column type: {ColumnType}, Parameter Type: {ParamValueType}). Value '{ValueToAssign}' will be assigned.", parameterValue.MethodParameter.Name, stepToRun.Name, data.Column.Name, dataParam.Value, dataParam.DataTable.Name, data.Column.DataType, parameterValue.MethodParameter.DataType, data.Value);

                return data.Value;
            }

            return value;
        }

        #endregion

        #region TestRun generation

        private static string GetCustomRunErrorMessage(bool passed, IEnumerable<StepResult> orderedStepResults)
        {
            if (passed)
                return null;

            // A failed run with no step results still gets a message, so the record never hides why it failed.
            if (!orderedStepResults.Any())
                return "Step results are empty";

            // Skipped steps and failures without a fail type (a group failed by its children) are passed over.
            var firstFailedStepResult = orderedStepResults.FirstOrDefault(s => !s.Passed && s.FailType.HasValue && s.FailType != StepFailType.Skipped);
            if (firstFailedStepResult is null)
                return null;

            var builder = new StringBuilder();
            builder.Append("First failed step in ");
            builder.Append(string.Join(" - ", firstFailedStepResult.Step.GetStepNodePath().Select(s => $"'{s.Name}'")));
            if (!string.IsNullOrWhiteSpace(firstFailedStepResult.Details))
            {
                builder.Append(": ");
                builder.Append(firstFailedStepResult.Details);
            }
            return builder.ToString();
        }

        #endregion
    }
}
