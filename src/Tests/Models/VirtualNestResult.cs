/*
 * Takes a read-only snapshot of one virtual nest's run. The constructor copies the context's
 * fields, state request results, variables and step results, so later changes to the context do
 * not show through. SnapshotResults wraps only root step results, and each VirtualNestStepResult
 * builds its own child tree.
 */
using GALMEZA.TestExecutive.Tests.Results;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GALMEZA.TestExecutive.Tests.Models
{
    public sealed class VirtualNestResult
    {
        internal VirtualNestResult(VirtualNestContext context)
        {
            Nest = context.Nest;
            Portion = context.Portion;
            // ToArray makes a separate array before wrapping, so the read-only list does not
            // follow later additions to the context's StateResults.
            StateResults = Array.AsReadOnly(context.StateResults.ToArray());
            VirtualNestIndex = context.VirtualNestIndex;
            SerialCode = context.SerialCode;
            State = context.State;
            Passed = context.Passed;
            ErrorDetails = context.ErrorDetails;
            StartTime = context.StartTime;
            EndTime = context.EndTime;
            DurationInSeconds = context.DurationInSeconds;
            // A null variable set becomes an empty dictionary; otherwise the entries are copied
            // into a new Dictionary before wrapping, so the snapshot is detached from the
            // manager's own collection.
            Variables = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>(context.VariableManager.GetVariables() ?? new Dictionary<string, string>()));
            StepResults = SnapshotResults(context.Results);
        }

        public int Nest { get; }
        public string Portion { get; }
        public IReadOnlyList<VirtualNestStateResult> StateResults { get; }
        public int VirtualNestIndex { get; }
        public string SerialCode { get; }
        public VirtualNestExecutionState State { get; }
        public bool? Passed { get; }
        public string ErrorDetails { get; }
        public DateTime? StartTime { get; }
        public DateTime? EndTime { get; }
        public double DurationInSeconds { get; }
        public IReadOnlyDictionary<string, string> Variables { get; }
        public IReadOnlyList<VirtualNestStepResult> StepResults { get; }

        internal static IReadOnlyList<VirtualNestStepResult> SnapshotResults(StepResultManager results)
        {
            // An empty manager returns the shared empty array without requesting a copy.
            if (results.Count == 0)
                return Array.Empty<VirtualNestStepResult>();

            // Only results without a parent are wrapped here; nested results are reached through
            // each root's Children, so none is listed twice.
            return Array.AsReadOnly(results.GetOrderedPositionedResultsCopy(false)
                .Where(result => result.Parent == null)
                .Select(result => new VirtualNestStepResult(result))
                .ToArray());
        }
    }
}
