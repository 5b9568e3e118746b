using GALMEZA.TestExecutive.DB;

namespace GALMEZA.TestExecutive.Utilities;

/// <summary>
/// Offers utilities to compare scripts for equivalence.
/// </summary>
public static class ScriptUtilities
{
    /// <summary>
    /// Cheks consisitency for two potential scripts.
    /// </summary>
    /// <param name="existingScript">The existing script.</param>
    /// <param name="importedScript">The new imported script.</param>
    /// <exception cref="InvalidOperationException">Could not get existing or importing main scripts.</exception>
    /// <returns>True if the scripts are consistent, false otherwise.</returns>
    public static bool AreConsistentScripts(Script existingScript, Script importedScript)
    {
        ArgumentNullException.ThrowIfNull(existingScript);
        ArgumentNullException.ThrowIfNull(importedScript);

        // Comparing step counts first is a cheap early exit before the recursive walk of the tree.
        if (existingScript.Steps.Count != importedScript.Steps.Count) return false;

        // A script with no root step throws instead of returning false, because there is no tree
        // to compare.
        var existingMainStep = existingScript.GetRootStep() ?? throw new InvalidOperationException(
            $"Could not get main step for existing script '{existingScript.Name}'.");
        var importedMainStep = importedScript.GetRootStep() ?? throw new InvalidOperationException(
            $"Could not get main step for imported script '{importedScript.Name}'.");

        if (!AreConsistentSteps(existingMainStep, importedMainStep)) return false;

        return true;
    }

    /// <summary>
    /// Checks script step equivalence.
    /// </summary>
    /// <param name="stepOne">The first step node.</param>
    /// <param name="stepTwo">The second step node.</param>
    /// <returns>True if the steps are consistent, false otherwise.</returns>
    private static bool AreConsistentSteps(Step stepOne, Step stepTwo)
    {
        if (!AreConsistentStepsBase(stepOne, stepTwo)) return false;

        if (!AreConsistentParameterValues(stepOne, stepTwo)) return false;

        // The child check is skipped only when both steps are leaves; if only one side has
        // children, the count test inside it fails.
        if (stepOne.Children.Count > 0 || stepTwo.Children.Count > 0)
            if( !HaveConsistentChildren(stepOne, stepTwo)) return false;
        return true;
    }

    /// <summary>
    /// Check children step equivalence .
    /// </summary>
    /// <param name="stepOne">The first step node.</param>
    /// <param name="stepTwo">The second step node.</param>
    /// <returns>True if the childs are consistent, false otherwise.</returns>
    private static bool HaveConsistentChildren(Step stepOne, Step stepTwo)
    {
        if (stepOne.Children.Count != stepTwo.Children.Count) return false;

        // Each child is matched by exact name with a consistent child of the other step that is not
        // matched yet, so siblings may share a name. Order does not matter, but the parent name
        // check is case-insensitive while this lookup is case-sensitive.
        var stepOneChildren = stepOne.Children.ToList();
        foreach (var childStep in stepTwo.Children)
        {
            var stepOneChild = stepOneChildren.FirstOrDefault(k => k.Name == childStep.Name && AreConsistentSteps(k, childStep));
            if (stepOneChild == null) return false;
            stepOneChildren.Remove(stepOneChild);
        }

        return true;
    }

    /// <summary>
    /// Check step equivalence.
    /// </summary>
    /// <param name="stepOne">The first step node.</param>
    /// <param name="stepTwo">The second step node.</param>
    /// <returns>True if the step base is consistent, false otherwise.</returns>
    private static bool AreConsistentStepsBase(Step stepOne, Step stepTwo)
    {
        // Names are compared ignoring case, so "Init" and "INIT" are treated as the same step.
        if (!string.Equals(stepOne.Name, stepTwo.Name, StringComparison.OrdinalIgnoreCase)) return false;
        if (stepOne.IsEnabled != stepTwo.IsEnabled) return false;
        if (stepOne.MethodId != stepTwo.MethodId) return false;
        if (stepOne.StateId != stepTwo.StateId) return false;
        return true;
    }

    /// <summary>
    /// Check step parameter values equivalence.
    /// </summary>
    /// <param name="stepOne">The first step node.</param>
    /// <param name="stepTwo">The second step node.</param>
    /// <returns>True if the parameter values are consistent, false otherwise.</returns>
    private static bool AreConsistentParameterValues(Step stepOne, Step stepTwo)
    {
        // A step with no method has no parameters to compare, so it matches only another step with
        // no method. Its parameter lists are never checked.
        if (!stepOne.MethodId.HasValue) return !stepTwo.MethodId.HasValue;
        if (stepOne.ParameterValues.Count != stepTwo.ParameterValues.Count) return false;

        // Parameter values are keyed by MethodParameterId, so a duplicate id in one step makes
        // ToDictionary throw.
        var stepOneParameterValuesDict = stepOne.ParameterValues.ToDictionary(k => k.MethodParameterId);

        foreach (var parameterValue in stepTwo.ParameterValues)
        {
            if (!stepOneParameterValuesDict.TryGetValue(parameterValue.MethodParameterId, out var existingValue))
                return false;

            // A literal value is compared only when neither side is bound to a data entry. If one
            // side is bound and the other is not, the DataId check below returns false.
            if (!existingValue.DataId.HasValue && !parameterValue.DataId.HasValue)
            {
                if (!existingValue.Value.Equals(parameterValue.Value)) return false;
                continue;
            }

            // When a data binding exists, only the bound DataId is compared and the literal Value
            // is ignored.
            if (existingValue.DataId != parameterValue.DataId) return false;
        }

        return true;
    }
}
