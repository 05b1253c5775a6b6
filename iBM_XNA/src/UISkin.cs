/*
 * Describes a nine-slice UI look and draws it. Each UISkinTiles holds nine source rectangles in
 * texels, which InitTilesUvs lays out as three rows of three. RenderTiles splits a target frame
 * into top, middle and bottom bands and passes each band to RenderLineTiles. RenderLineTiles draws
 * fixed-width corner tiles and stretches the middle tile between them, so borders keep their texel
 * width as the frame grows. All drawing goes through the game's render utilities, reached from the
 * ResourceManager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA {
    public class UISkin
    {
        public UISkinTiles _bgTiles;            // the tiles for the background
        public UISkinTiles _bgFocusedTiles;     // the tiles for the background
        public Vector2 _textureSize;       // as the name suggests
        public int _bgTexture;                  // the id of the bg texture
        public bool _bUseBgTiles;               // say how to render

        public UISkinTiles _buttonTiles;        // tiles for the button
        public UISkinTiles _buttonFocusedTiles;        // tiles for the button
        public UISkinTiles _buttonHighlightedTiles;        // tiles for the button
        public int _buttonTexture;              // the id of the button texture
        public bool _bUseButtonTiles;           // say how to render
        public UISkin() {
            _bgTiles = new UISkinTiles();
            _bgFocusedTiles = new UISkinTiles();
            _buttonTiles = new UISkinTiles();
            _buttonFocusedTiles = new UISkinTiles();
            _buttonHighlightedTiles = new UISkinTiles();
            // Default 128x128; ResourceManager.InitCommon replaces it with 256x512.
            _textureSize = new Vector2(128, 128);
        }
        public static void InitTilesUvs(UISkinTiles tiles, Vector2 upperLeftCorner, float widthSegment, float[] h) {
            // Index i*3+j is row i, column j. All columns share widthSegment, and the row heights
            // come from the first three entries of h. Example: corner (0,108), width 28 and rows
            // of 18 give tile 4 = (28,126,28,18).
            tiles._uvs = new Rect2[9];   // lines * col*
            // top
            float y = 0;
            for (int i = 0; i < 3; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    tiles._uvs[i * 3 + j] = new Rect2(upperLeftCorner.X + widthSegment * j, upperLeftCorner.Y + y, widthSegment, h[i]);
                }
                y += h[i];
            }
        }

        /// <summary>
        /// Draws row line of the tile set across frame. Example: frame x=100 and width 200 with
        /// 28-wide corners give left 100–128, middleStopX 272, middle 128–272 (144 wide) and right
        /// 272–300. All three pieces take the frame's height, so the UV row is stretched
        /// vertically. A frame narrower than both corners together gives the middle a negative
        /// width.
        /// </summary>
        public static void RenderLineTiles(Rect2 frame, UISkinTiles tiles, int line, int texture, ResourceManager resourceManager) {
            // left corner
            Rect2 rectangle = new Rect2();
            Rect2 uv = new Rect2();
            rectangle._origin = frame._origin;
            rectangle._size.X = tiles._uvs[line * 3]._size.X;
            rectangle._size.Y = frame._size.Y;
            uv = tiles._uvs[line * 3];
            resourceManager._game._renderUtils.DrawTextureRect(rectangle, (ETextures)texture, uv.GetRectangle(), Color.White);

            // middle
            float middleStopX = frame._origin.X + frame._size.X - tiles._uvs[line * 3 + 2]._size.X;
            rectangle._origin.X = frame._origin.X + rectangle._size.X;
            rectangle._origin.Y = frame._origin.Y;
            rectangle._size.X = middleStopX - rectangle._origin.X;
            rectangle._size.Y = frame._size.Y;
            uv = tiles._uvs[line * 3 + 1];
            resourceManager._game._renderUtils.DrawTextureRect(rectangle, (ETextures)texture, uv.GetRectangle(), Color.White);

            // right corner
            rectangle._origin.X = middleStopX;
            rectangle._origin.Y = frame._origin.Y;
            rectangle._size.X = tiles._uvs[line * 3 + 2]._size.X;
            rectangle._size.Y = frame._size.Y;
            uv = tiles._uvs[line * 3 + 2];
            resourceManager._game._renderUtils.DrawTextureRect(rectangle, (ETextures)texture, uv.GetRectangle(), Color.White);
        }

        // for bgs
        public static void RenderTiles(Rect2 frame, UISkinTiles tiles, int texture, ResourceManager resourceManager) {
            // The top and bottom bands take the heights of tiles 0 and 6, and the middle band gets
            // what is left. Example: frame y=50, height 100 with rows of 18 gives top 50–68,
            // middle 68–132 and bottom 132–150. Each band starts from a fresh copy, so frame
            // itself is not modified.
            Rect2 rectangle = new Rect2(frame);
            rectangle._size.Y = tiles._uvs[0]._size.Y ;
            RenderLineTiles(rectangle, tiles, 0, texture, resourceManager);

            rectangle = new Rect2(frame);
            rectangle._origin.Y += tiles._uvs[0]._size.Y ;
            rectangle._size.Y -= (tiles._uvs[0]._size.Y + tiles._uvs[6]._size.Y);
            RenderLineTiles(rectangle, tiles, 1, texture, resourceManager);

            rectangle = new Rect2(frame);
            rectangle._origin.Y += frame._size.Y - tiles._uvs[6]._size.Y;
            rectangle._size.Y = tiles._uvs[6]._size.Y;
            RenderLineTiles(rectangle, tiles, 2, texture, resourceManager);
        }
        public void RenderBg(Rect2 rect, ResourceManager resourceManager) {
            RenderTiles(rect, _bgTiles, _bgTexture, resourceManager);
        }
        public void RenderButton(Rect2 rect, bool bHighlighted, ResourceManager resourceManager) {
            // A highlighted button draws the focused tile set.
            if (bHighlighted)
            {
                RenderTiles(rect, _buttonFocusedTiles, _buttonTexture, resourceManager);
            }
            else
            {
                RenderTiles(rect, _buttonTiles, _buttonTexture, resourceManager);
            }
        }
    }
}
