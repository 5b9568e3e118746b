/*
 * Checks that two strings are read from the embedded resources with their expected text.
 */
using GALMEZA.TestExecutive.Properties;
using Xunit;

namespace GALMEZA.TestExecutive.UnitTests.Properties
{
    public class ResourceTests
    {
        [Fact]
        public void TheEmbeddedStringsAreFound()
        {
            Assert.Equal("Reading at nest {0}...", Resource.ReadingAtNest);
            Assert.Equal("A server query failed.", Resource.ServerQueryFailed);
        }
    }
}
