/*
 * Times and logs steps whose method is not named RunGroup against the panel's current group
 * position. Each such step adds a PanelBoundaryEvidence entry to the shared PanelContext, whether
 * it passes, fails or throws. Steps with no method, or with the RunGroup method, go straight to
 * the base runner. Failed attempts get navigation conditions with every explicit move cleared.
 */
using GALMEZA.CommonModels.TestRuns.Panel;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using GALMEZA.TestExecutive.Tests.Models;
using GALMEZA.TestExecutive.Tests.Navigation;
using Serilog;

namespace GALMEZA.TestExecutive.Tests;

/// <summary>
/// Specialized runner for panel coordination that records boundary evidence for the steps it runs
/// and turns off all explicit navigation after a failed attempt.
/// </summary>
internal sealed class GroupOrchestrationRunner : TestScriptRunner
{
    private readonly PanelContext panel;

    /// <summary>
    /// The wait action is fitted to the base step-callback shape by ignoring the step argument.
    /// </summary>
    public GroupOrchestrationRunner(int nest, Script script, TestMethodSetContainer catalog,
        System.Threading.CancellationToken token, Action wait, PanelContext panel)
        : base(nest, null, script, catalog, step => wait(), null!, null!, token, null)
    {
        this.panel = panel;
    }

    protected override RetryableStepResult RunStep(Step step, StepResultTimer timer)
    {
        // A null Method also matches this pattern, so those steps skip evidence recording just as
        // RunGroup steps do.
        if (step.Method is not { Name: not "RunGroup" })
        {
            return base.RunStep(step, timer);
        }

        DateTime started = DateTime.Now;
        // Group keys are read before the step runs, so the evidence shows the panel position at
        // entry.
        string completedGroupKey = panel.CurrentGroupKey;
        // The next group is the first one not yet completed. With three groups and one completed
        // it is Groups[1]; with all three completed it is null.
        string? nextGroupKey = panel.Groups.Count > panel.CompletedGroupCount
                ? panel.Groups[panel.CompletedGroupCount].Key
                : null;

        Log.Information("Panel boundary started {StepName} previous {PreviousGroupKey} next {NextGroupKey}",
            step.Name, completedGroupKey, nextGroupKey);

        bool passed = false;
        string? details = null;

        try
        {
            RetryableStepResult result = base.RunStep(step, timer);
            passed = result.Passed;
            details = result.Details;
            return result;
        }
        catch (Exception ex)
        {
            details = ex.ToString();
            throw;
        }
        finally
        {
            // After an exception, passed stays false and details holds the exception text.
            panel.BoundaryResults.Add(new PanelBoundaryEvidence(
                step.Id,
                completedGroupKey,
                nextGroupKey,
                started,
                DateTime.Now,
                passed,
                details));

            Log.Information("Panel boundary completed {StepName} passed {Passed} previous {PreviousGroupKey} next {NextGroupKey}",
                step.Name, passed, completedGroupKey, nextGroupKey);

            if (!passed)
            {
                Log.Warning("Panel boundary failed {StepName} previous {PreviousGroupKey} next {NextGroupKey}: {Details}",
                    step.Name, completedGroupKey, nextGroupKey, details);
            }
        }
    }

    protected override StepNavigationConditions? GetExplicitNavigationConditions(RetryableStepResult attempt)
    {
        if (attempt.Passed)
        {
            return base.GetExplicitNavigationConditions(attempt);
        }

        // Every explicit move flag is cleared instead of using the base conditions.
        return new StepNavigationConditions
        {
            ExplicitMoveToFirstChildren = false,
            ExplicitStayOnCurrentStep = false,
            ExplicitMoveToSibling = false,
            ExplicitMoveToAncestor = false,
            ExplicitMoveToAncestorSibling = false
        };
    }
}
