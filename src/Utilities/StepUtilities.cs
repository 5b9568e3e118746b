using GALMEZA.Extensions.Enums;
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.DB.Models;
using System.Text.RegularExpressions;
using EnumExtensions = GALMEZA.Extensions.Enums.EnumExtensions;

namespace GALMEZA.TestExecutive.Utilities;

/// <summary>
/// Offers utility functions for steps.
/// </summary>
public static class StepUtilities
{
    /// <summary>
    /// Finds all steps in a tree hierarchy, starting from the specified root node.
    /// </summary>
    /// <param name="root">The root node of the tree structure where the search begins.</param>
    /// <returns>An enumerable collection of all steps found within the tree hierarchy.</returns>
    public static IEnumerable<Step> Find(Step? root)
    {
        // Yields the root first and then each subtree in depth-first pre-order, including disabled
        // steps. A null root yields nothing.
        if (root == null) yield break;

        yield return root;

        if (root.Children == null) yield break;

        // Each level of depth adds a nested iterator, so a very deep tree costs time in proportion
        // to its depth for every step yielded.
        foreach (var node in root.Children.SelectMany(Find)) yield return node;
    }

    /// <summary>
    /// Gets a name value pair from an step name. The index of the step is obtained from outter enclosing parenthesis.
    /// </summary>
    /// <param name="str">The string to evaluate.</param>
    /// <returns>The name/value tuple or null if an error occurs.</returns>
    public static Tuple<string, int>? GetNameValuePair(string str)
    {
        try
        {
            string name;

            // Takes the last run of digits in the string. For "Measure 12", the match is "12".
            var match = Regex.Match(str, @"(\d+)", RegexOptions.RightToLeft).Value;
            if (!string.IsNullOrEmpty(match))
            {
                // Finds the last character that is not a digit, whitespace, parenthesis or '|'. If
                // the digits come after it, they are taken as the index; otherwise the whole
                // string is the name with index -1.
                var letters = Regex.Match(str, @"[^(\d)|(\s)]", RegexOptions.RightToLeft).Value;
                if (string.IsNullOrEmpty(letters))
                    return new Tuple<string, int>(str.Trim(), -1);

                var index = str.LastIndexOf(match);
                // For "Measure 12", the last letter comes before "12", so the name is "Measure"
                // and the index is 12; for "Wait (3)", the opening parenthesis is cut too. For
                // "V12a", the letter comes after the digits, so the result is ("V12a", -1).
                if (str.LastIndexOf(letters) <= index)
                    str = str.Substring(0, index).TrimEnd().TrimEnd('(');
                else
                    return new Tuple<string, int>(str.Trim(), -1);
            }

            name = str.TrimStart();

            if (string.IsNullOrEmpty(name)) return null;
            // A digit run too large for int makes TryParse fail, and the name is returned with
            // index -1.
            if (!string.IsNullOrEmpty(match) && int.TryParse(match, out var stepIndex))
                return new Tuple<string, int>(name.Trim(), stepIndex);
            return new Tuple<string, int>(name.Trim(), -1);
        }
        catch (Exception)
        {
            // Any exception, including a null input, is reported as null rather than thrown.
            return null;
        }
    }

    /// <summary>
    /// Gets all enabled descendants from a specific step.
    /// </summary>
    /// <returns>An enumeration of all enabled descendants of a specific step.</returns>
    /// <exception cref="ArgumentNullException">Step is null.</exception>
    public static IEnumerable<Step> GetFlattenedEnableDescendants(this Step step)
    {
        // Because this is an iterator, the null check runs on the first MoveNext and not at the
        // call.
        if (step == null)
            throw new ArgumentNullException(nameof(step));

        if (step.Children != null)
        {
            // A disabled child hides its whole subtree, even where enabled descendants lie below
            // it.
            if (!step.Children.Any(s => s.IsEnabled)) yield break;
            foreach (var enabledChild in step.Children.Where(s => s.IsEnabled))
            {
                yield return enabledChild;
                foreach (var descendant in GetFlattenedEnableDescendants(enabledChild))
                    yield return descendant;
            }
        }
    }

    /// <summary>
    /// Get all enabled steps from this step, ordered by position.
    /// </summary>
    /// <returns>An enumeration of all enable step, ordered hierarchically by enabled order.</returns>
    /// <exception cref="ArgumentNullException">Step is null.</exception>
    public static IEnumerable<Step> GetOrderedFlattenedEnableDescendants(Step step)
    {
        if (step == null)
            throw new ArgumentNullException(nameof(step));

        if (step.Children != null)
        {
            if (!step.Children.Any(s => s.IsEnabled)) yield break;
            // Siblings are visited in Position order, depth-first, so the result matches the order
            // of execution. Disabled subtrees are skipped entirely.
            foreach (var enabledChild in step.Children.Where(s => s.IsEnabled).OrderBy(s => s.Position))
            {
                yield return enabledChild;
                foreach (var descendant in GetOrderedFlattenedEnableDescendants(enabledChild))
                    yield return descendant;
            }
        }
    }
}
