/*
 * Declares runner synchronization driven by a count, a signal and a wait.
 */
namespace GALMEZA.TestExecutive.Tests;

public interface IRunnerSynchronizationManager
{
    void StartNewSynchronization(int count);
    void Signal();
    void Wait();
}
