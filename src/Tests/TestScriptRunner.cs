using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GALMEZA.Extensions;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Tests.Interfaces;
using GALMEZA.TestExecutive.Tests.Models;
using GALMEZA.TestExecutive.Tests.Navigation;
using GALMEZA.TestExecutive.Tests.Results;
using GALMEZA.TestExecutive.Utilities;
using Serilog;

namespace GALMEZA.TestExecutive.Tests
{
    /// <summary>
    /// Provides logic to run the steps of a script. Executes enter/leave state logic when necessary.
    /// </summary>
    public class TestScriptRunner : StepSequenceRunner
    {
        /// <summary>
        /// One entry per temporary state runner, overwritten each time that runner publishes;
        /// retries mark entries as not effective instead of removing them.
        /// </summary>
        private readonly Dictionary<StepSequenceRunner, InspectionStateEvidence> _inspectionStateEvidence = new();

        /// <summary>
        /// Referencia hacia el viajero de estados. Mantiene un registro de las transiciones
        /// entre estados a lo largo de la ejecución.
        /// </summary>
        public readonly StateTravelerModel _stateTraveler;

        /// <summary>
        /// Indica si el proceso de ejecución ha terminado con un estado inconsistente,
        /// donde no se tiene certeza del estado actual del banco/secuencia.
        /// </summary>
        public bool HasInconsistentState => _stateTraveler.HasInconsistentState;

        /// <summary>
        /// Obtiene el estado actual del banco/secuencia en el momento de la consulta.
        /// </summary>
        public Script? CurrentState => _stateTraveler.CurrentState;

        /// <summary>
        /// Fired after temporary runners publish real step results or state boundaries.
        /// </summary>
        internal Action? InspectionEvidenceChanged { get; set; }

        /// <summary>
        /// Evidence from this execution and its durable child sequences, preserving isolation.
        /// </summary>
        internal IEnumerable<InspectionStateEvidence> InspectionStateEvidence => _inspectionStateEvidence.Values;

        /// <summary>
        /// Contiene la información detallada (Enter/Exit) automáticamente ejecutados
        /// por el runner cada vez que una secuencia de estados es requerida.
        /// </summary>
        public StateResultManager StateResultManager { get; private set; }

        /// <summary>
        /// The last automatic exit sequence elapsed time from the previous execution.
        /// </summary>
        public double? LastExitSequenceInSeconds { get; private set; }

        /// <param name="scriptToRun">La secuencia/cola de pasos a ejecutar.</param>
        /// <param name="testMethodCatalog">The shared test method catalog for this run instance.</param>
        /// <param name="onNewStepReached">Acción ejecutada por la UI cuando avanza o retrocede un step.</param>
        /// <param name="onNewStateReached">Acción ejecutada cuando se entra o sale de un estado distinto en la UI.</param>
        /// <param name="statusReporter">Interface de status para reportar el resultado de las ejecuciones a la UI.</param>
        /// <exception cref="InvalidOperationException">Si el script es marcado como estado.</exception>
        public TestScriptRunner(
            int nest,
            string serialCode,
            Script scriptToRun,
            TestMethodSetContainer testMethodCatalog,
            Action<StepTravelerModel>? onNewStepReached = null,
            Action<StateTravelerModel>? onNewStateReached = null,
            ITestScriptStatusReporter? statusReporter = default,
            CancellationToken? cancellationToken = default,
            ITestLogger? logger = null)
            : base(nest, serialCode, scriptToRun, testMethodCatalog, onNewStepReached, statusReporter, cancellationToken, logger)
        {
            // State scripts are only run through enter and leave runners, never as the top-level
            // script.
            if (scriptToRun.IsState)
            {
                throw new InvalidOperationException($"Script with name '{scriptToRun.Name}' is not a valid script.");
            }

            LastExitSequenceInSeconds = null;
            StateResultManager = new StateResultManager();
            _stateTraveler = new StateTravelerModel(onNewStateReached);
            // The run starts with no current state, so the first state step enters directly
            // without any exit.
            _stateTraveler.ResetTravel();
        }

