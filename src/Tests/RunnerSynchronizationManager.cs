namespace GALMEZA.TestExecutive.Tests;

/// <summary>
/// Lets a station wait until every runner of a synchronized start has signalled its end.
/// </summary>
public class RunnerSynchronizationManager : IRunnerSynchronizationManager
{
    private CountdownEvent _countdown = new(0);

    /// <summary>
    /// Starts a new synchronization that waits for the given number of signals.
    /// </summary>
    public void StartNewSynchronization(int count)
    {
        _countdown = new CountdownEvent(count);
    }

    /// <summary>
    /// Signals that one runner has finished.
    /// </summary>
    public void Signal() => _countdown.Signal();

    /// <summary>
    /// Blocks until every expected runner has signalled.
    /// </summary>
    public void Wait() => _countdown.Wait();
}
