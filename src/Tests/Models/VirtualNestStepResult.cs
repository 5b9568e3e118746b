/*
 * Turns a StepResult into an immutable tree node that also serves as an ITEStepResult. The
 * constructor copies the step's fields, then recurses over the source's children, passing itself
 * as their parent, so one call on a root builds the whole subtree with links both ways. The
 * interface members hand out the same Parent and Children typed as ITEStepResult.
 */
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Tests;
using GALMEZA.TestExecutive.DB.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.TestExecutive.Tests.Models
{
    public sealed class VirtualNestStepResult : ITEStepResult
    {
        /// <summary>
        /// parent stays null for roots; only the recursive call below supplies it.
        /// </summary>
        internal VirtualNestStepResult(StepResult result, VirtualNestStepResult parent = null)
        {
            StepId = result.Step.Id;
            Position = result.Position;
            Passed = result.Passed;
            FailType = result.FailType;
            StepName = result.StepName;
            MethodName = result.MethodName;
            StateName = result.StateName;
            Attempts = result.Attempts;
            FailedAttempts = result.FailedAttempts;
            StartTime = result.StartTime;
            DurationInSeconds = result.DurationInSeconds;
            MethodDurationInMillis = result.MethodDurationInMillis;
            TimeSinceLastFailedAttemptInMillis = result.TimeSinceLastFailedAttemptInMillis;
            Details = result.Details;
            TimeoutCondition = result.TimeoutCondition;
            MaxAttemptsCondition = result.MaxAttemptsCondition;
            // Parent is set before Children are built, and each child receives this instance; for
            // a root with two children that each hold one child, one call creates five nodes.
            Parent = parent;
            Children = Array.AsReadOnly(result.Children
                .Select(child => new VirtualNestStepResult(child, this))
                .ToArray());
        }

        public int StepId { get; }
        public int Position { get; }
        public bool Passed { get; }
        public StepFailType? FailType { get; }
        public string StepName { get; }
        public string MethodName { get; }
        public string StateName { get; }
        public int Attempts { get; }
        public int FailedAttempts { get; }
        public DateTime StartTime { get; }
        public double DurationInSeconds { get; }
        public double MethodDurationInMillis { get; }
        public double TimeSinceLastFailedAttemptInMillis { get; }
        public string Details { get; }
        public StepTimeoutState TimeoutCondition { get; }
        public StepMaxAttemptsState MaxAttemptsCondition { get; }
        public VirtualNestStepResult Parent { get; }
        public IReadOnlyList<VirtualNestStepResult> Children { get; }
        /// <summary>
        /// Explicit implementations let interface callers see the same parent and children without
        /// adding a second set of public members.
        /// </summary>
        ITEStepResult ITEStepResult.Parent => Parent;
        IEnumerable<ITEStepResult> ITEStepResult.Children => Children;
    }
}
