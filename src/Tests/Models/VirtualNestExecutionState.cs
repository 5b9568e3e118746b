/*
 * Lists the execution states that a virtual nest can be in.
 */
namespace GALMEZA.TestExecutive.Tests.Models;

public enum VirtualNestExecutionState
{
    Pending,
    Running,
    Completed,
    Aborted
}
