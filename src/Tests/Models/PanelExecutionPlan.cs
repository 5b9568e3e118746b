/*
 * Holds an immutable description of what one portion runs: its step roots, test method factories,
 * optional setup, teardown and orchestration roots, groups, and the portions it depends on. The
 * constructor validates the input and copies every sequence, so later changes to the caller's
 * collections do not reach the plan.
 */
using GALMEZA.TestExecutive.Core.Interfaces;

namespace GALMEZA.TestExecutive.Tests.Models;

public sealed class PanelExecutionPlan
{
    public PanelExecutionPlan(
        int unitRootStepId,
        string portion,
        IEnumerable<Func<IExplicitTestMethods>> methodFactories,
        int? setupRootStepId = null,
        int? teardownRootStepId = null,
        IEnumerable<string>? dependencies = null,
        int? orchestrationRootStepId = null,
        IEnumerable<VirtualNestGroupDefinition>? groups = null,
        bool supportsSelectedDebug = false)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(portion);
        ArgumentNullException.ThrowIfNull(methodFactories);
        MethodFactories = Array.AsReadOnly(methodFactories.ToArray());
        // Rejects an empty factory list or any null entry.
        if (MethodFactories.Count == 0 || MethodFactories.Any(factory => factory == null))
        {
            throw new ArgumentException(
                "At least one method factory is required.",
                nameof(methodFactories));
        }

        UnitRootStepId = unitRootStepId;
        SupportsSelectedDebug = supportsSelectedDebug;
        Portion = portion;
        SetupRootStepId = setupRootStepId;
        TeardownRootStepId = teardownRootStepId;
        OrchestrationRootStepId = orchestrationRootStepId;
        Groups = groups == null ? null : Array.AsReadOnly(groups.ToArray());
        // Groups and an orchestration root must both be present or both absent. Example: groups
        // with no root gives false != true and throws; an empty groups sequence still counts as
        // supplied.
        if ((Groups == null) != !orchestrationRootStepId.HasValue)
        {
            throw new ArgumentException(
                "Groups and an orchestration root must be supplied together.");
        }

        // Null becomes an empty list. Order and duplicates are kept, and the coordinator compares
        // these lists element by element in order across nests.
        Dependencies = Array.AsReadOnly((dependencies ?? Array.Empty<string>()).ToArray());
    }

    public int? OrchestrationRootStepId { get; }
    public bool SupportsSelectedDebug { get; }
    public IReadOnlyList<VirtualNestGroupDefinition>? Groups { get; }
    public int UnitRootStepId { get; }
    public int? SetupRootStepId { get; }
    public int? TeardownRootStepId { get; }
    public string Portion { get; }
    public IReadOnlyList<string> Dependencies { get; }
    public IReadOnlyList<Func<IExplicitTestMethods>> MethodFactories { get; }
}
