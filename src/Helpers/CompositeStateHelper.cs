using System;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Helpers
{
    public class CompositeStateHelper
    {
        /// <summary>Holds the current state selected</summary>
        public int StepIndex { get; private set; }

        /// <summary>Number of Composite states</summary>
        public int StatesCount { get; private set; }
        int ListSize { get; set; }

        /// <summary>Object the will take a list of steps and identify if its got a valid format
        /// Composite stats and then return the required number to call Composite for.
        /// </summary>
        /// <param name="stepList"></param>
        public CompositeStateHelper(ICollection<DB.Step> stepList)
        {
            // A null or empty list throws here, so an instance built from a list always has at
            // least one state.
            if (stepList == null)
            {
                throw new NullReferenceException("stepList");
            }
            if (stepList.Count == 0)
            {
                throw new InvalidOperationException("Cannot create a valid Composite state, stepList is empty");
            }

            int stepCount = stepList.Count;

            // An odd step count cannot be split into left/right pairs, so the whole list counts as
            // a single composite state; 5 steps give 1.
            if ((stepCount % 2) != 0)
            {
                StatesCount = 1;
            }
            else
            {
                // Each state covers two steps, so 6 steps give 3 states.
                StatesCount = stepCount / 2;
            }

            // The step count is kept so SetNextStateIndex can tell when moving two steps would run
            // past the end.
            ListSize = stepCount;
            StepIndex = 0;
        }

        /// <summary>Set the StateCount to zero (No acts)</summary>
        public CompositeStateHelper()
        {
            // With zero states and size zero, the first SetNextStateIndex call goes straight to
            // the stop marker.
            StepIndex = 0;
            StatesCount = 0;
            ListSize = 0;
        }

        /// <summary>Method that increments the StateIndex to the next set if there is one.
        /// If not then StateIndex is set to the list size, which lies outside the range of step indexes</summary>
        public void SetNextStateIndex()
        {
            //	Do they have another value to jump to if so do it.
            if (StepIndex + 2 < ListSize)
            {
                //	Jump to the next state
                StepIndex += 2;
            }
            else
            {
                //	Jump outside the range so the caller knows to stop
                StepIndex = ListSize;
            }


        }


    }


}
