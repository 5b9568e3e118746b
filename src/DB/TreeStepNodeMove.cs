using GALMEZA.CommonModels.Enums;
using GALMEZA.TestExecutive.Models;

namespace GALMEZA.TestExecutive.DB;

/// <summary>
/// One move of a run from a step to the next one reached, with the change of tree level between them.
/// </summary>
/// <param name="MoveType">The kind of move.</param>
/// <param name="Source">The step the run left.</param>
/// <param name="Destination">The step reached, or null when the run ended.</param>
/// <param name="LevelChange">Levels down (positive) or up (negative) from the source to the destination.</param>
public sealed record TreeStepNodeMove(
    StepTreeNodeChangeType MoveType,
    Step Source,
    Step Destination,
    TreeNodeSeparationLevel LevelChange);