        #region Sequence events
        #region Private methods

        /// <summary>
        /// Intercepta la ejecución del paso antes de delegar a la lógica base.
        /// Si el paso base pertenece a un estado, comprueba la transición de estado antes de ejecutarlo.
        /// </summary>
        /// <param name="stepToRun">El paso a probar localmente.</param>
        protected override RetryableStepResult RunStep(Step stepToRun, StepResultTimer timer)
        {
            // Steps without a state run directly; a failed transition returns the failure and
            // skips the step itself.
            if (HasState(stepToRun) && !TryStateSwitch(stepToRun, timer, out var failedRunAttempt))
            {
                // Fallo de transición retornado como intento de ejecución fallido.
                return failedRunAttempt!;
            }

            return base.RunStep(stepToRun, timer);
        }

        /// <summary>
        /// Comprueba que el cambio del estado A al estado B sea posible, adecuadamente y aproxidado a 
        /// las posibilidades indicadas por el usuario.
        /// </summary>
        /// <param name="stepWithState">El paso que requiere posiblemente el estado.</param>
        /// <param name="failedRunAttempt">Resultado de fallo si no se pudo establecer el estado adecuado.</param>
        /// <returns><see langword="true"/> si la transición de estados tuvo o no éxito.</returns>
        /// <exception cref="ArgumentNullException">Si el script de estado es nulo.</exception>
        private bool TryStateSwitch(Step stepWithState, StepResultTimer timer, out RetryableStepResult? failedRunAttempt)
        {
            if (stepWithState is null)
            {
                throw new ArgumentNullException(nameof(stepWithState));
            }

            // The out value must be set before the early return below.
            failedRunAttempt = null;

            // Estado actual = estado del step?
            if (this.CurrentState != null && stepWithState.State.Id.Equals(this.CurrentState.Id))
            {
                // No hay nada que cambiar, los estados de ambos scripts son los mismos
                return true;
            }

            // Estado actual != estado del step
            // No sabemos en qué estado estamos exactamente, o definitivamente estamos en otro
            if (this.CurrentState != null)
            { // Hay un estado inicializado, no está vacío, no sabemos si está bien definido el estado inicial/actual
                // Debemos terminar el estado en el cual estamos actualmente
                TestRun exitCurrentStateRun = this.ExecuteExitSequence(requestingStep: stepWithState, stateToLeave: this.CurrentState);

                // On a failed exit the traveler is not reset, so CurrentState still names the old
                // state and the next state step will try its exit again.
                if (!exitCurrentStateRun.Passed)
                { // Falló el tratar de salir del estado actual
                  // Forzamos un reinicio aquí para que el sistema tenga la posibilidad de entrar al siguiente estado manualmente
                  // ya que su puerta de entrada es la salida del estado actual, el cual no fue posible
                    _stateTraveler.SetInconsistency(hasInconsistency: true);
                    // CurrentState here is still the state that could not be left, because the
                    // traveler was not reset.
                    failedRunAttempt = this.CreateFailedStepResultDueToExitState(stepWithState, timer, exitTestRun: exitCurrentStateRun, this.CurrentState);
                    return false;
                }
            }

            // Estado actual deseado != estado actual, y si no salimos del anterior, o no sabemos cuál está inicializado como tal
            // se debe inicializar el estado anterior primero --> SI SE HACE ESTO NO HAY QUE LLAMAR LAS SECUENCIAS EXIT,
            // pero no todas las bases de datos están inicializadas como tal, por eso las llamamos arriba para forzar.
            // Se inicializa el estado anterior antes de entrar al estado nuevo

            _stateTraveler.ResetTravel();

            // Card en estado deseado != card en estado actual
            TestRun enterNewStateRun = this.TryStateEnter(requestingStep: stepWithState, newState: stepWithState.State, out TestRun? exitTestRun);
            // The cleanup exit has already run inside TryStateEnter by this point.
            if (!enterNewStateRun.Passed)
            { // Falló la prueba de entrar al nuevo estado
              // Forzamos un reinicio aquí para que el sistema tenga la posibilidad de entrar al siguiente estado manualmente
              // ya que su puerta de entrada es la salida del estado actual, el cual no fue posible

                // SE ASUME QUE: si el Enter falla, el Exit ya se intentó, automáticamente cambiando el estado a un indefinido
                // SE ASUME QUE: si el Exit se ejecutó pero igual no pasó el Enter, queda en un estado inconsistente.
                bool hasExitInconsistency = exitTestRun != null && !exitTestRun.Passed;
                // The bench is flagged inconsistent only when the cleanup exit after a failed
                // enter also failed; if that exit passed, the traveler stays reset with no current
                // state.
                _stateTraveler.SetInconsistency(hasInconsistency: hasExitInconsistency);
                if (hasExitInconsistency)
                {
                    // When the cleanup exit also failed, the half-entered state is recorded as
                    // current, so the next step that needs a different state runs that state's
                    // exit first.
                    _stateTraveler.GoTo(stepWithState.State);
                }

                // An enter failure is reported as SequenceFail and an exit failure as TestFail;
                // either one keeps navigation from moving into the step's children.
                failedRunAttempt = this.CreateFailedStepResultDueToEnterState(stepWithState, timer, enterTestRun: enterNewStateRun, stepWithState.State);
                return false;
            }

            // Si tuvo éxito en el proceso
            _stateTraveler.GoTo(stepWithState.State);
            // Clears any inconsistency left by an earlier failed transition.
            _stateTraveler.SetInconsistency(hasInconsistency: false);
            return true;
        }

