/*
 * Tracks the current step of a travel that begins at a fixed first step, calling an optional
 * observer after StartTravel, GoTo and FinishTravel. Before StartTravel and after FinishTravel,
 * CurrentStep is null.
 */
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Tests.Navigation
{
    public class StepTravelerModel
    {
        #region Members

        private readonly Action<StepTravelerModel>? _onNewStepReached;

        #endregion

        #region Properties

        public Step CurrentStep { get; private set; } = null!;
        public Step FirstStep { get; }

        #endregion

        #region Constructors

        public StepTravelerModel(Step firstStep, Action<StepTravelerModel>? onNewStepReached = null)
        {
            // FirstStep is fixed at construction, so StartTravel can restart from the same step
            // any number of times.
            FirstStep = firstStep ?? throw new ArgumentNullException(nameof(firstStep));

            _onNewStepReached = onNewStepReached;
        }

        #endregion

        #region Execution Navigation

        public void StartTravel()
        {
            CurrentStep = FirstStep;
            CheckCallback();
        }

        public void GoTo(Step step)
        {
            if (step is null) throw new ArgumentNullException(nameof(step));

            CurrentStep = step;
            CheckCallback();
        }

        public void FinishTravel()
        {
            CurrentStep = null;
            CheckCallback();
        }

        private void CheckCallback()
        {
            // The observer receives this instance after CurrentStep has changed.
            _onNewStepReached?.Invoke(this);
        }

        #endregion
    }
}
