/*
 * Tests how TreeNodeNavigationLevelSearcher picks a stop for each jump type as nodes are reported
 * with a separation level. Also tests that VirtualNestGroupDefinition validates its unit indices
 * and keeps its own copy of them.
 */
using GALMEZA.TestExecutive.Models;
using GALMEZA.TestExecutive.Tests.Models;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Models
{
    public class NavigationRulesTests
    {
        [Fact]
        public void StepOverStopsOnANewNodeAtTheStartDepthButNotInside()
        {
            var searcher = new TreeNodeNavigationLevelSearcher<string>("a", TreeNodeJumpType.Over);
            // The levels read as steps from the previous node: +1 enters a child, and -1 returns
            // to the start depth, where step-over stops.
            searcher.UpdateCurrentStop("child", new TreeNodeSeparationLevel(1));
            Assert.False(searcher.IsValidStop());
            searcher.UpdateCurrentStop("b", new TreeNodeSeparationLevel(-1));
            Assert.True(searcher.IsValidStop());
            // Once a valid stop is found, later nodes do not replace it.
            searcher.UpdateCurrentStop("c", new TreeNodeSeparationLevel(-1));
            Assert.Equal("b", searcher.CurrentNodeStop);
        }

        [Fact]
        public void StepIntoStopsOnTheFirstNodeReachedAfterTheStart()
        {
            var searcher = new TreeNodeNavigationLevelSearcher<string>("a", TreeNodeJumpType.Into);
            // No stop is valid before any node is reported.
            Assert.False(searcher.IsValidStop());
            searcher.UpdateCurrentStop("child", new TreeNodeSeparationLevel(1));
            Assert.Equal(("child", true), (searcher.CurrentNodeStop, searcher.IsValidStop()));
        }

        [Fact]
        public void StepOutStopsOnlyAboveTheStartDepth()
        {
            var searcher = new TreeNodeNavigationLevelSearcher<string>("a", TreeNodeJumpType.Out);
            // A level of 0 stays at the start depth, which is not enough for step-out.
            searcher.UpdateCurrentStop("b", new TreeNodeSeparationLevel(0));
            Assert.False(searcher.IsValidStop());
            searcher.UpdateCurrentStop("parent", new TreeNodeSeparationLevel(-1));
            Assert.True(searcher.IsValidStop());
        }

        [Fact]
        public void AGroupRefusesDuplicateOrNoIndicesAndCopiesItsInput()
        {
            Assert.Throws<ArgumentException>(() => new VirtualNestGroupDefinition("g", new[] { 1, 2, 2 }));
            Assert.Throws<ArgumentException>(() => new VirtualNestGroupDefinition("g", Array.Empty<int>()));
            // A 301-character name is refused. The later Add shows that the group keeps its own
            // copy of the indices.
            Assert.Throws<ArgumentException>(() => new VirtualNestGroupDefinition(new string('k', 301), new[] { 1 }));
            var indices = new List<int> { 1, 2 };
            var group = new VirtualNestGroupDefinition("g", indices);
            indices.Add(3);
            Assert.Equal(new[] { 1, 2 }, group.UnitIndices);
        }
    }
}
