/*
 * Builds a detached copy of one step subtree from a script so it can be used as a panel on its
 * own. Create looks up the root step, makes a new Script header and hands off to CopyStep, which
 * rebuilds each step with its method, parameter values and children in Position order. When a step
 * points at a state script, CopyState copies that whole script as well. A dictionary shared across
 * the recursion makes each distinct state script get copied only once. Copies keep the source Ids,
 * so they mirror existing records.
 */
using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Tests;

internal static class PanelScriptCopy
{
    internal static Script Create(Script source, int rootId)
    {
        ArgumentNullException.ThrowIfNull(source);

        // SingleOrDefault returns null when no step has this Id and throws if more than one
        // matches.
        Step? root = source.Steps.SingleOrDefault(step => step.Id == rootId);
        if (root is null)
        {
            throw new ArgumentException("Panel subtree does not exist.", nameof(rootId));
        }

        // Maps each source state script to its copy; it lives for one Create call.
        Dictionary<Script, Script> states = new();
        Script copy = CreateScript(source);
        // Passing a null parent makes the chosen step a top-level step in the copy, even if it was
        // nested in the source.
        CopyStep(root, copy, null, states);

        return copy;
    }

    private static Script CreateScript(Script source)
    {
        return new Script
        {
            Id = source.Id,
            Name = source.Name,
            IsState = source.IsState,
            CreateDate = source.CreateDate
        };
    }

    /// <summary>
    /// A null state gives null, and a state already in the map gives the same copy again. Otherwise
    /// the whole state script is copied from its root step.
    /// </summary>
    private static Script? CopyState(Script? source, Dictionary<Script, Script> states)
    {
        if (source is null)
        {
            return null;
        }

        if (states.TryGetValue(source, out Script? existing))
        {
            return existing;
        }

        Script copy = CreateScript(source);
        // The copy is registered before its steps are copied, so a step that leads back to this
        // same state gets the existing copy instead of recursing again.
        states.Add(source, copy);
        CopyStep(source.GetRootStep(), copy, null, states);

        return copy;
    }

    private static void CopyStep(Step source, Script script, Step? parent, Dictionary<Script, Script> states)
    {
        Step copy = new()
        {
            Id = source.Id,
            ScriptId = source.ScriptId,
            Script = script,
            Parent = parent,
            StepIdParent = parent?.Id,
            Name = source.Name,
            Position = source.Position,
            MethodId = source.MethodId,
            Method = CopyMethod(source.Method),
            StateId = source.StateId,
            State = CopyState(source.State, states),
            IsEnabled = source.IsEnabled,
            Timeout = source.Timeout,
            MaxAttempts = source.MaxAttempts,
            ReportResults = source.ReportResults,
            DiscardGroupOnFail = source.DiscardGroupOnFail,
            RunUntilPassed = source.RunUntilPassed,
            ExecChildrenCond = source.ExecChildrenCond,
            UseChildrenResult = source.UseChildrenResult
        };

        script.Steps.Add(copy);
        // The root has no parent, so it is only added to the script's step list.
        parent?.Children.Add(copy);

        foreach (ParameterValue sourceValue in source.ParameterValues)
        {
            ParameterValue value = new(sourceValue, false)
            {
                Step = copy,
                MethodParameter = CopyParameter(sourceValue.MethodParameter)
            };

            copy.ParameterValues.Add(value);
        }

        foreach (Step child in source.Children.OrderBy(step => step.Position))
        {
            CopyStep(child, script, copy, states);
        }

        // Set last, once Children has been fully filled.
        copy.IsExpanded = source.IsExpanded;
    }

    private static MethodParameter? CopyParameter(MethodParameter? source)
    {
        return source is null ? null : new MethodParameter
        {
            Id = source.Id,
            MethodId = source.MethodId,
            Name = source.Name,
            DataType = source.DataType,
            IsOptional = source.IsOptional,
            Position = source.Position,
            DefaultValue = source.DefaultValue,
            MinValue = source.MinValue,
            MaxValue = source.MaxValue,
            EnumSource = source.EnumSource,
            Parity = source.Parity
        };
    }

    private static Method? CopyMethod(Method? source)
    {
        return source is null ? null : new Method(source)
        {
            Id = source.Id
        };
    }
}
