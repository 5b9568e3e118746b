/*
 * Maps each step's Id to the Script state in effect for it, carried forward from the latest
 * earlier step with a non-null State. The constructor fills the map, Fill can rebuild it, and
 * GetImplicitState reads it.
 */
using GALMEZA.TestExecutive.DB;

using System;
using System.Collections.Generic;

namespace GALMEZA.TestExecutive.Tests {
    public class StepStateContainer {
        private readonly Dictionary<int, Script> _implicitStateDic;

        public StepStateContainer(IEnumerable<Step> scriptSteps) {
            _implicitStateDic = new Dictionary<int, Script>();
            Fill(scriptSteps);
        }

        public void Clear() {
            _implicitStateDic.Clear();
        }

        public void Fill(IEnumerable<Step> scriptSteps) {
            if(scriptSteps == null) {
                throw new ArgumentNullException(nameof(scriptSteps));
            }

            Clear();

            // Steps before the first one with a State map to null.
            Script currentState = null;
            foreach(var step in scriptSteps) {
                if(step.State != null) {
                    currentState = step.State;
                }

                // Add throws on a duplicate step Id. For example, states A, null, B map to A, A,
                // B.
                _implicitStateDic.Add(step.Id, currentState);
            }
        }

        public Script GetImplicitState(Step step) {
            if(!_implicitStateDic.ContainsKey(step.Id)) {
                throw new InvalidOperationException($"Could not get state value for step with name '{step.Name}' (ID = {step.Id}).");
            }

            return _implicitStateDic[step.Id];
        }
    }
}
