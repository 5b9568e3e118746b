/*
 * Tracks a walk through a tree that begins at a starting node and decides when the walk reaches
 * the stop that an Into, Over or Out jump asks for. The caller reports each node it moves to
 * through UpdateCurrentStop, together with the depth change since the previous node. That change
 * builds up in CurrentLevel: positive means below the start and negative means above it. Once
 * IsValidStop holds, later updates are ignored, so the found node and level stay fixed.
 */
using System;

namespace GALMEZA.TestExecutive.Models
{
    public struct TreeNodeSeparationLevel
    {
        public int Depth { get; private set; }
        public bool IsInside => Depth > 0;
        public bool AtTheSameLevel => Depth == 0;
        public bool IsOutside => Depth < 0;

        public TreeNodeSeparationLevel(int separationLevel = 0)
        {
            Depth = separationLevel;
        }

        /// <summary>
        /// Adds the offset to the depth; for example, depth 1 moved by -2 gives -1, which counts as
        /// outside.
        /// </summary>
        public void Move(TreeNodeSeparationLevel moveLevelChange)
        {
            Depth = Depth + moveLevelChange.Depth;
        }
    }

    public enum TreeNodeJumpType
    {
        Into,
        Over,
        Out,
    }

    public class TreeNodeNavigationLevelSearcher<TNode> where TNode: class
    {
        public TNode StartingNodePoint { get; set; }
        public TNode CurrentNodeStop { get; set; }
        public TreeNodeSeparationLevel CurrentLevel { get; set; }
        public TreeNodeJumpType TargetJumpType { get; set; }

        public TreeNodeNavigationLevelSearcher(TNode source, TreeNodeJumpType moveType)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (!Enum.IsDefined(typeof(TreeNodeJumpType), moveType))
            {
                throw new ArgumentOutOfRangeException($"Unknown step move type '{moveType}'.");
            }

            StartingNodePoint = CurrentNodeStop = source;
            TargetJumpType = moveType;
        }

        public void UpdateCurrentStop(TNode newCurrentNode, TreeNodeSeparationLevel separationOffset)
        {
            // Checked before moving, so that once a stop is found, further calls leave the node
            // and the level unchanged.
            if (IsValidStop()) { return; }
            // CurrentLevel is a struct property, so it is copied, moved and written back; calling
            // Move on the property itself would only change a temporary copy.
            var level = CurrentLevel;
            level.Move(separationOffset);
            CurrentLevel = level;
            CurrentNodeStop = newCurrentNode ?? throw new ArgumentNullException(nameof(newCurrentNode));
        }

        public bool IsValidStop()
        {
            // Into stops at the first node reached other than the start. Over stops once back at the
            // start depth on a different node, or above it. Out stops only above the start depth.
            return TargetJumpType switch
            {
                TreeNodeJumpType.Into => !StartingNodePoint.Equals(CurrentNodeStop),
                TreeNodeJumpType.Over => (CurrentLevel.AtTheSameLevel && !StartingNodePoint.Equals(CurrentNodeStop)) || CurrentLevel.IsOutside,
                TreeNodeJumpType.Out => CurrentLevel.IsOutside,
                _ => throw new NotImplementedException($"Unknown step move type '{TargetJumpType}'."),
            };
        }
    }
}
