/*
 * Checks script consistency, step name splitting, composite state indexing and lenient parsing on
 * small in-memory scripts and steps. The Script helper builds one "Main" step whose children are
 * all named "Wait" and differ only by MethodId, so their names alone cannot tell them apart.
 */
using GALMEZA.TestExecutive.DB;
using GALMEZA.TestExecutive.Helpers;
using GALMEZA.TestExecutive.Importing.Utilities;
using GALMEZA.TestExecutive.Utilities;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Utilities;

public class StepAndScriptUtilitiesTests
{
    private static Script Script(params int[] waitMethodIds)
    {
        var script = new Script { Name = "S" };
        var main = new Step { Id = 1, Name = "Main", Script = script };
        script.Steps.Add(main);
        foreach (var methodId in waitMethodIds)
        {
            var wait = new Step { Name = "Wait", MethodId = methodId, Parent = main, Script = script };
            main.Children.Add(wait);
            script.Steps.Add(wait);
        }
        return script;
    }

    [Fact]
    public void ScriptsWithRepeatedSiblingNamesAreComparedStepByStep()
    {
        // Swapping the order of same-named siblings keeps the scripts consistent, while changing
        // one sibling's method does not.
        Assert.True(ScriptUtilities.AreConsistentScripts(Script(1, 2), Script(2, 1)));
        Assert.False(ScriptUtilities.AreConsistentScripts(Script(1, 1), Script(1, 2)));
    }

    [Fact]
    public void AStepNameLosesTheParenthesesOfItsIndex()
    {
        Assert.Equal(Tuple.Create("Wait", 3), StepUtilities.GetNameValuePair("Wait (3)"));
        Assert.Equal(Tuple.Create("Measure", 12), StepUtilities.GetNameValuePair("Measure 12"));
    }

    [Fact]
    public void CompositeStatesEndOutsideTheStepIndexes()
    {
        // With four steps, two state advances leave StepIndex at 4, one past the last valid index
        // 3.
        var helper = new CompositeStateHelper(Enumerable.Range(0, 4).Select(_ => new Step()).ToList());
        helper.SetNextStateIndex();
        helper.SetNextStateIndex();
        Assert.Equal((2, 4), (helper.StatesCount, helper.StepIndex));
    }

    [Fact]
    public void AnOptionalNullableValueThatDoesNotParseIsNull()
    {
        // Unparseable text with a null default and a false third argument yields null.
        Assert.Null(TEParseUtilities.GetOldModelImportedParsedValue<int?>("abc", null, false));
    }
}
