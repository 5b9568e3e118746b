/*
 * Runs a test script one step at a time and turns the outcome into a TestRun record. The
 * constructor checks its inputs, picks the first step and builds a tree navigator that shares one
 * step-result manager with this runner. RunSequence then loops: it runs the navigator's current
 * step and feeds the attempt back, until the navigator has no step left. A step with a method is
 * resolved by name, through reflection, on the catalog objects. The method is invoked with a
 * dictionary built from the step's user-visible parameter values, and a data-table cell may
 * replace a parameter's value. GenerateTestRun needs a Result that only RunSequence sets, and it
 * summarizes the first real failure when no exception message exists.
 */
using GALMEZA.CommonModels;
using GALMEZA.TestExecutive.Core.Factories;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Methods;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Interfaces.Tests;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Properties;
using GALMEZA.TestExecutive.Tests.Navigation;
using GALMEZA.TestExecutive.Tests.Results;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GALMEZA.TestExecutive.Tests
{
    public abstract partial class TestSequenceRunnerBase : ITestSequenceRunner
    {
        /// <summary>
        /// A cell whose column has this name, matched without regard to case, replaces the
        /// parameter's plain value in GetDataSourceContainer. Only the first matching cell in the
        /// row is used.
        /// </summary>
        public const string DataTableReplaceColumnName = "Value";

        public int Nest { get; }

        public string Barcode { get; }

        public Script ScriptToRun { get; }

        /// <summary>
        /// Set once in the constructor from GetFirstStep and handed to the navigator as its start.
        /// A null value makes the constructor throw, so it is never null afterwards.
        /// </summary>
        protected Step FirstStep { get; }

        public TestMethodSetContainer TestMethodCatalog { get; }

        public DateTime? StartTime { get; protected set; }

        public DateTime? EndTime { get; protected set; }

        public bool? Result { get; protected set; }

        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// The same instance is passed to TreeNavigator. RunSequence reads the global result from
        /// it and GenerateTestRun reads the ordered results from it.
        /// </summary>
        protected StepResultManager StepResultManager { get; private set; }

        protected TestScriptTreeNavigator TreeNavigator { get; private set; }

        public ITestLogger TestLogger { get; }

        #region ctor

        /// <summary>
        /// All checks run before any property is assigned. An empty catalog is rejected because
        /// every method lookup would then fail. A null logger is replaced by a new TestLogger, so
        /// TestLogger is never null.
        /// </summary>
        public TestSequenceRunnerBase(int nest, string barcode, Script scriptToRun, TestMethodSetContainer testMethodCatalog, ITestLogger logger = null)
        {
            if (scriptToRun is null)
                throw new ArgumentNullException(nameof(scriptToRun));

            if (testMethodCatalog is null)
                throw new ArgumentNullException(nameof(testMethodCatalog));

            if (!testMethodCatalog.Any())
                throw new ArgumentException("Test method set is empty.", nameof(testMethodCatalog));

            Nest = nest;
            Barcode = barcode;
            ScriptToRun = scriptToRun;
            TestMethodCatalog = testMethodCatalog;
            TestLogger = logger ?? new TestLogger();

            // GetFirstStep is virtual and is called from this base constructor, so an override
            // runs before the derived constructor body has set its own fields. The null check
            // catches overrides that return null instead of throwing.
            FirstStep = GetFirstStep(ScriptToRun);
            if (FirstStep is null)
                throw new InvalidOperationException($"Could not get first executable step from script '{scriptToRun}' (IsState =  {scriptToRun.IsState}).");


            StepResultManager = new StepResultManager();
            // The navigator is built last because it needs FirstStep and StepResultManager. The
            // two hooks are passed as callbacks so the navigator can reach subclass overrides when
            // the sequence ends or a step is retried.
            TreeNavigator = new TestScriptTreeNavigator(ScriptToRun, StepResultManager, FirstStep, OnSequenceEnding, OnStepRetrying);
        }

        #endregion

        #region Public methods

        public void RunSequence()
        {
            // Clearing this stops a message from an earlier failed run from reaching
            // GenerateTestRun for this run.
            ErrorMessage = null;
            try
            {
                StartTime = DateTime.Now;

                // Clears earlier results and restarts navigation so the same runner can run again.
                // This happens after StartTime is set and before the OnSequenceStarting hook.
                CleanResourcesBeforeRun();

                OnSequenceStarting();

                // On each pass the current step runs, and a subclass may supply explicit
                // navigation conditions (null by default). The navigator then takes the attempt
                // and chooses the next step.
                while (TreeNavigator.HasStepToRun)
                {
                    var resultProduced = RunStep(TreeNavigator.StepToRun);
                    var explicitNavigationCondition = GetExplicitNavigationConditions(resultProduced);
                    TreeNavigator.UpdateResultsAndStepToRun(resultProduced, explicitNavigationCondition);
                }

                // Reached only when the loop finished without throwing.
                Result = StepResultManager.GetGlobalResult();
            }
            catch (Exception ex)
            {
                // Any exception marks the run as failed and keeps its message for ErrorDetails,
                // then rethrows so the caller still sees it.
                Result = false;
                ErrorMessage = ex.Message;
                throw;
            }
            finally
            {
                // EndTime is set on both the success and the failure path.
                EndTime = DateTime.Now;
            }
        }

        #endregion

        /// <summary>
        /// Returning null leaves the choice of the next step to the navigator's own rules.
        /// Overrides can force navigation based on the attempt.
        /// </summary>
        protected virtual StepNavigationConditions GetExplicitNavigationConditions(StepRunAttempt runAttempt) => null;

        /// <summary>
        /// By default the script's root step is used, and a disabled root step is refused with an
        /// exception.
        /// </summary>
        protected virtual Step GetFirstStep(Script script)
        {
            if (script is null)
                throw new ArgumentNullException(nameof(script));

            var firstStep = script.GetRootStep();
            if (firstStep is null)
                throw new InvalidOperationException("Could not get root step.");

            if (!firstStep.IsEnabled)
                throw new InvalidOperationException($"Script root step '{firstStep.Name}' is disabled.");

            return firstStep;
        }

        protected virtual StepRunAttempt RunStep(Step stepToRun)
        {
            if (stepToRun is null)
                throw new ArgumentNullException(nameof(stepToRun));

            // Steps for which HasMethod is false are recorded as passed without invoking anything.
            return HasMethod(stepToRun) ? ExecuteMethod(stepToRun) : StepRunAttempt.CreatePassedResult(stepToRun);
        }


        protected virtual void OnSequenceStarting()
        {
        }

        protected virtual void CleanResourcesBeforeRun()
        {
            // Results are cleared before navigation restarts.
            StepResultManager.Clear();
            TreeNavigator.RestartNavigation();
        }

        protected virtual void OnStepRetrying(Step stepToRetry)
        {
        }

        protected virtual void OnSequenceEnding(Step lastStep)
        {
        }

        #region Private support

        /// <summary>
        /// Asumes the step is the correct one to execute
        /// </summary>        
        private StepRunAttempt ExecuteMethod(Step stepToRun)
        {
            if (stepToRun is null)
                throw new ArgumentNullException(nameof(stepToRun));

            // A step with a MethodId but no loaded Method throws, and the exception ends the run
            // through RunSequence's catch.
            if (stepToRun.Method is null)
                throw new InvalidOperationException($"Step '{stepToRun.Name}' has method id {stepToRun.MethodId} but no method is loaded.");


            // Get method
            var runnableMethod = GetMethodFromCatalog(TestMethodCatalog, stepToRun.Method);
            // A method missing from the catalog does not raise an exception. It is written to the
            // test logger and returned as a failed attempt with MethodNotFound, so the run
            // continues through the navigator instead of aborting.
            if (runnableMethod is null)
            {
                TestLog(TestLogger, $"Method <{stepToRun.Method.Name}> not found in registered test methods", TestLogMessageSeverity.Error);
                return StepRunAttempt.CreateFailedResult(stepToRun, StepFailType.MethodNotFound, $"Method <{stepToRun.Method.Name}> not found in registered test methods");
            }

            // Generate StepResult
            var runDate = DateTime.Now;
            var timer = new StepResultTimer(auto: true);
            // Parameters are built before the method is invoked. Exceptions from the data-table
            // lookup (no referenced data, unnamed or duplicate columns) are outside InvokeMethod's
            // try, so they abort the run.
            var stepParameters = GenerateStepParameters(stepToRun);
            var (success, stepExecMessage) = InvokeMethod(stepToRun, stepParameters, runnableMethod);

            // Stop timer after invoking the method               
            timer.SetStepExecutionTime();
            // Success gives no fail type. A false result, including one built from a caught
            // exception, gives MethodNegativeResult. The parameters used are kept with the
            // attempt.
            return StepRunAttempt.CreateResult(stepToRun, success, success ? null : StepFailType.MethodNegativeResult, stepExecMessage, runDate, timer, stepParameters.Values.ToList());
        }

        /// <summary>
        /// Gets a method from the method catalog. This instance is the one that will be used to call <see cref="InvokeMethod(Step, IDictionary{string, StepParameter}, RunnableTestMethod)"/>        
        /// </summary>        
        private static RunnableTestMethod GetMethodFromCatalog(TestMethodSetContainer testMethodSet, Method method)
        {
            // Searches the catalog objects in order, skipping nulls, and returns the first whose
            // runtime type has a public method with this name. If two method sets share a name,
            // the earlier one wins. Type.GetMethod(string) throws AmbiguousMatchException when a
            // type has overloads of that name.
            if (method is null)
                throw new ArgumentNullException(nameof(method));

            foreach(var methodClass in testMethodSet.Where(tm => tm is not null))
            {
                var methodInfo = methodClass.GetType().GetMethod(method.Name);
                if (methodInfo is not null)
                    return new RunnableTestMethod(methodInfo, methodClass);
            }

            return null;
        }

        private StepExecResult InvokeMethod(Step stepToRun, IDictionary<string, StepParameter> parameters, RunnableTestMethod testMethod)
        {
            if (stepToRun is null)
                throw new ArgumentNullException(nameof(stepToRun));

            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            if (testMethod is null)
                throw new ArgumentNullException(nameof(testMethod));

            // Both paths depend on ReportResults. When it is false, the method's pass/fail is kept
            // but its message is replaced by the disabled-reporting text, and an exception gives a
            // bare failed result without writing to the test logger.
            var automaticReporting = stepToRun.ReportResults;
            try
            {
                // invoke method
                var automaticStepResult = testMethod.Run(parameters);

                if (!automaticReporting)
                    return StepExecResultFactory.CreateAutoResult(automaticStepResult.Result, Resource.ReportResultsAreDisabled);

                return automaticStepResult;
            }
            catch (Exception ex)
            {
                // Exceptions always go to Serilog, whatever the reporting flag. MethodInfo.Invoke
                // wraps an exception thrown by the test method in TargetInvocationException, so
                // the method's own error is in InnerException. That is why InnerException is
                // logged and added to the result message.
                Log.Error(ex, "Step execution exception");
                if (!automaticReporting)
                    return StepExecResultFactory.CreateFailedResult(Resource.ReportResultsAreDisabled);

                TestLog(TestLogger, "Step execution exception " + ex.Message, TestLogMessageSeverity.Info);
                TestLog(TestLogger, $"Step execution inner exception {ex.InnerException}", TestLogMessageSeverity.Info);
                TestLog(TestLogger, ex.StackTrace ?? "", TestLogMessageSeverity.Info);

                return StepExecResultFactory.CreateFailedResult(stepToRun.Name + " error: " + ex.Message +
                    ". " + (ex.InnerException is null ? string.Empty : $"Inner ex: {ex.InnerException}"));
            }
        }

        /// <summary>
        /// Only user-visible parameter values become parameters, keyed by method parameter name.
        /// Dictionary.Add throws ArgumentException if two of them share a name. A DataTable
        /// parameter without a DataId is only logged at debug level and keeps its plain value with
        /// no container.
        /// </summary>
        private static IDictionary<string, StepParameter> GenerateStepParameters(Step runnableStep)
        {
            if (runnableStep is null)
                throw new ArgumentNullException(nameof(runnableStep));

            var stepParameters = new Dictionary<string, StepParameter>();
            foreach (ParameterValue paramValue in runnableStep.ParameterValues.Where(pv => pv.IsUserVisible))
            {
                var paramType = paramValue.MethodParameter.DataType;
                var paramName = paramValue.MethodParameter.Name;
                var paramValueStr = paramValue.Value;
                DataSourceContainer dataSourceContainer = null;

                if (paramType == DataType.DataTable)
                {
                    if (!paramValue.DataId.HasValue)
                        Log.Debug("Parameter value '{StepParameterName}' for step '{StepName}', Id: {StepId} has data type {ParamValueType} but no data is provided.", paramName, runnableStep.Name, runnableStep.Id, paramType);
                }

                // Any parameter with a DataId gets a container, whatever its type. The ref
                // argument lets the lookup overwrite paramValueStr: a plain value "5" linked to a
                // row whose "Value" cell holds "7" is passed as "7".
                dataSourceContainer = paramValue.DataId.HasValue ? GetDataSourceContainer(runnableStep, paramValue, ref paramValueStr) : null;

                stepParameters.Add(paramName, new StepParameter(paramName, paramValueStr, paramType, dataSourceContainer));
            }
            return stepParameters;
        }

        /// <summary>
        /// Copies every cell of the referenced row into a dictionary from column name to value. A
        /// blank column name throws explicitly and a duplicate one throws from Add. If the row has
        /// no column named Value in any case, value is left unchanged.
        /// </summary>
        private static DataSourceContainer GetDataSourceContainer(Step stepToRun, ParameterValue parameterValue, ref string value)
        {
            if (parameterValue is null)
                throw new ArgumentNullException(nameof(parameterValue));

            Data dataParam = parameterValue.Data;
            if (dataParam is null)
                throw new ArgumentException("Parameter value does not contain a referenced data.", nameof(parameterValue));

            var containerDic = new Dictionary<string, string>();
            bool valueFound = false;
            foreach (Data data in dataParam.RowValues)
            {
                if (string.IsNullOrWhiteSpace(data.Column.Name))
                    throw new InvalidOperationException($"Table '{dataParam.DataTable.Name}' contains a column with no name.");

                containerDic.Add(data.Column.Name, data.Value);
                if (!valueFound && string.Equals(data.Column.Name, DataTableReplaceColumnName, StringComparison.OrdinalIgnoreCase))
                {
                    value = GetDataBasedValueAndLog(parameterValue, data, stepToRun.Name);
                    Log.Debug("Parameter value '{StepParameterName}' for step '{StepName}' has changed its value to table-stored value '{ParameterValue}'", parameterValue.MethodParameter.Name, stepToRun.Name, value);
                    valueFound = true;
                }
            }

            // The container holds the table name, the referenced data's own Value and every cell
            // of the row.
            return new DataSourceContainer(dataParam.DataTable.Name, dataParam.Value, containerDic);
        }

        private static string GetDataBasedValueAndLog(ParameterValue parameterValue, Data dataCellToAssign, string stepToRunName)
        {
            DataType paramType = parameterValue.MethodParameter.DataType;
            DataType dataCellType = dataCellToAssign.Column.DataType;
            string value = dataCellToAssign.Value;
            string dataRow = dataCellToAssign.Key.Value;
            string dataColumn = dataCellToAssign.Column.Name;
            string dataTable = dataCellToAssign.DataTable.Name;
            Log.Debug("Parameter value is about to be changed with table-stored value in column '{ColumnName}', row '{RowName}', DT '{DataTableName}'.", dataColumn, dataRow, dataTable);

            // A type mismatch only logs a warning. The cell's string is used as it is, so any
            // conversion is left to the test method.
            if (paramType != dataCellType)
                Log.Warning("Parameter value '{StepParameterName}' for step '{StepName}' has different data type than the table-stored value in column '{ColumnName}', row '{RowName}', DT '{DataTableName}' (Column type: {ColumnType}, Parameter Type: {ParamValueType}). Value '{ValueToAssign}' will be assigned.", parameterValue.MethodParameter.Name, stepToRunName, dataColumn, dataRow, dataTable, dataCellType, paramType, value);

            return value;
        }

        #endregion

        #region TestRun generation
        public TestRun GenerateTestRun()
        {
            // Result gets a value only inside RunSequence, after StartTime is set, and the finally
            // block always sets EndTime. So the two .Value reads below succeed once this check
            // passes.
            if (!Result.HasValue)
                throw new InvalidOperationException("No run results.");

            var runResult = Result.Value;
            // The ordered results are both stored in the record and searched for the first
            // failure. A message from a caught exception takes precedence over that summary.
            var stepResults = StepResultManager.GetOrderedPositionedResults().ToList();
            return new TestRun
            {
                Nest = Nest,
                Barcode = Barcode,
                Script = ScriptToRun,
                Passed = runResult,
                ErrorDetails = ErrorMessage ?? GetCustomRunErrorMessage(runResult, stepResults),
                EndTime = EndTime.Value,
                StartTime = StartTime.Value,
                StepResults = stepResults
            };
        }

        private static string GetCustomRunErrorMessage(bool passed, IEnumerable<StepResult> orderedStepResults)
        {
            if (passed)
                return null;

            if (orderedStepResults is null)
                throw new ArgumentNullException(nameof(orderedStepResults));

            if (!orderedStepResults.Any())
                return "Step results are empty";

            // Skipped steps and failures without a fail type are not treated as the cause. If no
            // step qualifies, a failed run gets null error details.
            var firstFailedStepResult = orderedStepResults.FirstOrDefault(s => !s.Passed && s.FailType.HasValue && s.FailType != StepFailType.Skipped);
            if (firstFailedStepResult is null)
                return null;

            return CreateFirstErrorMessage(firstFailedStepResult);
        }

        /// <summary>
        /// The step's node path names are joined in the order GetStepNodePath returns them. For
        /// example, a two-node path gives "First failed step in 'Main' - 'Power': details" plus a
        /// newline. Without details there is no colon and no trailing newline.
        /// </summary>
        private static string CreateFirstErrorMessage(StepResult firstFailedStepResult)
        {
            if (firstFailedStepResult is null)
                throw new ArgumentNullException(nameof(firstFailedStepResult));

            var builder = new StringBuilder();
            var failStep = firstFailedStepResult.Step;
            builder.Append("First failed step in ");
            builder.Append(GetNodePathAsString(failStep, " - "));
            if (!string.IsNullOrWhiteSpace(firstFailedStepResult.Details)) 
            { 
                builder.Append(": "); 
                builder.AppendLine(firstFailedStepResult.Details); 
            }
            return builder.ToString();
        }

        private static string GetNodePathAsString(Step step, string joinStr = " - ")
        {
            var nodePath = step.GetStepNodePath();

            var nameArray = nodePath.Select(s => $"'{s.Name}'");
            return string.Join(joinStr, nameArray);
        }

        #endregion

        #region Support
        /// <summary>
        /// A null logger is skipped without error. Inside this class TestLogger is never null,
        /// because the constructor supplies a default.
        /// </summary>
        private static void TestLog(ITestLogger logger, string content, TestLogMessageSeverity severity = TestLogMessageSeverity.Info)
        {
            if (logger is null)
                return;

            logger.AddLogEntry(content, severity);
        }

        /// <summary>
        /// Pairs a reflected method with the catalog object it is invoked on. Run passes the whole
        /// dictionary as the only argument, so a test method must take exactly one parameter. A
        /// return value that is not a StepExecResult becomes null through the as cast.
        /// </summary>
        private record RunnableTestMethod(MethodInfo MethodInfo, ITestMethods Owner)
        {
            public StepExecResult Run(IDictionary<string, StepParameter> parameterValues) => MethodInfo.Invoke(Owner, new object[] { parameterValues }) as StepExecResult;
        }
        #endregion
    }
}
