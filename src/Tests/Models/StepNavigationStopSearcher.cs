/*
 * Tracks a walk through a step tree from a starting step and decides, by the jump type, when the
 * walk has reached its stop. The caller feeds each tree move to UpdateCurrentStop and reads
 * HasValidStop and CurrentNodeStop. Each move advances the level and the current stop unless a
 * stop is already valid.
 */
using GALMEZA.CommonModels.Enums;
using GALMEZA.CommonModels.Tree;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Models;
using System;

namespace GALMEZA.TestExecutive.Tests.Models
{
    public class StepNavigationStopSearcher
    {
        public Step StartingNodePoint { get; private set; }
        public Step CurrentNodeStop { get; private set; }
        public TreeNodeLevelChange CurrentLevel { get; private set; }
        public TreeNodeJumpType JumpTypeTarget { get; private set; }
        /// <summary>
        /// Both the starting point and the current stop begin at source, and the level starts from
        /// a new value.
        /// </summary>
        public StepNavigationStopSearcher(Step source, TreeNodeJumpType nodeJumpType)
        {
            if(source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (!Enum.IsDefined(typeof(TreeNodeJumpType), nodeJumpType))
            {
                throw new ArgumentOutOfRangeException($"Unknown step move type '{nodeJumpType}'.");
            }

            this.CurrentNodeStop = StartingNodePoint = source;
            JumpTypeTarget = nodeJumpType;
            CurrentLevel = new TreeNodeLevelChange();
        }
        public void UpdateCurrentStop(TreeStepNodeMove nodeChange)
        {
            if (nodeChange == null)
            {
                throw new ArgumentNullException("nodeChange");
            }
            // Once a stop is valid, further moves are ignored so CurrentNodeStop stays on the step
            // found; StepsCounter is valid at once, so its stop stays at the source.
            if (HasValidStop())
            {
                return;
            }
            // Finishing takes the move's source as the stop and switches to NoSpecialBehaviour,
            // for which HasValidStop is false, so later moves still apply.
            if (nodeChange.MoveType == StepTreeNodeChangeType.NavigationFinished)
            {
                CurrentNodeStop = nodeChange.Source;
                JumpTypeTarget = TreeNodeJumpType.NoSpecialBehaviour;
                return;
            }
            // The level is moved on a copy that is stored back, so the move holds whether the
            // level is a struct or a class.
            var level = CurrentLevel;
            level.Move(nodeChange.LevelChange);
            CurrentLevel = level;
            CurrentNodeStop = nodeChange.Destination;
        }
        public bool HasValidStop()
        {
            switch (JumpTypeTarget)
            {
                case TreeNodeJumpType.NoSpecialBehaviour: return false;
                case TreeNodeJumpType.StepsCounter: return true;
                // && binds before ||, so being outside is enough on its own; at the same level the
                // stop must differ from the start.
                case TreeNodeJumpType.SwitchSibling: return CurrentLevel.AtTheSameLevel && !StartingNodePoint.Equals(CurrentNodeStop) || CurrentLevel.IsOutside;
                case TreeNodeJumpType.SwitchLevelsToParent: return CurrentLevel.IsOutside;
                // Also reached for defined jump types that the constructor accepts but that have
                // no case here.
                default: throw new NotImplementedException($"Unknown step move type '{JumpTypeTarget}'.");
            }
        }
    }
}
