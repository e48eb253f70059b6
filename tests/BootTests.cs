using Xunit;

namespace DradeNor.Tests
{
    public class BootTests : GameTest
    {
        [Fact]
        public void MenuShowsAfterSplash()
        {
            Boot();
            Run(3f);
            Assert.Contains("PLAY", Screen());
        }
    }
}
