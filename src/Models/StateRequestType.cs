/*
 * Names the two kinds of state request: entering or exiting a state.
 */
namespace GALMEZA.TestExecutive.Models;

public enum StateRequestType
{
    Enter,
    Exit
}