        /// <summary>
        /// Llama a las secuencias de los scripts en navegación.
        /// </summary>
        /// <param name="requestingStep">The test step that created this request.</param>
        /// <param name="newState">El nuevo estado o script al cual se desea cambiar.</param>
        /// <returns>El resultado de la ejecución del nuevo estado .</returns>
        /// <exception cref="ArgumentNullException">Si el nuevo estado es nulo.</exception>
        private TestRun TryStateEnter(Step requestingStep, Script newState, out TestRun? exitTestRun)
        {
            // Stays null when the enter passes, which the caller reads as no exit inconsistency.
            exitTestRun = null;
            TestRun enterTestRun = this.ExecuteEnterSequence(requestingStep, stateToEnter: newState);

            if (!enterTestRun.Passed)
            { // No se entró adecuadamente, se progresó en los pasos del estado pero se llegó a un fail step.
                Serilog.Log.Error("Error entering state '{StateName}'. Running state exit sequence.", newState.Name);
                this.TestLogger.AddLogEntry($"Error entering state '{newState.Name}'. Running state exit sequence.", TestLogMessageSeverity.Failure);

                // Cleanup exit for the state that was only partly entered; the failed enter result
                // is still what gets returned.
                exitTestRun = this.ExecuteExitSequence(requestingStep, newState);

                if (!exitTestRun.Passed)
                { // No se pudo salir del estado que se intentó entrar, las consecuencias son impredecibles.
                    Serilog.Log.Error("Error running exit sequence for state '{StateName}'.", newState.Name);
                    this.TestLogger.AddLogEntry($"Error running exit sequence for state '{newState.Name}'.", TestLogMessageSeverity.Failure);
                }
            }

            return enterTestRun;
        }

