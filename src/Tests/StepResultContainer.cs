/*
 * Stores one StepResult per step id, where a later result for the same step overwrites the earlier
 * one, and returns results by step, by id, or all together.
 */
using System.Collections.Generic;
using System.Linq;
using GALMEZA.Extensions;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Models;
namespace GALMEZA.TestExecutive.Tests
{
    public class StepResultContainer
    {
        private readonly Dictionary<int, StepResult> _stepResultDic;
        public StepResultContainer() 
        {
            _stepResultDic = new Dictionary<int, StepResult>();
        }
        public void Clear()
        {
            _stepResultDic.Clear();
        }
        public void AddOrReplaceResult(StepResult result)
        {
            _stepResultDic.AddOrReplace(result.Step.Id, result);
        }
        public StepResult GetResult(DB.Step step)
        {
            return GetResult(step.Id);
        }
        public StepResult GetResult(int stepId)
        {
            if (_stepResultDic.TryGetValue(stepId, out var result))
                return result;
            // An unknown id gives null rather than throwing, so callers must check the result.
            return null;
        }
        public IEnumerable<StepResult> GetStepResults()
        {
            // ToList copies the values, so the returned sequence is a snapshot that later adds or
            // Clear calls do not change.
            return _stepResultDic.Values.ToList();
        }
    }
}
