/*
 * Runs one test script for one nest and barcode by walking its step tree and calling, through
 * reflection, the test method that each step names. RunSequence asks TreeNavigator for the next
 * step. RunStep either passes that step directly or sends it to ExecuteMethod, and the attempt
 * goes back to the navigator. The navigator records it in the shared StepResultManager and picks
 * the next step. Test methods are found by name across the registered ITestMethods objects and
 * receive a dictionary of the step's visible parameters. After RunSequence returns or throws,
 * GenerateTestRun packages the times, overall result, error text and step results.
 */
using GALMEZA.TestExecutive.Common.Extensions;
using GALMEZA.TestExecutive.Core.Constants;
using GALMEZA.TestExecutive.Core.Factories;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GALMEZA.TestExecutive.Tests
{
    public abstract partial class TestSequenceRunner : ITestSequenceRunner
    {
        public int Nest { get; }
        public string Barcode { get; }
        public Script ScriptToRun { get; }
        public TestMethodSetContainer TestMethodSet { get; }
        public DateTime? StartTime { get; protected set; } = null;
        public DateTime? EndTime { get; protected set; } = null;
        /// <summary>
        /// Result stays null until RunSequence completes or fails, and GenerateTestRun relies on
        /// that to know a run happened.
        /// </summary>
        public bool? Result { get; protected set; } = null;
        public string? ErrorMessage { get; protected set; } = null;

        protected StepResultManager StepResultManager { get; }
        protected TestScriptTreeNavigator TreeNavigator { get; }

        public ITestLogger TestLogger { get; }

        public TestSequenceRunner(int nest, string barcode, Script scriptToRun, TestMethodSetContainer testMethodSet,
            ITestLogger? logger = null)
        {
            _ = scriptToRun ?? throw new ArgumentNullException(nameof(scriptToRun));
            _ = testMethodSet ?? throw new ArgumentNullException(nameof(testMethodSet));
            // An empty set is rejected here because any step with a method would otherwise only
            // fail at lookup.
            if (testMethodSet.Count == 0)
                throw new ArgumentException("Test method set is empty.", nameof(testMethodSet));

            Nest = nest;
            Barcode = barcode;
            TestLogger = logger ?? new TestLogger();
            ScriptToRun = scriptToRun;
            TestMethodSet = testMethodSet;
            // StepResultManager must exist before the navigator is built, since the navigator
            // receives this same instance and RunSequence later reads the global result from it.
            StepResultManager = new StepResultManager();
            // GetRootStep is virtual and is called here, so an override runs before a derived
            // constructor body and can only use state set by this base constructor.
            // OnSequenceEnding is handed over as a callback for the navigator.
            TreeNavigator = new TestScriptTreeNavigator(
                this.ScriptToRun,
                this.StepResultManager,
                this.GetRootStep(),
                this.OnSequenceEnding);
        }

        /// <summary>
        /// Gets the root step of the script. Call only if this.Script is not null.
        /// </summary>
        /// <returns>The root test step</returns>
        public virtual Step GetRootStep()
        {
            // Steps marked for delete are left out of the tree the navigator walks.
            return ScriptToRun.GetRootStep(skipMarkedForDelete: true);
        }

        /// <summary>
        /// Pairs a reflected method with the object that owns it, so the call runs on that
        /// instance.
        /// </summary>
        private record RunnableTestMethod(MethodInfo MethodInfo, ITestMethods Owner)
        {
            public StepExecResult? Run(IDictionary<string, StepParameter?> parameterValues)
            {
                // The target method must accept exactly one argument, the parameter dictionary,
                // and any return value that is not a StepExecResult becomes null. Reflection wraps
                // exceptions thrown inside the method in TargetInvocationException, so the real
                // cause arrives as the inner exception.
                return MethodInfo.Invoke(Owner, new[] { parameterValues }) as StepExecResult;
            }
        }

        protected virtual StepRunAttempt RunStep(Step? stepToRun)
        {
            _ = stepToRun ?? throw new ArgumentNullException(nameof(stepToRun));
            // Steps for which HasMethod is false are recorded as passed without running anything.
            return HasMethod(stepToRun)
                ? ExecuteMethod(stepToRun)
                : StepRunAttempt.CreatePassedResult(stepToRun);
        }

        /// <summary>
        /// Called when a sequence has ended, but the test executive may resume running other sequences.
        /// </summary>
        /// <param name="lastStep">The last step that was evaluated in this script.</param>
        protected virtual void OnSequenceEnding(Step? lastStep)
        {
            return;
        }

        public void RunSequence()
        {
            if (ScriptToRun == null)
                throw new InvalidOperationException($"{nameof(Script)} is not initialized.");
            this.StartTime = DateTime.Now;
            // ErrorMessage is cleared so text from an earlier call does not survive a successful
            // run.
            this.ErrorMessage = null;
            try
            {
                // Each attempt is handed back to the navigator, which updates results and decides
                // the next step. The loop stops when the navigator reports nothing left.
                while (this.TreeNavigator.HasStepToRun)
                {
                    var testResult = this.RunStep(this.TreeNavigator.StepToRun);
                    this.TreeNavigator.UpdateResultsAndStepToRun(testResult);
                }
                this.Result = this.StepResultManager.GetGlobalResult();
            }
            catch (Exception e)
            {
                // On any exception the run is marked failed and the message is kept for
                // GenerateTestRun, then the exception is rethrown to the caller.
                this.Result = false;
                this.ErrorMessage = e.Message;
                throw;
            }
            finally
            {
                // EndTime is set on both success and failure.
                this.EndTime = DateTime.Now;
            }
        }

        private StepRunAttempt ExecuteMethod(Step stepToRun)
        {
            if (stepToRun.Method == null)
                throw new InvalidOperationException($"Step '{stepToRun.Name}' has method id {stepToRun.MethodId} but no method is loaded.");
            var selectedTestMethod = GetMethodInfo(this.TestMethodSet, stepToRun.Method);
            // A lookup miss is not thrown. It is logged and turned into a failed step, so the
            // sequence keeps going.
            if (selectedTestMethod == null)
            {
                TestLog(this.TestLogger, $"Method <{stepToRun.Method.Name}> not found in registered test methods",
                    TestLogMessageSeverity.Error);
                return StepRunAttempt
                    .CreateFailedResult(stepToRun,
                        $"Method <{stepToRun.Method.Name}> not found in registered test methods");
            }

            // The wall-clock start is captured before invocation so the attempt records when the
            // method began.
            var methodStartTime = DateTime.Now;

            var timer = new StepResultTimer(isPaused: true);
            var (succeeded, message) = this.InvokeMethod(stepToRun, selectedTestMethod);
            timer.SetStepExecutionTime();

            return StepRunAttempt.CreateResult(stepToRun, succeeded, message, methodStartTime, timer);
        }

        private static RunnableTestMethod? GetMethodInfo(TestMethodSetContainer testMethodSet, Method method)
        {
            _ = method ?? throw new ArgumentNullException(nameof(method));
            // Containers are searched in order, and the first one exposing a public method with
            // the step's method name wins. Null entries are skipped, and matching is by name only,
            // so parameter lists are not compared.
            foreach (var testMethods in testMethodSet.Where(tm => tm != null))
            {
                var methodInfo = testMethods.GetType().GetMethod(method.Name);
                if (methodInfo != null)
                    return new RunnableTestMethod(methodInfo, testMethods);
            }
            // Null tells ExecuteMethod to produce a failed step instead of throwing.
            return null;
        }

        private StepExecResult? InvokeMethod(Step stepToRun, RunnableTestMethod testMethod)
        {
            // Failures while building parameters or inside the test method are caught, so one
            // broken step yields a failed result rather than aborting RunSequence.
            try
            {
                var stepParameters = GenerateStepParameters(stepToRun);
                return testMethod.Run(stepParameters);
            }
            catch (Exception e)
            {
                TestLog(this.TestLogger, $"Step execution exception {e.Message}");
                TestLog(this.TestLogger, $"Step execution inner exception {e.InnerException}");
                TestLog(this.TestLogger, $"{e.StackTrace}");
                Log.Error(e, "Step execution exception");
                // The inner exception is appended because, for reflected calls, it holds the error
                // raised inside the test method.
                return StepExecResultFactory.CreateFailedResult(
                        $"{stepToRun.Name} error: {e.Message}. " + (e.InnerException is null
                            ? string.Empty
                            : $"Inner ex: {e.InnerException}"));
            }
        }

        private static IDictionary<string, StepParameter?> GenerateStepParameters(Step runnableStep)
        {
            if (runnableStep == null)
                throw new ArgumentNullException(nameof(runnableStep));
            var stepParameters = new Dictionary<string, StepParameter?>();
            // Only user-visible parameter values are passed. For example, a step with a visible
            // Voltage value of 5 and one hidden value yields a single entry keyed Voltage whose
            // Value is 5.
            foreach (var parameterValue in runnableStep.ParameterValues.Where(pv => pv.IsUserVisible))
            {
                var stepParameter = new StepParameter
                    {
                        Step_id = parameterValue.StepId,
                        Value = parameterValue.Value,
                        Name = parameterValue.MethodParameter.Name,
                        DataSourceDic = new Dictionary<string, string?>()
                    };

                // Keys are method parameter names. Dictionary.Add throws if two visible values
                // share a name, and InvokeMethod turns that into a failed step.
                stepParameters.Add(stepParameter.Name, stepParameter);

                // Without a data link the parameter keeps an empty DataSourceDic.
                if (parameterValue.DataId == null)
                {
                    continue;
                }

                UpdateDataSourceDic(stepParameter, parameterValue.Data);
            }

            return stepParameters;
        }

        private static void UpdateDataSourceDic(StepParameter fillableStepParameter, Data associatedKey)
        {
            _ = fillableStepParameter ?? throw new ArgumentNullException(nameof(fillableStepParameter));
            _ = associatedKey ?? throw new ArgumentNullException(nameof(associatedKey));

            // Each row value is stored under its column name, and a repeated column name makes Add
            // throw.
            foreach (var keyValue in associatedKey.RowValues)
            {
                fillableStepParameter.DataSourceDic.Add(keyValue.Column.Name, keyValue.Value);
            }
        }

        public TestRun GenerateTestRun()
        {
            // Result is only set by RunSequence, so this guards against building a record before
            // any run.
            if (Result == null)
                throw new InvalidOperationException("No run results.");

            // StartTime.Value cannot be null here because RunSequence assigns StartTime before it
            // can set Result. Step results are copied into a new list.
            return new TestRun
            {
                Nest = this.Nest,
                Barcode = this.Barcode,
                Script = this.ScriptToRun,
                Result = this.Result.Value,
                ErrorText = ErrorMessage,
                EndTime = this.EndTime,
                StartTime = this.StartTime.Value,
                StepResults = this.StepResultManager.GetStepResults().ToList()
            };
        }

        private static void TestLog(ITestLogger? logger, string content, TestLogMessageSeverity severity = TestLogMessageSeverity.Info)
        {
            // A null logger makes logging a no-op, and severity defaults to Info.
            if (logger == null)
                return;

            logger.AddLogEntry(content, severity);
        }
    }
}
