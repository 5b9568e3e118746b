/*
 * Freezes one state request result into a read-only record: the requesting step's id, the request
 * type and outcome, plus the timing, error text and step results of the state run it triggered.
 */
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Tests.Results;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.Tests.Models
{
    public sealed class VirtualNestStateResult
    {
        internal VirtualNestStateResult(StateRequestResult result)
        {
            RequestingStepId = result.RequestingStep.Id;
            RequestType = result.RequestType;
            Passed = result.Result;
            ErrorDetails = result.StateRun.ErrorDetails;
            StartTime = result.StateRun.StartTime;
            DurationInSeconds = result.StateRun.DurationInSeconds;
            // Only root step results are wrapped; each wrapper copies its own children, so nested
            // steps stay reachable through Children and are not repeated at the top level.
            StepResults = Array.AsReadOnly(result.StateRun.StepResults
                .Where(step => step.Parent == null)
                .Select(step => new VirtualNestStepResult(step))
                .ToArray());
        }

        public int RequestingStepId { get; }
        public StateRequestType RequestType { get; }
        public bool Passed { get; }
        public string ErrorDetails { get; }
        public DateTime StartTime { get; }
        public double DurationInSeconds { get; }
        public IReadOnlyList<VirtualNestStepResult> StepResults { get; }
    }
}