        /// <summary>
        /// Ejecuta la secuencia enter correspondiente a un script de estado.
        /// </summary>
        /// <param name="requestingStep">The step that requested the state transition.</param>
        /// <param name="stateToEnter">La secuencia enter de un script de estado.</param>
        /// <returns>El resultado de la ejecución</returns>
        /// <exception cref="ArgumentNullException">Si el nuevo estado es nulo.</exception>
        private TestRun ExecuteEnterSequence(Step requestingStep, Script stateToEnter)
        {
            Log.Debug("Attempting to enter state '{StateName}'", stateToEnter.Name);
            TestLogger.AddLogEntry($"Attempting to enter state '{stateToEnter.Name}'", TestLogMessageSeverity.Info);

            TestRun testRun = this.ExecuteStateSequenceBase(requestingStep, state: stateToEnter, StateRequestType.Enter);

            // Each result is tied to the requesting step so that a retry of that step can remove
            // it.
            this.StateResultManager.Add(StateRequestResult.CreateEnterRequest(requestingStep, testRun));
            InspectionEvidenceChanged?.Invoke();

            return testRun;
        }

        /// <summary>
        /// Ejecuta la secuencia exit correspondiente a un script de estado.
        /// </summary>
        /// <param name="requestingStep">The step that invoked this.</param>
        /// <param name="stateToLeave">La secuencia exit de un script de estado.</param>
        /// <returns>El resultado de la ejecución</returns>
        /// <exception cref="ArgumentNullException">Si el nuevo estado es nulo.</exception>
        private TestRun ExecuteExitSequence(Step requestingStep, Script stateToLeave)
        {
            Log.Debug("Attempting to exit state '{StateName}'", stateToLeave.Name);
            TestLogger.AddLogEntry($"Attempting to exit state '{stateToLeave.Name}'", TestLogMessageSeverity.Info);

            TestRun testRun = this.ExecuteStateSequenceBase(requestingStep, state: stateToLeave, StateRequestType.Exit);

            this.StateResultManager.Add(StateRequestResult.CreateExitRequest(requestingStep, testRun));
            InspectionEvidenceChanged?.Invoke();

            return testRun;
        }


        /// <summary>
        /// The cleanup token only affects exit runners; an enter always uses the run's own token.
        /// </summary>
        private TestRun ExecuteStateSequenceBase(Step requestingStep, Script state, StateRequestType requestType, CancellationToken? cleanupToken = default)
        {
            StepSequenceRunner runner = requestType switch
            {
                StateRequestType.Enter => new TestEnterStateRunner(this.Nest, this.SerialCode, state, this.TestMethodCatalog, cancellationToken: this.CancellationToken, logger: this.TestLogger),
                StateRequestType.Exit => new TestLeaveStateRunner(this.Nest, this.SerialCode, state, this.TestMethodCatalog, cancellationToken: cleanupToken ?? this.CancellationToken, logger: this.TestLogger),
                _ => throw new ArgumentException($"State request type '{requestType}' is not valid.")
            };

            // Publishes evidence at each boundary while the runner is still working, not only when
            // it ends.
            runner.InspectionBoundaryReached = () => PublishStateInspection(runner, requestingStep, requestType);

            TestRun? stateRun = null;
            try
            {
                runner.RunScript();
                stateRun = runner.GenerateTestRun();
                return stateRun;
            }
            finally
            {
                // Runs even when RunScript throws; stateRun is then null, so the evidence falls
                // back to the runner's own times and error message.
                PublishStateInspection(runner, requestingStep, requestType, stateRun);
                // Detached before the runner's resources are released, so a released runner cannot
                // publish any more evidence.
                runner.InspectionBoundaryReached = null;
                runner.ReleaseExecutionResources();
            }
        }

        /// <summary>Performs one explicit cleanup for the last successfully reached state.</summary>
        internal void CleanupSelectedDebugState()
        {
            // Nothing to clean up when no state was reached or the last one was already left.
            if (this.CurrentState is not { } state)
            {
                return;
            }

            // CancellationToken.None lets this cleanup run even after the run's token has been
            // cancelled.
            var cleanup = this.ExecuteStateSequenceBase(
                this.CurrentDebugStep, state, StateRequestType.Exit, CancellationToken.None);
            this.StateResultManager.Add(StateRequestResult.CreateExitRequest(this.CurrentDebugStep, cleanup));
            // The traveler is reset even when the cleanup fails, before the exception is thrown,
            // so CurrentState is always null afterwards.
            _stateTraveler.ResetTravel();
            InspectionEvidenceChanged?.Invoke();
            if (!cleanup.Passed)
            {
                throw new InvalidOperationException($"Selected debug state cleanup failed: {cleanup.ErrorDetails}");
            }
        }

