/*
 * Specializes the generic level searcher for Step nodes and passes the start node and jump type
 * straight to it.
 */
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Models
{
    public class StepNavigationLevelSearcher : TreeNodeNavigationLevelSearcher<Step>
    {
        public StepNavigationLevelSearcher(Step source, TreeNodeJumpType moveType) : base(source, moveType)
        {
        }
    }
}
