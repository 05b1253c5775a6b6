using Microsoft.Xna.Framework;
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

        // Every screen draws through RenderUtils: more shapes, textured quads and lines in one
        // frame than its vertex arrays hold go out in several batches.
        [Fact]
        public void DrawingPastTheBatchSizeFlushes()
        {
            RenderUtils r = _f.Game._renderUtils;
            for (int i = 0; i < 2000; i++)
                r.DrawSolidRect(new Rect2(0, 0, 10, 10), Color.White, false, Color.White);
            for (int i = 0; i < 300; i++)
                r.DrawSolidCircle(Vector2.Zero, 5, Vector2.One, Color.White);
            for (int i = 0; i < 2000; i++)
                r.DrawTextureRect(new Rect2(0, 0, 10, 10), ETextures.Cog, new Rect2(0, 0, 1, 1), Color.White);
            for (int i = 0; i < 6000; i++)
                r.DrawSegment(Vector2.Zero, Vector2.One, Color.White);
            r.Flush();
        }
    }
}
