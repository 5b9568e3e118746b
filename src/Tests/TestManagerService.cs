using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Interfaces.Tests;
using GALMEZA.CommonModels.Models;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Interfaces.Tests;
using Serilog;
using Script = GALMEZA.TestExecutive.DB.Script;

namespace GALMEZA.TestExecutive.Tests;

/// <summary>
/// The station: one test manager per nest, the nests' status and serials, the loaded script, and the test
/// notifications called around the synchronized runs of the nests.
/// </summary>
public class TestManagerService : ITestManagerService
{
    private readonly List<TestManager> _testManagers;
    private readonly List<ITestNotification> _notifications = new();

    /// <summary>
    /// Creates a station with a test manager per nest.
    /// </summary>
    /// <param name="nestCount">The number of nests.</param>
    /// <param name="createContextManager">Creates, for each nest, the manager of the database context its
    /// scripts are loaded from: the nests run on their own threads, so each has its own.</param>
    public TestManagerService(int nestCount, Func<ITEContextManager> createContextManager)
    {
        if (nestCount < 1)
            throw new ArgumentOutOfRangeException(nameof(nestCount), "A station has one nest at least.");
        _testManagers = Enumerable.Range(0, nestCount).Select(nest => new TestManager(nest, createContextManager())).ToList();
    }

    /// <inheritdoc/>
    public string GlobalStatus { get; set; }

    /// <inheritdoc/>
    public IEnumerable<ITestManager> TestManagers => _testManagers;

    /// <inheritdoc/>
    public int NestCount => _testManagers.Count;

    /// <inheritdoc/>
    public string GetSerialCode(int nestIndex) => _testManagers[nestIndex].SerialCode;

    /// <inheritdoc/>
    public string GetSingleNestStatus(int nest) => _testManagers[nest].NestStatus;

    /// <inheritdoc/>
    public string GetAllNestStatus() => GlobalStatus;

    /// <inheritdoc/>
    public void SetSingleNestStatus(int nest, string status) => _testManagers[nest].NestStatus = status;

    /// <inheritdoc/>
    public void SetSingleNestSerialCode(int nest, string serialCode) => _testManagers[nest].SerialCode = serialCode;

    /// <inheritdoc/>
    public void SetAllNestStatus(string status)
    {
        GlobalStatus = status;
        _testManagers.ForEach(manager => manager.NestStatus = status);
    }

    /// <inheritdoc/>
    public bool LoadScript(int scriptId, bool keepBreakpointData = false, bool keepIsExpandedData = false)
    {
        try
        {
            _testManagers.ForEach(manager => manager.LoadScript(scriptId, keepBreakpointData, keepIsExpandedData));
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Script {ScriptId} could not be loaded on the station.", scriptId);
            return false;
        }
    }

    /// <inheritdoc/>
    public Task<bool> LoadScriptAsync(int scriptId, bool keepBreakpointData = false, bool keepIsExpandedData = false)
    {
        return Task.Run(() => LoadScript(scriptId, keepBreakpointData, keepIsExpandedData));
    }

    /// <inheritdoc/>
    public ITEModelDataProvider GetModelProvider() => _testManagers[0].ModelProvider;

    /// <inheritdoc/>
    public void AddNotification(ITestNotification notification)
    {
        ArgumentNullException.ThrowIfNull(notification);
        _notifications.Add(notification);
    }

    /// <inheritdoc/>
    public bool RemoveNotification(ITestNotification notification) => _notifications.Remove(notification);

    /// <inheritdoc/>
    public TTestNotification? GetNotification<TTestNotification>() where TTestNotification : class, ITestNotification
    {
        return _notifications.OfType<TTestNotification>().FirstOrDefault();
    }

    /// <summary>
    /// Runs the loaded script on every nest together. The notifications may cancel the start of all nests or
    /// of one nest, whose status then shows why; one nest runs alone, several run synchronized.
    /// </summary>
    /// <returns>True if every nest ran and passed.</returns>
    public async Task<bool> RunAllNestsAsync()
    {
        var allNestsStart = new TestCancelEventArgs();
        foreach (var notification in _notifications)
        {
            await notification.OnAllNestsStarting(allNestsStart);
            if (allNestsStart.Cancel)
            {
                SetAllNestStatus(allNestsStart.Reason);
                return false;
            }
        }

        var startingManagers = new List<TestManager>();
        foreach (var manager in _testManagers)
        {
            if (await CanNestStartAsync(manager.Nest))
                startingManagers.Add(manager);
        }

        RunManagers(startingManagers);
        foreach (var manager in startingManagers)
        {
            var passed = manager.LastRun?.Passed == true;
            foreach (var notification in _notifications)
                await notification.OnNestFinished(manager.Nest, passed);
        }

        var globalResult = startingManagers.Count == NestCount && startingManagers.All(manager => manager.LastRun?.Passed == true);
        foreach (var notification in _notifications)
            await notification.OnAllNestsFinished(globalResult);
        return globalResult;
    }

    private async Task<bool> CanNestStartAsync(int nest)
    {
        var nestStart = new TestCancelEventArgs();
        foreach (var notification in _notifications)
        {
            await notification.OnNestStarting(nest, nestStart);
            if (nestStart.Cancel)
            {
                Log.Information("Nest {Nest} start cancelled: {Reason}", nest, nestStart.Reason);
                SetSingleNestStatus(nest, nestStart.Reason);
                return false;
            }
        }

        return true;
    }

    private static void RunManagers(List<TestManager> managers)
    {
        if (managers.Count == 1)
        {
            managers[0].StartOrContinueRun();
            return;
        }

        var synchronization = new RunnerSynchronizationManager();
        synchronization.StartNewSynchronization(managers.Count);
        var runs = managers.Select(manager => Task.Run(() => manager.StartSyncRun(synchronization))).ToArray();
        synchronization.Wait();
        Task.WaitAll(runs);
    }
}