        /// <summary>Publishes the actual process-owned steps of a temporary state runner.</summary>
        private void PublishStateInspection(
            StepSequenceRunner runner,
            Step requestingStep,
            StateRequestType requestType,
            TestRun? stateRun = null)
        {
            // Evidence is only collected while someone listens, and a runner that never started
            // has nothing to report.
            if (InspectionEvidenceChanged is null || runner.StartTime is null)
            {
                return;
            }

            // Duration comes from the finished run when there is one, otherwise from StartTime to
            // EndTime or to now; a runner started 4 s ago with no end reports 4.
            _inspectionStateEvidence[runner] = new InspectionStateEvidence(
                runner,
                requestingStep.Id,
                requestType,
                runner.Result,
                runner.StartTime.Value,
                stateRun?.DurationInSeconds ?? ((runner.EndTime ?? DateTime.Now) - runner.StartTime.Value).TotalSeconds,
                stateRun?.ErrorDetails ?? runner.ErrorMessage,
                VirtualNestResult.SnapshotResults(runner.ExecutionResults)) with
            {
                ScriptId = runner.ScriptToRun.Id
            };
            InspectionEvidenceChanged();
        }

        /// <summary>
        /// Crea un resultado al final de un intento de cambio de estados.
        /// </summary>
        /// <param name="stepToRun">El paso a ejecutar en el CatHandler.</param>
        /// <param name="enterTestRun">El intento fallido cuando se entró al estado.</param>
        /// <param name="state">El estado deseado.</param>
        /// <returns>Un fallo.</returns>
        private RetryableStepResult CreateFailedStepResultDueToEnterState(Step stepToRun, StepResultTimer timer, TestRun enterTestRun, Script state)
        {
            Log.Error("Could not enter state {StateName} in step '{StepName}', {ErrorDetails}.", state.Name, stepToRun.Name, enterTestRun.ErrorDetails);
            this.TestLogger.AddLogEntry($"Could not enter state {state.Name} in step '{stepToRun.Name}', {enterTestRun.ErrorDetails}.", TestLogMessageSeverity.Failure);

            return RetryableStepResult.CreateFailedAttempt(
                step: stepToRun,
                timer,
                failType: GALMEZA.CommonModels.Tests.StepFailType.SequenceFail,
                $"Could not enter state '{state.Name}', {enterTestRun.ErrorDetails}");
        }

        /// <summary>
        /// Crea un resultado al final de un intento de cambio de estados.
        /// </summary>
        /// <param name="stepToRun">El paso a ejecutar en el CatHandler.</param>
        /// <param name="exitTestRun">El intento exitoso o fallido cuando se sale del estado.</param>
        /// <param name="state">El estado deseado.</param>
        /// <returns>Un fallo.</returns>
        private RetryableStepResult CreateFailedStepResultDueToExitState(Step stepToRun, StepResultTimer timer, TestRun exitTestRun, Script state)
        {
            Log.Error("Could not exit state '{StateName}' in step '{StepName}', {ErrorDetails}.", state.Name, stepToRun.Name, exitTestRun.ErrorDetails);
            this.TestLogger.AddLogEntry($"Could not exit State '{state.Name}' in step '{stepToRun.Name}', {exitTestRun.ErrorDetails}.", TestLogMessageSeverity.Failure);

            return RetryableStepResult.CreateFailedAttempt(
                step: stepToRun,
                timer,
                failType: GALMEZA.CommonModels.Tests.StepFailType.TestFail,
                $"Could not exit state '{state.Name}', {exitTestRun.ErrorDetails}");
        }

