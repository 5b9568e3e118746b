/*
 * Checks how StepExecutionInput reads its named text values as typed values, and which of those
 * reads throw.
 */
using GALMEZA.TestExecutive.Core.Models;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Core;

public class StepExecutionInputTests
{
    [Fact]
    public void ValuesAreTypedByNameAndMissingOnesAreRequiredOrDefault()
    {
        // Size is padded, Empty is blank and Bad is no number; Missing is never given, so it
        // exercises the absent-name path.
        var input = new StepExecutionInput("Send", new Dictionary<string, string> { ["Size"] = " 4 ", ["Empty"] = "", ["Bad"] = "x" });

        Assert.Equal(4, input.GetStepParameterValue<int>("Size"));
        Assert.Equal((byte)0, input.GetStepParameterValueOrDefault<byte>("Empty"));
        Assert.Null(input.GetStepParameterValue("Missing"));
        Assert.Throws<ArgumentException>(() => input.GetStepParameterValue("Empty", true));
        Assert.Throws<ArgumentException>(() => input.GetStepParameterValue<int>("Missing"));
        Assert.Throws<FormatException>(() => input.GetStepParameterValue<int>("Bad"));
    }
}
