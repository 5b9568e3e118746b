/*
 * Tracks which script is the current state and whether that state is flagged as inconsistent,
 * notifying an optional observer after each change. GoTo and ResetTravel invoke the callback on
 * every call, while SetInconsistency invokes it only when the flag actually changes.
 */
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Tests.Navigation
{
    public class StateTravelerModel
    {
        #region Members

        private readonly Action<StateTravelerModel>? _onNewStateReached;

        #endregion

        #region Properties

        public Script? CurrentState { get; private set; }
        public bool HasInconsistentState { get; private set; }

        #endregion

        #region Constructors

        public StateTravelerModel(Action<StateTravelerModel>? onNewStateReached = null)
        {
            _onNewStateReached = onNewStateReached;
        }

        #endregion

        #region Execution Navigation

        public void SetInconsistency(bool hasInconsistency)
        {
            // Returning early on an unchanged value means repeated calls with the same flag raise
            // no callback.
            if (HasInconsistentState.Equals(hasInconsistency)) return;

            HasInconsistentState = hasInconsistency;
            CheckCallback();
        }

        public void GoTo(Script newState)
        {
            if (newState is null) throw new ArgumentNullException(nameof(newState));

            CurrentState = newState;
            CheckCallback();
        }

        public void ResetTravel()
        {
            CurrentState = null;
            HasInconsistentState = false;
            CheckCallback();
        }

        private void CheckCallback()
        {
            // The observer receives this instance after the properties are updated, so it reads
            // the new values.
            _onNewStateReached?.Invoke(this);
        }

        #endregion
    }
}
