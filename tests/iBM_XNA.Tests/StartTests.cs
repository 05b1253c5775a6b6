using Xunit;

namespace iBM_XNA.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameFixture _f;

        public StartTests(GameFixture f)
        {
            _f = f;
        }

        // Job 1: the program loads its content and opens the main menu.
        [Fact]
        public void StartsToMainMenu()
        {
            Assert.Equal(1000, _f.Game._contentLoadProgress);
            Assert.Same(_f.Game._menuView, _f.StartView);
            Assert.True(_f.StartMainMenuEnabled);
        }
    }
}