        protected override StepNavigationConditions? GetExplicitNavigationConditions(RetryableStepResult runAttempt)
        {
            if (runAttempt is null)
            {
                throw new ArgumentNullException(nameof(runAttempt));
            }

            // Only failed steps with TestFail or SequenceFail override navigation; for passes and
            // other fail types, null is returned.
            bool skipChildren = !runAttempt.Passed && runAttempt.FailType
                is GALMEZA.CommonModels.Tests.StepFailType.TestFail or GALMEZA.CommonModels.Tests.StepFailType.SequenceFail;

            return skipChildren
                ? new StepNavigationConditions()
                {
                    ExplicitMoveToFirstChildren = false // When current step fails, it's children are not part of the nav.
                }
                : null;
        }

        public List<StateRequestResult> GetStateRequestList()
        {
            return this.StateResultManager.GetResultOrderedByDate().ToList();
        }

        protected override void CleanResourcesBeforeRun()
        {
            // Without this reset, a state left over from a previous run could make the first state
            // step skip its enter.
            _stateTraveler.ResetTravel();
            this.StateResultManager.Clear();
            LastExitSequenceInSeconds = null;

            base.CleanResourcesBeforeRun();
        }

        protected override void OnStepRetrying(Step stepToRetry)
        {
            // Enter and exit results requested by the retried step or its descendants are dropped,
            // so the retry records its own.
            StateResultManager.RemoveStepAndDescendantsStateResults(stepToRetry);
            if (_inspectionStateEvidence.Count == 0)
            {
                return;
            }

            // The retried step and its enabled descendants; state evidence requested by any of
            // them is superseded.
            var affectedSteps = stepToRetry.GetFlattenedEnableDescendants().Select(step => step.Id)
                .Append(stepToRetry.Id).ToHashSet();
            // The keys are copied first so that entries can be replaced while looping.
            foreach (var runner in _inspectionStateEvidence.Keys.ToArray())
            {
                var evidence = _inspectionStateEvidence[runner];
                if (affectedSteps.Contains(evidence.RequestingStepId))
                {
                    // Kept with IsEffective set to false, so superseded state runs stay visible
                    // but are marked as replaced.
                    _inspectionStateEvidence[runner] = evidence with { IsEffective = false };
                }
            }
        }

        protected override void OnSequenceEnding(Step lastStep)
        {
            base.OnSequenceEnding(lastStep);

            // A full sequence completes the state lifecycle before reporting.
            if (this.CurrentState is not { } state)
            {
                return;
            }

            var stopwatch = Stopwatch.StartNew();

            // The last state is closed after the base handling of the sequence end.
            TestRun exitRun = this.ExecuteExitSequence(lastStep, state);

            stopwatch.Stop();
            // Added to the total script duration in GetTotalScriptDurationInSeconds.
            LastExitSequenceInSeconds = stopwatch.Elapsed.TotalSeconds;

            // A failed final exit only logs a warning; the traveler keeps the state as current.
            if (!exitRun.Passed)
            {
                Serilog.Log.Warning(
                    "Error leaving state '{StateName}' at the end of the script. Details: {ErrorDetails}",
                    state.Name,
                    exitRun.ErrorDetails);

                this.TestLogger.AddLogEntry($"Error leaving state '{state.Name}' at the end of the script. Details: {exitRun.ErrorDetails}", TestLogMessageSeverity.Warning);
            }
            else
            {
                // After a clean exit there is no current state left to close.
                _stateTraveler.ResetTravel();
            }
        }

        protected override double GetTotalScriptDurationInSeconds(RetryableStepResult firstStepResult)
        {
            double baseDuration = base.GetTotalScriptDurationInSeconds(firstStepResult);
            // Stays null until a final exit has been timed.
            if (!LastExitSequenceInSeconds.HasValue)
            {
                return baseDuration;
            }

            // For example, a base of 120 s plus a final exit of 3.5 s gives 123.5 s.
            return baseDuration + LastExitSequenceInSeconds.Value;
        }

        #endregion
        #endregion
    }

}
