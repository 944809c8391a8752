/*
 * Unit test for how Utils.LoadResource resolves keys to text.
 */
using DPTopologyApp.Common;
using Xunit;

namespace DPTopologyApp.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void LoadResourceGivesTheTextOrEmpty()
        {
            Assert.Equal("Apply", Utils.LoadResource("Apply"));
            // A missing key must yield an empty string, not null or an exception.
            Assert.Equal("", Utils.LoadResource("NoSuchKey"));
        }
    }
}
