using GALMEZA.TestExecutive.Core;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Tests;
using GALMEZA.TestExecutive.Tests.Interfaces;
using GALMEZA.TestExecutive.Tests.Models;
using GALMEZA.TestExecutive.Tests.Results;
using Step = GALMEZA.TestExecutive.DB.Step;

namespace GALMEZA.TestExecutive.Interfaces.Tests;

/// <summary>
/// Represents a method runner.
/// </summary>
public interface ITestManager : ITestMethodsResources, ITestScriptStatusReporter, IStepSequenceDebugger, ITestStatusContainer
{
    /// <summary>
    /// Gets a value indicating whether this instance is busy.
    /// </summary>
    bool IsBusy { get; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is synchonised or standalone.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [in synchronized run]; otherwise, <c>false</c>.
    /// </value>
    bool InSyncronizedRun { get; }

    /// <summary>
    /// Gets the progress completion percentage.
    /// </summary>
    /// <value>
    /// The progress.
    /// </value>
    double Progress { get; }

    /// <summary>
    /// Gets the test runner context.
    /// </summary>
    ITEDatabaseService Context { get; }

    /// <summary>
    /// Gets the runner status.
    /// </summary>
    ScriptRunnerStatus Status { get; }

    /// <summary>
    /// Gets a collection of results of the last run of step states.
    /// </summary>
    ICollection<StateRequestResult> LastStateRuns { get; }

    /// <summary>
    /// Gets a collection of results of the last run of step steps.
    /// </summary>
    ICollection<TreeStepNodeMove> LastStepMoves { get; }

    /// <summary>
    /// Gets the test method providers.
    /// </summary>
    IEnumerable<ITestMethods> RegisteredTestMethods { get; }

    /// <summary>
    /// Gets the script to run.
    /// </summary>
    Script? ScriptToRun { get; }

    /// <summary>
    /// Gets the step to run which is always the root of the script.
    /// </summary>
    Step? StepToRun { get; }

    /// <summary>
    /// Gets the hierarchical tree off all the tree nodes.
    /// </summary>
    IEnumerable<Step> StepTree { get; }

    /// <summary>
    /// Gets the first step to have failed.
    /// </summary>
    StepResult? FirstFailedStep { get; }

    /// <summary>
    /// Gets the last step to have failed.
    /// </summary>
    StepResult? LastFailedStep { get; }

    /// <summary>
    /// Gets or sets the last test run.
    /// </summary>
    TestRun? LastRun { get; set; }

    /// <summary>
    /// Adds or replaces a service used by this manager.
    /// </summary>
    /// <typeparam name="TService">The service type.</typeparam>
    /// <param name="service">The service instance.</param>
    void AddOrReplaceService<TService>(TService service) where TService : class;

    /// <summary>
    /// Cancels current execution or sync run.
    /// </summary>
    void Cancel();

    /// <summary>
    /// Cancels current execution or sync run.
    /// </summary>
    void CancelBlocking();

    /// <summary>
    /// Clears test run breakpoint data.
    /// </summary>
    void CleanBreakpointData();

    /// <summary>
    /// Clears test run data.
    /// </summary>
    void CleanRunData();

    /// <summary>
    /// Evaluates debug/skip status of a step.
    /// </summary>
    void DebugScript();

    /// <summary>
    /// Kept for older packages. New code registers an IExplicitTestMethods package through
    /// RegisterTestMethods.
    /// </summary>
    [Obsolete("Use RegisterTestMethods with an IExplicitTestMethods package.")]
    void RegisterTestMethodPackage(ITestMethodPackage descriptor);

    /// <summary>
    /// Loads the script.
    /// </summary>
    /// <param name="scriptId">The script id.</param>
    /// <param name="keepBreakpointData">Specifies whether to keep current breakpoint data.</param>
    /// <param name="keepIsExpandedData">Specifies whether to keep current tree hierarchy data.</param>
    void LoadScript(int scriptId, bool keepBreakpointData = true, bool keepIsExpandedData = true);

    /// <summary>
    /// Reloads currently selected scrpt.
    /// </summary>
    /// <param name="keepBreakpointData">Specifies whether to keep current breakpoint data or start fresh.</param>
    /// <param name="keepIsExpandedData">Specifies whether to keep current tree hierarchy data or start froim scratch.</param>
    void ReloadScript(bool keepBreakpointData = true, bool keepIsExpandedData = true);

    /// <summary>
    /// Requests sync. run from the test handler.
    /// </summary>
    /// <param name="synchronizationManager">The test synchronization manager.</param>
    /// <returns>True if the syhncroniztion was confirmed, false if rejected.</returns>
    bool StartSyncRun(IRunnerSynchronizationManager synchronizationManager);

    /// <summary>
    /// Starts syncronized test to batch runner.
    /// </summary>
    /// <returns>True if successfull.</returns>
    bool StartOrContinueRun();

    /// <summary>
    /// Registers an explicit method package used by this manager.
    /// </summary>
    /// <param name="methods">The method package.</param>
    void RegisterTestMethods(IExplicitTestMethods methods)
        => throw new NotSupportedException("This manager does not support explicit method registration.");

    /// <summary>
    /// Loads the script.
    /// </summary>
    /// <param name="script">The script.</param>
    /// <param name="keepBreakpointData">Specifies whether to keep current breakpoint data.</param>
    /// <param name="keepIsExpandedData">Specifies whether to keep current tree hierarchy data.</param>
    void LoadScript(Script script, bool keepBreakpointData = true, bool keepIsExpandedData = true)
    {
        // The default loads by Id, so only the persisted state of the script is loaded. Note that
        // here breakpoint and expansion data are kept by default, whereas
        // ITestManagerService.LoadScript discards them by default.
        ArgumentNullException.ThrowIfNull(script);
        LoadScript(script.Id, keepBreakpointData, keepIsExpandedData);
    }
}
