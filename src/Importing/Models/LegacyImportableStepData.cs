/*
 * Base for imported steps that store the child-execution rule as two booleans and turn them into
 * one ChildrenExecuteCondition.
 */
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Importing.Models
{
    public class LegacyImportableStepData
    {
        public bool ExecuteSubsteps { get; set; }
        public bool ExecuteSubstepsCondition { get; set; }

        public ChildrenExecuteCondition ExecChildrenCond
        {
            get
            {
                // The condition flag matters only when ExecuteSubsteps is true. For example,
                // (true, false) gives Fail, and (false, either) gives Always.
                if (ExecuteSubsteps)
                    return ExecuteSubstepsCondition ? ChildrenExecuteCondition.Pass : ChildrenExecuteCondition.Fail;
                else
                    return ChildrenExecuteCondition.Always;
            }
        }
    }
}
