/*
 * Holds the run state of one virtual nest: its lifecycle state, start and end times, elapsed time,
 * verdict, error details, own variables and step results. Start moves Pending to Running, and
 * Complete then requires Running. Abort is accepted from any state that is not yet terminal. Reset
 * returns the nest to Pending for reuse. State, ErrorDetails and Passed raise change
 * notifications, and DurationInSeconds is refreshed by explicit notifications.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GALMEZA.CommonModels.Tests;
using GALMEZA.MVVM;
using GALMEZA.TestExecutive.Core.Interfaces;
using GALMEZA.TestExecutive.Core.Models.Tests;
using GALMEZA.TestExecutive.Core.Variable;
using GALMEZA.TestExecutive.Tests.Results;

namespace GALMEZA.TestExecutive.Tests.Models;

public sealed class VirtualNestContext : BindableBase
  {
  private readonly Stopwatch _timer = new();
  private VirtualNestExecutionState _state;
  private string? _errorDetails;
  private bool? _passed;

  public ITestVariableManager VariableManager { get; } = new TestVariableManager();
  internal List<VirtualNestStateResult> StateResults { get; } = [];

  /// <summary>
  /// Resources pairs this nest's own VariableManager with the panel's variable manager, services,
  /// model provider, logger and status container, all taken from panelResources.
  /// </summary>
  internal VirtualNestContext( int index,
                               string serialCode,
                               GALMEZA.TestExecutive.DB.Step firstStep,
                               ITestMethodsResources panelResources)
    {
    VirtualNestIndex = index;
    SerialCode = serialCode;
    Nest = panelResources.Nest;
    Results = new(firstStep);
    Resources = new TestMethodResources
      {
      Nest = Nest,
      VirtualNestIndex = index,
      SerialCode = serialCode,
      VariableManager = VariableManager,
      PanelVariableManager = panelResources.VariableManager,
      ServiceManager = panelResources.ServiceManager,
      ModelProvider = panelResources.ModelProvider,
      TestLogger = panelResources.TestLogger,
      TestStatusContainer = panelResources.TestStatusContainer
      };
    }

  public int Nest { get; }
  public int VirtualNestIndex { get; }
  public string SerialCode { get; }
  public StepResultManager Results { get; internal set; }
  public string Portion { get; internal set; } = default!;
  public ITestMethodsResources Resources { get; internal set; } = default!;
  public VirtualNestExecutionState State
    { get => _state; private set => SetProperty(ref _state, value); }
  public DateTime? StartTime { get; private set; }
  public DateTime? EndTime { get; private set; }
  /// <summary>
  /// Reads the stopwatch live, so it changes without notifying. Finish and Reset raise
  /// PropertyChanged for it by hand.
  /// </summary>
  public double DurationInSeconds => _timer.Elapsed.TotalSeconds;
  public string? ErrorDetails { get => _errorDetails; private set => SetProperty(ref _errorDetails, value); }
  public bool? Passed { get => _passed; private set => SetProperty(ref _passed, value); }

  public void Start()
    {
    if (State != VirtualNestExecutionState.Pending)
      throw new InvalidOperationException("VirtualNest has already started or terminated.");
    State = VirtualNestExecutionState.Running;
    StartTime = DateTime.Now;
    _timer.Start();
    }

  public void Complete()
    {
    if (State != VirtualNestExecutionState.Running)
      throw new InvalidOperationException("VirtualNest is not running.");
    // Skipped steps count in the verdict, and the verdict is then written onto the first step
    // result.
    Passed = Results.GetGlobalResult(includesSkipped: true);
    Results.UpdateGlobalResultOnFirstStep(Passed);
    Finish(VirtualNestExecutionState.Completed);
    }

  public void Abort(string errorDetails)
    {
    ArgumentException.ThrowIfNullOrWhiteSpace(errorDetails);
    if (State is VirtualNestExecutionState.Completed or VirtualNestExecutionState.Aborted)
      throw new InvalidOperationException("VirtualNest has already terminated.");
    // The first step is marked failed only when results exist, which allows an abort before any
    // step has run.
    if (Results.Count > 0)
      Results.UpdateGlobalResultOnFirstStep(false);
    ErrorDetails = errorDetails;
    Passed = false;
    Finish(VirtualNestExecutionState.Aborted);
    }

  /// <summary>
  /// Also clears Resources.PanelVariableManager, which is the panel's manager passed in at
  /// construction, so panel-level variables are cleared too. Step timers are stopped before the
  /// results are cleared.
  /// </summary>
  internal void Reset()
    {
    _timer.Reset();
    RaisePropertyChanged(nameof(DurationInSeconds));
    Results.StopTimers();
    Results.Clear();
    StateResults.Clear();
    VariableManager.Clear();
    Resources.PanelVariableManager.Clear();
    State = VirtualNestExecutionState.Pending;
    StartTime = null;
    EndTime = null;
    ErrorDetails = null;
    Passed = null;
    }

  /// <summary>
  /// Stops the timers and stamps EndTime before setting State, so code reacting to the State change
  /// already sees the final EndTime and duration.
  /// </summary>
  private void Finish(VirtualNestExecutionState state)
    {
    _timer.Stop();
    Results.StopTimers();
    EndTime = DateTime.Now;
    RaisePropertyChanged(nameof(DurationInSeconds));
    State = state;
    }
  }
