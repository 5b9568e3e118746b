/*
 * Turns finished test executions into PanelUpload objects that describe units, nest assignments
 * and result scopes. The single-nest overload wraps one FinishedTestResult as unit 0 with one
 * "full-script" portion. The panel overload first checks that the execution result matches its
 * frozen scan and the per-nest metadata. It then emits one scope per completed virtual-nest
 * portion, followed by one scope per physical panel result. CopyStep and CopyState rebuild the
 * step and state trees as new PanelStep and PanelStateResult objects for every scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALMEZA.CommonModels.TestRuns.Panel;
using GALMEZA.TestExecutive.Core.Barcode;

namespace GALMEZA.TestExecutive.Tests.Models;

/// <summary>
/// Per-nest upload data. The panel overload of Create indexes a list of these by Nest, so two
/// entries with the same Nest make ToDictionary throw.
/// </summary>
public sealed record PanelUploadMetadata(
  int Nest,
  string ScriptName,
  PanelTester Tester
  );

public static class PanelUploadFactory
  {
  /// <summary>
  /// Recurses through Children, so the copied tree has the same shape and depth as the source step
  /// tree.
  /// </summary>
  private static PanelStep CopyStep(VirtualNestStepResult step)
    => new()
      {
      StepId = step.StepId,
      Position = step.Position,
      Passed = step.Passed,
      FailType = step.FailType,
      StepName = step.StepName,
      MethodName = step.MethodName,
      StateName = step.StateName,
      Attempts = step.Attempts,
      FailedAttempts = step.FailedAttempts,
      StartTime = step.StartTime,
      DurationInSeconds = step.DurationInSeconds,
      MethodDurationInMillis = step.MethodDurationInMillis,
      TimeSinceLastFailedAttemptInMillis = step.TimeSinceLastFailedAttemptInMillis,
      Details = step.Details,
      TimeoutCondition = step.TimeoutCondition,
      MaxAttemptsCondition = step.MaxAttemptsCondition,
      Children = step.Children.Select(CopyStep).ToArray()
      };

  /// <summary>
  /// RequestType is stored as its integer value, and the nested step results are copied with
  /// CopyStep.
  /// </summary>
  private static PanelStateResult CopyState(VirtualNestStateResult state)
    => new( state.RequestingStepId,
            (int)state.RequestType,
            state.Passed,
            state.ErrorDetails,
            state.StartTime,
            state.DurationInSeconds,
            [.. state.StepResults.Select(CopyStep)]);

  /// <summary>
  /// Rejects a portion unless it is Completed and has Passed, StartTime and EndTime set, so the
  /// .Value reads below cannot fail. It also rejects a portion whose virtual-nest index or serial
  /// code differs from its unit, and then builds a Finished scope with the unit's index and the
  /// nest's metadata.
  /// </summary>
  private static PanelUploadScope CopyPortion( PanelUnitResult unit, VirtualNestResult portion, PanelUploadMetadata metadata)
    {
    if (portion.State != VirtualNestExecutionState.Completed ||
        portion.Passed is null || portion.StartTime is null || portion.EndTime is null)
        throw new InvalidOperationException("Only completed portions can be persisted; aborted or unstarted executions must be retained by the caller.");
    if (portion.VirtualNestIndex != unit.VirtualNestIndex || portion.SerialCode != unit.SerialCode)
        throw new InvalidOperationException("Portion identity differs from the logical unit.");
    return new()
      {
      UnitIndex = unit.UnitIndex,
      Nest = portion.Nest,
      Portion = portion.Portion,
      State = PanelUploadState.Finished,
      ScriptName = metadata.ScriptName,
      Tester = metadata.Tester,
      Passed = portion.Passed.Value,
      StartTime = portion.StartTime.Value,
      EndTime = portion.EndTime.Value,
      DurationInSeconds = portion.DurationInSeconds,
      ErrorDetails = portion.ErrorDetails,
      Variables = portion.Variables,
      StepResults = [.. portion.StepResults.Select(CopyStep)],
      StateResults = [.. portion.StateResults.Select(CopyState)]
      };
    }

  /// <summary>
  /// Builds a one-unit upload: unit 0 with the result's serial, one assignment (0, "full-script",
  /// Nest), and two scopes, the unit's full-script scope and a physical scope.
  /// </summary>
  public static PanelUpload Create(GALMEZA.TestExecutive.Tests.Models.FinishedTestResult result,  PanelTester tester)
    {
    ArgumentNullException.ThrowIfNull(result);
    ArgumentNullException.ThrowIfNull(tester);
    PanelUploadScope full = new()
      {
      UnitIndex = 0,
      Portion = "full-script",
      Nest = result.Nest,
      ScriptName = result.ScriptName,
      Tester = tester,
      State = PanelUploadState.Finished,
      Passed = result.Passed,
      ErrorDetails = result.ErrorDetails,
      StartTime = result.StartTime,
      EndTime = result.EndTime,
      DurationInSeconds = result.DurationInSeconds,
      StepResults = [.. result.StepResults.Select(CopyStep)],
      StateResults = [.. result.StateResults.Select(CopyState)]
      };
    // The physical scope sets no UnitIndex, portion or step data, and it reports Passed = true
    // whatever result.Passed holds. Only the full scope carries the real verdict.
    PanelUploadScope physical = new()
      {
      Nest = result.Nest,
      ScriptName = result.ScriptName,
      Tester = tester,
      State = PanelUploadState.Finished,
      Passed = true,
      StartTime = result.StartTime,
      EndTime = result.EndTime,
      DurationInSeconds = result.DurationInSeconds
      };
    // Scopes go in the order [full, physical] and the upload is flagged as an ordinary run.
    return new(new(result.ExecutionId,
                   [new(0, 0, result.SerialCode)],
                   [new(0, "full-script", result.Nest)],
                   [full, physical])
      {
      IsOrdinaryRun = true,
      IsDebugExecution = result.IsDebugExecution
      });
    }

  public static PanelUpload Create( ResolvedPanelScan scan,
                                    PanelExecutionResult result,
                                    IReadOnlyList<PanelUploadMetadata> metadata)
    {
    ArgumentNullException.ThrowIfNull(scan);
    ArgumentNullException.ThrowIfNull(result);
    ArgumentNullException.ThrowIfNull(metadata);
    // Only executions that completed normally get through. Interrupted runs throw here, before any
    // other check.
    if (!result.CompletedNormally)
      throw new InvalidOperationException("Interrupted physical executions cannot be persisted as finished tests.");
    // The units must equal the scan's units in the same order, compared as (UnitIndex,
    // VirtualNestIndex, SerialCode) triples.
    if (scan.ExecutionId != result.ExecutionId ||
       !result.Units.Select(unit => new PanelUnitSerial(unit.UnitIndex, unit.VirtualNestIndex, unit.SerialCode)).SequenceEqual(scan.Units))
        throw new ArgumentException("Results do not match the frozen scan.");
    var byNest = metadata.ToDictionary(item => item.Nest);
    // The metadata nests must be exactly the distinct assigned nests. For example, assignment
    // nests 1, 1, 2 reduce to {1, 2}, so metadata for nests {1, 2} passes and {1, 2, 3} throws.
    // Every physical result must also carry the same ExecutionId.
    if (!byNest.Keys.Order().SequenceEqual( scan.Configuration.Assignments
                                                .Select(item => item.Nest)
                                                .Distinct()
                                                .Order()) ||
        result.PhysicalResults.Any(panel => panel.ExecutionId != result.ExecutionId))
        throw new ArgumentException("Physical results or metadata do not match the execution assignments.");
    // All portion scopes come first, in unit then portion order, followed by one scope per
    // physical result.
    List<PanelUploadScope> scopes =
    [
    .. result.Units.SelectMany( unit => unit.Portions.Select( portion => CopyPortion(unit,portion,byNest[portion.Nest]))),
    .. result.PhysicalResults.Select( panel => new PanelUploadScope
      {
      Groups = panel.Groups.Count == 0 ? null : panel.Groups,
      Boundaries = panel.Boundaries.Count == 0 ? null : panel.Boundaries,
      Nest = panel.Nest,
      ScriptName = byNest[panel.Nest].ScriptName,
      Tester = byNest[panel.Nest].Tester,
      State = PanelUploadState.Finished,
      Passed = panel.Passed,
      StartTime = panel.StartTime,
      EndTime = panel.EndTime,
      DurationInSeconds = (panel.EndTime - panel.StartTime).TotalSeconds,
      ErrorDetails = panel.ErrorDetails,
      Variables = panel.Variables,
      StepResults = [.. panel.StepResults.Select(CopyStep)],
      StateResults = [.. panel.StateResults.Select(CopyState)]
      })
    ];
    return new(new(result.ExecutionId,
                   [.. result.Units.Select(unit => new PanelUploadUnit( unit.UnitIndex,unit.VirtualNestIndex,unit.SerialCode))],
                   [.. scan.Configuration.Assignments.Select(item => new PanelAssignment(item.UnitIndex,item.Portion,item.Nest))],
                   scopes)
      {
      // The debug flags come from the scan, and IsOrdinaryRun stays at its default, unlike in the
      // single-nest overload.
      IsDebugExecution=scan.IsDebugExecution,
      IsSelectedDebug=scan.IsSelectedDebug
      });
    }
  }
