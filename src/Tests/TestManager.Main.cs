using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using GALMEZA.CommonModels.Enums;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Tests;
using GALMEZA.MVVM;
using GALMEZA.TestExecutive.Core.Barcode;
using GALMEZA.TestExecutive.Core.Enums;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models;
using GALMEZA.TestExecutive.Core.Services;
using GALMEZA.TestExecutive.Core.Variable;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Interfaces;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Interfaces.Tests;
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Tests.Enums;
using GALMEZA.TestExecutive.Tests.Interfaces;
using GALMEZA.TestExecutive.Tests.Models;
using GALMEZA.TestExecutive.Tests.Navigation;
using GALMEZA.TestExecutive.Tests.Results;

namespace GALMEZA.TestExecutive.Tests;

/// <summary>
/// The runner of one nest: loads a script, holds the method packages, runs and debugs the script for the
/// nest's unit, or a panel of units in virtual nests, and keeps the results of the last run.
/// </summary>
public partial class TestManager : BindableBase, ITestManager, ITestMethodsResources, ITestScriptStatusReporter,
    IStepSequenceDebugger, ITestStatusContainer, IPanelExecutionManager, IPanelTestManager
{
    /// <summary>
    /// The portion of a plan that runs the whole script on one nest.
    /// </summary>
    public const string FullScriptPortion = "Full";

    private const string SetupFailed = "Panel setup failed.";
    private const string TeardownFailed = "Panel teardown failed.";
    private const string PanelCancelled = "Panel execution was cancelled.";
    private const string DependencyFailed = "A prerequisite portion of the unit did not pass.";
    private const double MillisecondsPerSecond = 1000d;

    private readonly object _runGate = new();
    private readonly object _panelExecutionGate = new();
    private readonly object _inspectionLock = new();
    private readonly ManualResetEventSlim _panelResume = new(true);
    private readonly List<Func<IExplicitTestMethods>> _methodFactories = [];
    private readonly Stopwatch _cycleTimer = new();

    private TestScriptRunner? _activeTestRunner;
    private TaskCompletionSource? _runStopped;
    private Step? _lastReachedStep;
    private List<TreeStepNodeMove> _stepMoves = [];
    private IRunnerSynchronizationManager? _activeSyncManager;
    private CancellationTokenSource? _cancellationTokenSource;
    private int? _databaseScriptId;
    private Script? _inMemorySource;
    private bool _launchPrepared;

    private string[]? _automaticSerials;
    private bool _automaticDebugExecution;
    private PanelExecutionPlan? _automaticPlan;
    private bool _bindingVirtualNestResources;
    private PanelContext? _panel;
    private PanelResult? _lastPanelResult;
    private PanelExecutionPlan? _panelPlan;
    private PanelExecutionCoordinator? _panelCoordinator;
    private Script? _panelScript;
    private bool _panelExecuting;
    private TaskCompletionSource? _panelStopped;
    private IReadOnlyDictionary<string, IReadOnlyList<VirtualNestContext>>? _panelGroupMembers;

    private readonly Dictionary<int, bool> _selectedBreakpoints = [];
    private HashSet<int> _selectedWorkerStepIds = [];
    private BlockingCollection<ScriptOperation>? _selectedDebugCommands;
    private TestScriptRunner? _selectedDebugRunner;

    private SynchronizationContext? _inspectionContext;
    private PanelContext? _inspectionPanel;
    private VirtualNestContext? _selectedVirtualNest;
    private Script? _inspectionScript;
    private Script? _inspectionUnitScript;
    private Dictionary<int, Step>? _inspectionSteps;
    private Dictionary<int, Step>? _inspectionUnitSteps;
    private Dictionary<(int ScriptId, int StepId), Step>? _inspectionExpansionSources;
    private List<StepResult>? _inspectionResults;
    private readonly ObservableCollection<Step> _inspectionRoots = [];
    private readonly Dictionary<VirtualNestContext, IReadOnlyList<VirtualNestStepResult>> _inspectionSnapshots = [];
    private readonly Dictionary<object, IReadOnlyList<VirtualNestStepResult>> _sharedInspectionSnapshots = [];
    private readonly Dictionary<TestScriptRunner, InspectionStateOccurrence[]> _inspectionStates = [];
    private readonly Dictionary<TestScriptRunner, VirtualNestContext?> _inspectionOwners = [];
    private readonly Dictionary<object, InspectionStatePresentation> _inspectionStateRows = [];
    private readonly Dictionary<VirtualNestStepResult, StepResult> _sharedInspectionRows = [];

    private bool _isBusy;
    private double _progress;
    private ScriptRunnerStatus _status;
    private string _nestStatus;
    private string _serialCode;
    private Script? _scriptToRun;
    private IEnumerable<Step> _stepTree = [];
    private TestRun? _lastRun;
    private ICollection<StateRequestResult> _lastStateRuns = [];
    private StepResult? _firstFailedStep;
    private StepResult? _lastFailedStep;
    private double _cycleTimeInSeconds;

    /// <summary>
    /// Creates the runner of a nest.
    /// </summary>
    /// <param name="nest">The nest index.</param>
    /// <param name="contextManager">Hands out the database context scripts are loaded from.</param>
    /// <param name="serviceManager">The services the station offers to test methods; null starts with none.</param>
    /// <param name="testLogger">The logger of the nest's runs; null logs nothing.</param>
    public TestManager(
        int nest,
        ITEContextManager contextManager,
        ITestServiceManager? serviceManager = null,
        ITestLogger? testLogger = null)
    {
        Nest = nest;
        ContextManager = contextManager ?? throw new ArgumentNullException(nameof(contextManager));
        ModelProvider = new TEModelDataProvider(contextManager);
        ServiceManager = serviceManager ?? new TestServiceManager();
        TestLogger = testLogger ?? new TestLogger();
        TestMethodCatalog = new TestMethodSetContainer();
    }

    /// <summary>
    /// Raised when a run of the nest starts.
    /// </summary>
    public event Action<ITestManager>? EventSequenceStart;

    /// <summary>
    /// Raised when a run of the nest ends.
    /// </summary>
    public event Action<ITestManager>? EventSequenceEnd;

    /// <summary>
    /// Raised once per panel execution, by the nest whose result completes it, when it completed normally.
    /// </summary>
    public event Action<ResolvedPanelScan, PanelExecutionResult>? PanelTestFinished;

    #region Resources

    /// <inheritdoc/>
    public int Nest { get; }

    /// <summary>
    /// Gets or sets the serial code of the unit on the nest.
    /// </summary>
    public string SerialCode
    {
        get => _serialCode;
        set => SetProperty(ref _serialCode, value);
    }

    /// <summary>
    /// Gets null: the manager is a physical nest.
    /// </summary>
    public int? VirtualNestIndex => null;

    /// <inheritdoc/>
    public ITestVariableManager VariableManager { get; } = new TestVariableManager();

    /// <summary>
    /// Gets the nest's own variables: a single nest is its own panel.
    /// </summary>
    public ITestVariableManager PanelVariableManager => VariableManager;

    /// <inheritdoc/>
    public ITestServiceManager ServiceManager { get; }

    /// <summary>
    /// Gets the provider of the loaded script's model parameters.
    /// </summary>
    public TEModelDataProvider ModelProvider { get; }

    ITEModelDataProvider ITestMethodsResources.ModelProvider => ModelProvider;

    /// <inheritdoc/>
    public ITestLogger TestLogger { get; }

    /// <summary>
    /// Gets this manager, which holds the status of its runs.
    /// </summary>
    public ITestStatusContainer TestStatusContainer => this;

    /// <summary>
    /// Gets the token of the current run, or none.
    /// </summary>
    public CancellationToken CancellationToken => _cancellationTokenSource?.Token ?? CancellationToken.None;

    /// <summary>
    /// Gets the manager of the database contexts scripts are loaded from.
    /// </summary>
    public ITEContextManager ContextManager { get; }

    /// <inheritdoc/>
    public ITEDatabaseService Context => ContextManager.Context;

    /// <summary>
    /// Gets the catalog of the registered method packages.
    /// </summary>
    public TestMethodSetContainer TestMethodCatalog { get; }

    /// <inheritdoc/>
    public IEnumerable<ITestMethods> RegisteredTestMethods => TestMethodCatalog.RegisteredTestMethods;

    /// <inheritdoc/>
    public void AddOrReplaceService<TService>(TService service) where TService : class
    {
        ServiceManager.AddOrReplaceService(service);
    }

    /// <inheritdoc/>
    public void RegisterTestMethods(IExplicitTestMethods methods)
    {
        ArgumentNullException.ThrowIfNull(methods);
        EnsureIdle();
        TestMethodCatalog.RegisterTestMethods(methods);
        methods.LoadProperties(this);
    }

    /// <inheritdoc/>
    [Obsolete("Use RegisterTestMethods with an IExplicitTestMethods package.")]
    public void RegisterTestMethodPackage(ITestMethodPackage descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);
        EnsureIdle();
        TestMethodCatalog.AddTestMethods(descriptor);
        descriptor.LoadProperties(this);
    }

    /// <summary>
    /// Registers a factory of method packages for panel plans; each panel runner gets its own packages.
    /// </summary>
    /// <param name="factory">Creates a new package on each call.</param>
    public void RegisterTestMethodsFactory(Func<IExplicitTestMethods> factory)
    {
        ArgumentNullException.ThrowIfNull(factory);
        EnsurePanelOwnershipAvailable();
        _methodFactories.Add(factory);
    }

    #endregion

    #region Status

    /// <inheritdoc/>
    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    /// <inheritdoc/>
    public bool InSyncronizedRun => _activeSyncManager != null;

    /// <inheritdoc/>
    public double Progress
    {
        get => _progress;
        private set => SetProperty(ref _progress, value);
    }

    /// <inheritdoc/>
    public ScriptRunnerStatus Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    /// <summary>
    /// Gets or sets the text shown as the nest's status.
    /// </summary>
    public string NestStatus
    {
        get => _nestStatus;
        set => SetProperty(ref _nestStatus, value);
    }

    /// <summary>
    /// Gets the duration of the last cycle, or of the current one so far when it was stopped.
    /// </summary>
    public double CycleTimeInSeconds
    {
        get => _cycleTimeInSeconds;
        private set => SetProperty(ref _cycleTimeInSeconds, value);
    }

    /// <inheritdoc/>
    public void SetStatusAndProgress(ScriptRunnerStatus status, double progress)
    {
        Status = status;
        Progress = progress;
    }

    /// <inheritdoc/>
    public void SetStatus(ScriptRunnerStatus status)
    {
        Status = status;
    }

    /// <inheritdoc/>
    public void SetProgress(double progress)
    {
        Progress = progress;
    }

    private void InitializeCycleTimer()
    {
        _cycleTimer.Reset();
        CycleTimeInSeconds = 0;
    }

    private void StartCycleTimer()
    {
        _cycleTimer.Start();
    }

    /// <summary>
    /// A measured elapsed time replaces the timer's own.
    /// </summary>
    private void StopCycleTimer(double? elapsedSeconds)
    {
        _cycleTimer.Stop();
        CycleTimeInSeconds = elapsedSeconds ?? _cycleTimer.Elapsed.TotalSeconds;
    }

    #endregion

    #region Script

    /// <inheritdoc/>
    public Script? ScriptToRun
    {
        get => _scriptToRun;
        private set
        {
            SetProperty(ref _scriptToRun, value);
            RaisePropertyChanged(nameof(StepToRun));
        }
    }

    /// <inheritdoc/>
    public Step? StepToRun => ScriptToRun?.GetRootStep();

    /// <inheritdoc/>
    public IEnumerable<Step> StepTree
    {
        get => _stepTree;
        private set
        {
            SetProperty(ref _stepTree, value);
            RaisePropertyChanged(nameof(InspectionStepTree));
        }
    }

    /// <inheritdoc/>
    public void LoadScript(int scriptId, bool keepBreakpointData = true, bool keepIsExpandedData = true)
    {
        EnsureIdle();
        // Breakpoints and expansion carry over only from the same script.
        var current = ScriptToRun?.Id == scriptId ? ScriptToRun : null;
        var expansion = current is not null && (keepIsExpandedData || ScriptHasBreakpoint(current))
            ? CaptureExpansion(current)
            : null;
        HashSet<int> breakpoints = current is not null && keepBreakpointData ? GetBreakpointStepIdSet(current) : [];
        CleanRunData();
        var script = LoadScriptFromDb(Context, scriptId, breakpoints);
        ModelProvider.SetCurrentModel(script);
        RestoreExpansion(script, expansion);
        ApplyLoadedScript(script, scriptId);
        Serilog.Log.Information("Script {ScriptName} loaded on nest {Nest}", script.Name, Nest);
    }

    /// <summary>
    /// Loads a script held in memory: each run works on a copy of it.
    /// </summary>
    /// <param name="script">The script.</param>
    /// <param name="keepBreakpointData">Specifies whether to keep current breakpoint data.</param>
    /// <param name="keepIsExpandedData">Specifies whether to keep current tree hierarchy data.</param>
    public void LoadScript(Script script, bool keepBreakpointData = true, bool keepIsExpandedData = true)
    {
        ArgumentNullException.ThrowIfNull(script);
        EnsureIdle();
        _databaseScriptId = null;
        _inMemorySource = script;
        RefreshLaunchSource(keepBreakpointData, keepIsExpandedData);
    }

    /// <inheritdoc/>
    public void ReloadScript(bool keepBreakpointData = true, bool keepIsExpandedData = true)
    {
        EnsureIdle();
        RefreshLaunchSource(keepBreakpointData, keepIsExpandedData);
    }

    private static Script LoadScriptFromDb(ITEDatabaseService context, int scriptId, HashSet<int> breakpoints)
    {
        var script = context.Find<Script>(scriptId)
            ?? throw new ArgumentException($"Script with id {scriptId} does not exist.", nameof(scriptId));
        context.LoadAllScriptCurrentData(script);
        FillScriptBreakpoints(script, breakpoints);
        return script;
    }

    private void ApplyLoadedScript(Script script, int scriptId)
    {
        var root = script.GetRootStep() ?? throw new InvalidOperationException("The script is missing its root step.");
        _databaseScriptId = scriptId;
        _inMemorySource = null;
        ScriptToRun = script;
        StepTree = [root];
        root.IsExpanded = true;
    }

    private static void FillScriptBreakpoints(Script script, HashSet<int> breakpoints)
    {
        foreach (var step in script.Steps)
        {
            step.HasBreakpoint = breakpoints.Contains(step.Id);
        }
    }

    private static HashSet<int> GetBreakpointStepIdSet(Script? script) =>
        script?.Steps.Where(step => step.HasBreakpoint).Select(step => step.Id).ToHashSet() ?? [];

    private static bool ScriptHasBreakpoint(Script? script) =>
        script?.Steps.Any(step => step.HasBreakpoint) == true;

    /// <summary>
    /// The steps of the script and of every state it reaches, each script and step id once.
    /// </summary>
    private static IEnumerable<Step> ExpansionSteps(Script? script)
    {
        if (script is null)
        {
            yield break;
        }

        HashSet<Script> scripts = [];
        HashSet<(int, int)> keys = [];
        Stack<Script> pending = new([script]);
        while (pending.TryPop(out var current))
        {
            if (!scripts.Add(current))
            {
                continue;
            }

            foreach (var step in current.Steps)
            {
                if (keys.Add((step.Script?.Id ?? step.ScriptId, step.Id)))
                {
                    yield return step;
                }

                if (step.State is Script state)
                {
                    pending.Push(state);
                }
            }
        }
    }

    private static int ExpansionDepth(Step step)
    {
        var depth = 0;
        for (var parent = step.Parent; parent is not null; parent = parent.Parent)
        {
            depth++;
        }

        return depth;
    }

    /// <summary>
    /// Every enabled step below the root, and in the states it enters, must call a method the packages
    /// register.
    /// </summary>
    private void ValidateAutomaticBindings(Step step, HashSet<Script> states, TestMethodSetContainer? methods)
    {
        if (!step.IsEnabled)
        {
            return;
        }

        methods ??= TestMethodCatalog;
        if (!string.IsNullOrWhiteSpace(step.Method?.Name) && !methods.TryGetRunnableTestMethod(step.Method.Name, out _))
        {
            throw new InvalidOperationException(
                $"Method <{step.Method.Name}> of step '{step.Name}' is not registered by any method package.");
        }

        if (step.State is Script state && states.Add(state))
        {
            ValidateAutomaticBindings(state.GetRootStep(), states, methods);
        }

        foreach (var child in step.Children)
        {
            ValidateAutomaticBindings(child, states, methods);
        }
    }

    #endregion

    #region Run

    /// <inheritdoc/>
    public TestRun? LastRun
    {
        get => _lastRun;
        set
        {
            SetProperty(ref _lastRun, value);
            RaisePropertyChanged(nameof(InspectionStepResults));
            RaisePropertyChanged(nameof(HasInspectionResults));
        }
    }

    /// <inheritdoc/>
    public ICollection<StateRequestResult> LastStateRuns
    {
        get => _lastStateRuns;
        private set => SetProperty(ref _lastStateRuns, value);
    }

    /// <inheritdoc/>
    public ICollection<TreeStepNodeMove> LastStepMoves => _stepMoves;

    /// <inheritdoc/>
    public StepResult? FirstFailedStep
    {
        get => _firstFailedStep;
        private set => SetProperty(ref _firstFailedStep, value);
    }

    /// <inheritdoc/>
    public StepResult? LastFailedStep
    {
        get => _lastFailedStep;
        private set => SetProperty(ref _lastFailedStep, value);
    }

    /// <summary>
    /// Starts the loaded script, or continues a paused run; a configured panel runs instead of the script.
    /// Returns when the run ends or pauses.
    /// </summary>
    /// <returns>True if a run was started or continued.</returns>
    public bool StartOrContinueRun()
    {
        if (UsesConfiguredPanel)
        {
            return StartConfiguredPanel(ScriptRunType.Full, null);
        }

        return _activeTestRunner is not null ? Continue() : StartRun(ScriptRunType.Full);
    }

    /// <summary>
    /// Runs like <see cref="StartOrContinueRun"/> as one of several synchronized nests, and signals the
    /// synchronization when the run ends or pauses, or when the start is rejected.
    /// </summary>
    /// <param name="synchronizationManager">The synchronization of the station's nests.</param>
    /// <returns>True if the run was started, false if it was rejected.</returns>
    public bool StartSyncRun(IRunnerSynchronizationManager synchronizationManager)
    {
        ArgumentNullException.ThrowIfNull(synchronizationManager);
        if (UsesConfiguredPanel)
        {
            return StartConfiguredPanel(ScriptRunType.Full, synchronizationManager);
        }

        try
        {
            _activeSyncManager = synchronizationManager;
            RaisePropertyChanged(nameof(InSyncronizedRun));
            return _activeTestRunner is null && StartRun(ScriptRunType.Full);
        }
        finally
        {
            _activeSyncManager = null;
            RaisePropertyChanged(nameof(InSyncronizedRun));
            synchronizationManager.Signal();
        }
    }

    /// <summary>
    /// Starts the loaded script paused before its first step, for stepping.
    /// </summary>
    public void DebugScript()
    {
        if (UsesConfiguredPanel)
        {
            StartConfiguredPanel(ScriptRunType.Debug, null);
            return;
        }

        if (_activeTestRunner is null)
        {
            StartRun(ScriptRunType.Debug);
        }
    }

    /// <inheritdoc/>
    public bool Pause()
    {
        if (PauseSelectedDebug())
        {
            return true;
        }

        lock (_panelExecutionGate)
        {
            if (_panelExecuting)
            {
                _panelResume.Reset();
                SetStatus(ScriptRunnerStatus.Paused);
                return true;
            }
        }

        return _activeTestRunner?.Pause() ?? false;
    }

    /// <inheritdoc/>
    public bool Continue()
    {
        if (_panelExecuting)
        {
            if (IsSelectedDebug)
            {
                return ResumeSelectedDebug(ScriptOperation.Continue);
            }

            lock (_panelExecutionGate)
            {
                if (_panelResume.IsSet)
                {
                    return false;
                }

                SetStatus(ScriptRunnerStatus.Running);
                _panelResume.Set();
                return true;
            }
        }

        return ResumeRun(ScriptOperation.Continue);
    }

    /// <inheritdoc/>
    public bool StepInto() => StepRun(ScriptOperation.StepInto);

    /// <inheritdoc/>
    public bool StepOver() => StepRun(ScriptOperation.StepOver);

    /// <inheritdoc/>
    public bool StepOut() => StepRun(ScriptOperation.StepOut);

    /// <summary>
    /// Steps a single run or the selected unit of a panel debug; units running together cannot be stepped.
    /// </summary>
    private bool StepRun(ScriptOperation operation)
    {
        if (_panelExecuting)
        {
            return IsSelectedDebug && ResumeSelectedDebug(operation);
        }

        return ResumeRun(operation);
    }

    private bool ResumeSelectedDebug(ScriptOperation operation)
    {
        if (Status != ScriptRunnerStatus.Paused || _selectedDebugCommands is null)
        {
            return false;
        }

        ControlSelectedDebug(Panel.ExecutionId, Panel.VirtualNests.Single().VirtualNestIndex, operation);
        return true;
    }

    /// <inheritdoc/>
    public void Cancel()
    {
        if (TryCancelPanel(out _))
        {
            return;
        }

        lock (_runGate)
        {
            if (_activeTestRunner is null)
            {
                return;
            }

            Serilog.Log.Information("Run cancellation requested nest {Nest}", Nest);
            _cancellationTokenSource?.Cancel();
        }

        // A paused run has no thread that would see the cancellation, so it is resumed here to end.
        ResumeRun(ScriptOperation.Continue);
    }

    /// <inheritdoc/>
    public void CancelBlocking()
    {
        if (TryCancelPanel(out var panelStopped))
        {
            panelStopped.Wait();
            return;
        }

        var stopped = _runStopped?.Task;
        Cancel();
        stopped?.Wait();
    }

    /// <inheritdoc/>
    public void CleanRunData()
    {
        // The inspection of a replaced panel is released, so the next panel builds its own trees.
        if (Panel is not null)
        {
            ClearInspection();
        }

        foreach (var step in ExpansionSteps(ScriptToRun))
        {
            step.ClearPassedFlag();
        }

        LastRun = null;
        LastStateRuns = [];
        _stepMoves = [];
        RaisePropertyChanged(nameof(LastStepMoves));
        FirstFailedStep = null;
        LastFailedStep = null;
        SetStatusAndProgress(ScriptRunnerStatus.Idle, 0);
    }

    /// <inheritdoc/>
    public void CleanBreakpointData()
    {
        foreach (var step in ScriptToRun?.Steps ?? [])
        {
            step.HasBreakpoint = false;
        }

        lock (_inspectionLock)
        {
            _selectedBreakpoints.Clear();
        }
    }

    private bool UsesConfiguredPanel =>
        _panelExecuting || _automaticSerials is not null || _panelPlan is not null && Panel?.FinalizedResult is null;

    private void EnsureIdle()
    {
        if (IsBusy || _activeTestRunner is not null || _panelExecuting)
        {
            throw new InvalidOperationException("The nest is running.");
        }
    }

    private bool StartRun(ScriptRunType runType)
    {
        TestScriptRunner runner;
        lock (_runGate)
        {
            if (IsBusy || _activeTestRunner is not null || _panelExecuting)
            {
                return false;
            }

            if (ScriptToRun is null)
            {
                throw new InvalidOperationException("No script loaded.");
            }

            // The launch snapshot is taken now unless one was prepared, and each run consumes it.
            PrepareNewRun();
            _launchPrepared = false;
            _cancellationTokenSource = new CancellationTokenSource();
            _stepMoves = [];
            _lastReachedStep = null;
            runner = new TestScriptRunner(Nest, SerialCode, ScriptToRun, TestMethodCatalog, RecordStepMove, null, this,
                _cancellationTokenSource.Token, TestLogger);
            _activeTestRunner = runner;
            _runStopped = new(TaskCreationOptions.RunContinuationsAsynchronously);
            IsBusy = true;
        }

        Serilog.Log.Information("Run started nest {Nest} script {ScriptName} serial {SerialCode}", Nest, ScriptToRun.Name, SerialCode);
        InitializeCycleTimer();
        StartCycleTimer();
        EventSequenceStart?.Invoke(this);
        try
        {
            if (runType == ScriptRunType.Debug)
            {
                runner.BeginScript();
            }
            else
            {
                runner.RunScript();
            }
        }
        catch (Exception ex) when (runner.Finished)
        {
            // The runner ended the run failed with the error, so the nest's report carries it.
            Serilog.Log.Error(ex, "Run failed nest {Nest}", Nest);
        }
        finally
        {
            EndRunStep(runner);
        }

        return true;
    }

    private bool ResumeRun(ScriptOperation operation)
    {
        TestScriptRunner runner;
        lock (_runGate)
        {
            runner = _activeTestRunner;
            if (runner is null || IsBusy || !runner.IsPaused)
            {
                return false;
            }

            IsBusy = true;
        }

        try
        {
            runner.Resume(operation);
        }
        catch (Exception ex) when (runner.Finished)
        {
            Serilog.Log.Error(ex, "Run failed nest {Nest}", Nest);
        }
        finally
        {
            EndRunStep(runner);
        }

        return true;
    }

    /// <summary>
    /// After the runner returns: a paused run waits for a command, an ended one hands in its results.
    /// </summary>
    private void EndRunStep(TestScriptRunner runner)
    {
        if (!runner.Finished)
        {
            IsBusy = false;
            // A cancel that came while the run was stopping finds it paused only now.
            if (_cancellationTokenSource?.IsCancellationRequested == true)
            {
                ResumeRun(ScriptOperation.Continue);
            }

            return;
        }

        StopCycleTimer(null);
        try
        {
            LastRun = runner.GenerateTestRun();
            LastStateRuns = runner.GetStateRequestList();
            var failed = LastRun.StepResults
                .Where(result => !result.Passed && result.FailType.HasValue && result.FailType != StepFailType.Skipped)
                .ToArray();
            FirstFailedStep = failed.FirstOrDefault();
            LastFailedStep = failed.LastOrDefault();
            RaisePropertyChanged(nameof(LastStepMoves));
            Serilog.Log.Information("Run ended nest {Nest} passed {Passed} elapsed {ElapsedSeconds} s", Nest, LastRun.Passed, CycleTimeInSeconds);
        }
        finally
        {
            runner.ReleaseExecutionResources();
            lock (_runGate)
            {
                _activeTestRunner = null;
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                IsBusy = false;
            }

            _runStopped?.TrySetResult();
            EventSequenceEnd?.Invoke(this);
        }
    }

    /// <summary>
    /// Records each move of the run between the steps it reaches.
    /// </summary>
    private void RecordStepMove(StepTravelerModel traveler)
    {
        var source = _lastReachedStep;
        var destination = traveler.CurrentStep;
        _lastReachedStep = destination;
        if (source is null)
        {
            return;
        }

        if (destination is null)
        {
            _stepMoves.Add(new TreeStepNodeMove(StepTreeNodeChangeType.NavigationFinished, source, null, new TreeNodeSeparationLevel()));
            return;
        }

        var levelChange = ExpansionDepth(destination) - ExpansionDepth(source);
        var moveType = levelChange > 0 ? StepTreeNodeChangeType.Child
            : levelChange < 0 ? StepTreeNodeChangeType.Ancestor
            : ReferenceEquals(source, destination) ? StepTreeNodeChangeType.Retry
            : StepTreeNodeChangeType.Sibling;
        _stepMoves.Add(new TreeStepNodeMove(moveType, source, destination, new TreeNodeSeparationLevel(levelChange)));
    }

    #endregion

    #region Panel

    /// <summary>
    /// Creates the plan that runs the whole loaded script for each unit, with the registered method factories.
    /// </summary>
    /// <returns>The plan of the <see cref="FullScriptPortion"/> portion.</returns>
    public PanelExecutionPlan CreateFullScriptPanelPlan()
    {
        var root = ScriptToRun?.GetRootStep() ?? throw new InvalidOperationException("No script loaded.");
        return new PanelExecutionPlan(root.Id, FullScriptPortion, _methodFactories);
    }

    /// <summary>
    /// Prepares a panel of the resolved scan with the full-script plan, without running it.
    /// </summary>
    /// <param name="scan">The resolved panel scan.</param>
    /// <returns>The panel context.</returns>
    public PanelContext PreparePanel(ResolvedPanelScan scan)
    {
        return BeginPanel(scan, CreateFullScriptPanelPlan());
    }

    /// <summary>
    /// Configures each following run as a panel of that many units without serials.
    /// </summary>
    /// <param name="unitCount">The number of units.</param>
    public void ConfigureVirtualNests(int unitCount)
    {
        ConfigureAutomaticPanel(new string[unitCount], false, null);
    }

    /// <summary>
    /// Configures each following run as a debug panel of that many units without serials.
    /// </summary>
    /// <param name="unitCount">The number of units.</param>
    public void ConfigureDebugVirtualNests(int unitCount)
    {
        ConfigureAutomaticPanel(new string[unitCount], true, null);
    }

    /// <summary>
    /// Configures each following run as a panel of these unit serials.
    /// </summary>
    /// <param name="serialCodes">The unit serials.</param>
    public void ConfigureVirtualNests(IReadOnlyList<string> serialCodes)
    {
        ArgumentNullException.ThrowIfNull(serialCodes);
        ConfigureAutomaticPanel(serialCodes.ToArray(), false, null);
    }

    /// <summary>
    /// Configures each following run as a debug panel: the first serial is the panel's, the others its units'.
    /// </summary>
    /// <param name="serialCodes">The panel serial followed by the unit serials.</param>
    /// <param name="plan">The plan, or null for the full-script plan.</param>
    public void ConfigurePanelDebug(IReadOnlyList<string> serialCodes, PanelExecutionPlan? plan = null)
    {
        ArgumentNullException.ThrowIfNull(serialCodes);
        if (serialCodes.Count < 2)
        {
            throw new ArgumentException("A debug panel needs its serial and at least one unit serial.", nameof(serialCodes));
        }

        ConfigureAutomaticPanel(serialCodes.Skip(1).ToArray(), true, plan);
        SerialCode = serialCodes[0];
    }

    private void ConfigureAutomaticPanel(string[] serials, bool debug, PanelExecutionPlan? plan)
    {
        if (serials.Length == 0)
        {
            throw new ArgumentException("A panel needs at least one unit.", nameof(serials));
        }

        EnsurePanelOwnershipAvailable();
        _automaticSerials = serials;
        _automaticDebugExecution = debug;
        _automaticPlan = plan;
        _launchPrepared = false;
    }

    /// <summary>
    /// Builds the panel of the configured serials on this nest; the configuration stays for the next run.
    /// </summary>
    private void PrepareAutomaticPanel()
    {
        var serials = _automaticSerials;
        var debug = _automaticDebugExecution;
        var plan = _automaticPlan ?? CreateFullScriptPanelPlan();
        var scan = ResolvedPanelScan.CreateForNest(ScriptToRun.Id, Nest, plan.Portion, serials, debug);
        try
        {
            BeginPanelCore(scan, plan, null, false);
        }
        finally
        {
            _automaticSerials = serials;
            _automaticDebugExecution = debug;
        }
    }

    #endregion

    #region Selected debug

    /// <summary>
    /// The selected worker runs its own copy of the script; its breakpoints follow the ones set while paused.
    /// </summary>
    private void SynchronizeSelectedBreakpoints(TestScriptRunner runner, VirtualNestContext context) =>
        RestoreSelectedInspectionBreakpoints(runner.ScriptToRun);

    private void PublishSelectedDebugPosition(TestScriptRunner runner, VirtualNestContext context)
    {
        var step = runner.CurrentDebugStep;
        // A step outside the unit's own steps works on the variables the units share.
        SelectedDebugSharedScope = step is not null && !_selectedWorkerStepIds.Contains(step.Id);
        var variables = SelectedDebugSharedScope ? context.Resources.PanelVariableManager : context.Resources.VariableManager;
        SelectedDebugVariables = new ReadOnlyDictionary<string, string>(
            new Dictionary<string, string>(variables.GetVariables() ?? new Dictionary<string, string>()));
        SelectedDebugInstruction = $"Unit {context.VirtualNestIndex} paused before step '{step?.Name}'.";
        QueueInspectionRefresh(Panel);
    }

    /// <summary>
    /// Selects, in the inspection tree, the step the selected worker is paused before.
    /// </summary>
    private void RefreshSelectedDebugHit()
    {
        if (SelectedDebugInstruction is null || _selectedDebugRunner?.CurrentDebugStep is not Step current)
        {
            return;
        }

        var steps = _inspectionUnitSteps ?? _inspectionSteps;
        if (steps is not null && steps.TryGetValue(current.Id, out var hit))
        {
            hit.IsSelected = true;
        }
    }

    /// <summary>
    /// A breakpoint toggled on a script copy of the inspection applies to the selected worker and both copies.
    /// </summary>
    private void UpdateSelectedBreakpoint(Step changed)
    {
        if (_inspectionSteps?.Values.Contains(changed) != true && _inspectionUnitSteps?.Values.Contains(changed) != true)
        {
            return;
        }

        lock (_inspectionLock)
        {
            _selectedBreakpoints[changed.Id] = changed.HasBreakpoint;
        }

        foreach (var steps in new[] { _inspectionSteps, _inspectionUnitSteps })
        {
            if (steps is not null && steps.TryGetValue(changed.Id, out var other) && !ReferenceEquals(other, changed))
            {
                other.HasBreakpoint = changed.HasBreakpoint;
            }
        }
    }

    private void ResumeSelectedWorker(TestScriptRunner runner, ScriptOperation operation)
    {
        SelectedDebugInstruction = null;
        runner.Resume(operation);
    }

    /// <summary>
    /// Ends the selected debug: a worker stopped inside a state still leaves it.
    /// </summary>
    private void CleanupSelectedWorker(VirtualNestContext context, TestScriptRunner runner)
    {
        SelectedDebugInstruction = null;
        SelectedDebugVariables = null;
        SelectedDebugSharedScope = false;
        Serilog.Log.Information("Selected debug worker cleanup {VirtualNestIndex}", context.VirtualNestIndex);
        runner.CleanupSelectedDebugState();
    }

    private void RestoreSelectedInspectionBreakpoints(Script script)
    {
        if (!IsSelectedDebug)
        {
            return;
        }

        lock (_inspectionLock)
        {
            foreach (var step in script.Steps)
            {
                step.HasBreakpoint = _selectedBreakpoints.TryGetValue(step.Id, out var hasBreakpoint) && hasBreakpoint;
            }
        }
    }

    #endregion
}
