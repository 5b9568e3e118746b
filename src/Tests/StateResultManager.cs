/*
 * Collects state request results grouped by the Id of the step that asked for them. Add appends to
 * that step's list and creates the list on first use. Results can be dropped for a step and its
 * enabled descendants, or cleared all at once. Reading returns every stored result sorted by state
 * run start time.
 */
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Tests.Results;
using GALMEZA.TestExecutive.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.Tests
{
    public record StateResultManager
    {
        private readonly Dictionary<int, List<StateRequestResult>> _stateResultsDic;

        public StateResultManager()
        {
            _stateResultsDic = [];
        }

        public void Add(StateRequestResult stateRequestResult)
        {
            if (stateRequestResult == null) { throw new ArgumentNullException(nameof(stateRequestResult)); }
            // The requesting step is required because its Id is the grouping key.
            if (stateRequestResult.RequestingStep == null) { throw new ArgumentException($"Requesting step for state result is null.", nameof(stateRequestResult)); }

            int stepId = stateRequestResult.RequestingStep.Id;

            if (_stateResultsDic.ContainsKey(stepId) == false)
            {
                _stateResultsDic.Add(stepId, new List<StateRequestResult>());
            }

            _stateResultsDic[stepId].Add(stateRequestResult);
        }

        public void RemoveStepAndDescendantsStateResults(Step step)
        {
            if (step == null) { throw new ArgumentNullException(nameof(step)); }

            // Only descendants returned by this utility are cleared; results for other descendants
            // stay.
            List<Step> enabledDescendants = [.. StepUtilities.GetFlattenedEnableDescendants(step)];
            foreach (Step descendant in enabledDescendants)
            {
                _ = _stateResultsDic.Remove(descendant.Id);
            }

            _ = _stateResultsDic.Remove(step.Id);
        }

        public void Clear()
        {
            _stateResultsDic.Clear();
        }

        public IEnumerable<StateRequestResult> GetResultOrderedByDate()
        {
            // The query is lazy, so it reads the dictionary when it is enumerated, not when this
            // method is called.
            return from requestResult in _stateResultsDic.Values.SelectMany(s => s)
                   orderby requestResult.StateRun.StartTime
                   select requestResult;
        }
    }
}
