/*
 * Lists the panel diagnostic phases with explicit values zero through three.
 */
namespace GALMEZA.TestExecutive.Tests.Models;

internal enum PanelDiagnosticPhase
{
    Execution = 0,
    Setup = 1,
    Teardown = 2,
    Unit = 3
}
