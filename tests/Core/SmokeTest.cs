using Xunit;
namespace ixriTo.Tests.Core
{
    public class SmokeTest
    {
        [Fact]
        public void Runs() { Assert.Equal(4, 2 + 2); }
    }
}
