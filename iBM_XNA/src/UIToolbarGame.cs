/*
 * Shows an in-game menu panel whose items are indexed by EToolbarGame, and only enabled items get
 * a slot when Resize stacks them. OnItemSelected handles back, quit, reset and an island unlock.
 * Reset hides the toolbar, pauses gameplay and hands over to the game view's question dialog. Each
 * Draw advances the transition and highlight timers and eases three scale values toward
 * _destScale, and Switch(true) restarts them from zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Diagnostics;
using System.Linq;

namespace iBM_XNA
{
    public class UIToolbarGame : UIList
    {
        private static int kToolbarUndoTextMaxLength = 10;
        private static float kButtonSpace = 56.0f;
        private static float kButtonWidth = 180.0f;
        Game1 _game;

        public ToolbarGameItem[] _items;

        public float _highlightTime;
        public ToolbarGameItem _highlightedItem;
        public float _transitionTime;
        public float[] _scale;
        public float _destScale;

        /// <summary>
        /// The first height fits four buttons plus padding, and the Resize call at the end replaces
        /// it.
        /// </summary>
        public UIToolbarGame(Game1 game) : base(new Vector2(4.0f, 4.0f), new Vector2(kButtonWidth + 4.0f + 4.0f, kButtonSpace * 4.0f + 4.0f + 4.0f + 4.0f))
        {
            _game = game;

            _items = new ToolbarGameItem[(int)EToolbarGame.Max];
            _scale = new float[3];

            UISkin skin = new UISkin();

            // Tile UVs are in pixels of this 256x512 texture. The background has three 16-high
            // rows from y 308. The button has three 8/16/8 strips, each 32 high, at 356, 388 and
            // 420 for normal, focused and highlighted.
            skin._textureSize = new Vector2(256.0f, 512.0f);

            skin._bgTexture = (int)ETextures.UI_IG_Toolbar;

            skin._buttonTexture = (int)ETextures.UI_IG_Toolbar;

            {
                float[] heights = { 16.0f, 16.0f, 16.0f };
                UISkin.InitTilesUvs(skin._bgTiles, new Vector2(0.0f, 308.0f), 16.0f, heights);
            }

            {
                float[] heights = { 8.0f, 16.0f, 8.0f };
                UISkin.InitTilesUvs(skin._buttonTiles, new Vector2(0.0f, 356.0f), 16.0f, heights);
                UISkin.InitTilesUvs(skin._buttonFocusedTiles, new Vector2(0.0f, 388.0f), 16.0f, heights);
                UISkin.InitTilesUvs(skin._buttonHighlightedTiles, new Vector2(0.0f, 420.0f), 16.0f, heights);
            }

            SetSkin(skin);

            _bHasBackground = false;
            _bgColor = new Color(0, 0, 0, 0);
            _bgTexture = (int)ETextures.UI_IG_Toolbar;
            _bCanScroll = false;
            _itemHighlightedColor = Color.White;
            _alignment = UIList.Alignment.Top;

            // Every item starts disabled and keeps its index, which OnItemSelected uses to tell
            // items apart.
            for (int i = 0; i < (int)EToolbarGame.Max; ++i)
			{
                _items[i] = new ToolbarGameItem();
                ToolbarGameItem item = _items[i];
                item._bEnabled = false;
                item._index = i;
                AddWidget(item);
			}

            _items[(int)EToolbarGame.Back]._rect = new Rect2(4.0f, 4.0f, 65.0f, 43.0f);
            _items[(int)EToolbarGame.Back]._uvs = new Rectangle(0, 248, 65, 43);

            _items[(int)EToolbarGame.Undo]._text = "Undo";
            _items[(int)EToolbarGame.Redo]._text = "Redo";
            _items[(int)EToolbarGame.Help]._text = "Help";
            _items[(int)EToolbarGame.Edit]._text = "Edit";
            _items[(int)EToolbarGame.Save]._text = "Save";
            _items[(int)EToolbarGame.Rename]._text = "Rename";
            _items[(int)EToolbarGame.Reset]._text = Strings.ResourceManager.GetString("Reset");
            _items[(int)EToolbarGame.DevUnlockIslands]._text = "*AllIslands*";
            _items[(int)EToolbarGame.Quit]._text = Strings.ResourceManager.GetString("Quit");

            _items[(int)EToolbarGame.Reset]._bEnabled = true;
            _items[(int)EToolbarGame.DevUnlockIslands]._bEnabled = false;
            _items[(int)EToolbarGame.Quit]._bEnabled = true;

            Resize(false);
        }

        public override void OnItemSelected(UIList.Item selectedItem, UIListEvent evt)
        {
            AudioDevice.Play(ESounds.MenuClick);

            ToolbarGameItem gameItem = (ToolbarGameItem)selectedItem;
            if (gameItem._index == (int)EToolbarGame.Back) /// close
            {
                Enable(false);
                _game._gameView._menuButton._bEnabled = true;
                _game._gameView._menuButton._bIsToggled = false;
            }
            else if (gameItem._index == (int)EToolbarGame.Quit)
            {
                _game._gameView.Close();
            }
            else if (gameItem._index == (int)EToolbarGame.Reset) /// restart
            {
                Enable(false);
                _game._gameView._menuButton._bEnabled = true;
                _game._gameView._menuButton._bIsToggled = false;
                _game._gameView.SetButtonsVisibility(false);
                _game._gameManager._bDisableGameplay = true;
                _game._bPaused = true;
                // The dialog is enabled before its title and text are set. Enable clears its
                // _bSounds flag so it will draw while gameplay is disabled and the game paused.
                _game._gameView._questionDialog.Enable(true);
                _game._gameView._questionDialog._title = Strings.ResourceManager.GetString("Restart level?");
                _game._gameView._questionDialog._text = Strings.ResourceManager.GetString("EraseAllItems?");
            }
            else if (gameItem._index == (int)EToolbarGame.DevUnlockIslands)
            {
                // Any level whose medal is zero or below is set to 0, so negative values become 0.
                // The world is then updated with -1 and the game data is saved.
                foreach (LevelInfo levelInfo in _game._gameWorld._levels)
                {
                    if (levelInfo._medal <= 0)
                    {
                        levelInfo._medal = 0;
                    }
                }
                _game._gameWorld.Update(-1);
                _game.SaveGameData();
            }
        }

        public override void Draw(ResourceManager resourceManager)
        {
            if (!_bEnabled)
            {
                return;
            }

            float deltaTime = _game._deltaTime;

            float duration = 0.3f;
            // The three scales start easing 0, 0.05 and 0.1 s after the transition reset, each
            // over 0.3 s. Before its start, t is 0, so that scale holds still.
            float[] starts = { 0.0f, 0.05f, 0.1f };

            _transitionTime += deltaTime;
            _highlightTime += deltaTime;

            float t = 1.0f;
            for (int i = 0; i < 3; ++i)
            {
                float time = Math.Max(_transitionTime - starts[i], 0.0f);
                float remainingTime = Math.Max(duration - time, 0.0f);
                if (time < 0.001f)
                {
                    t = 0.0f;
                }
                else if (remainingTime > deltaTime)
                {
                    // Lerping by deltaTime / remainingTime closes the gap in proportion to the
                    // time left. With deltaTime 0.1 and _transitionTime 0.1, scale 0 has 0.2 s
                    // left, so t is 0.5 and the scale moves to 0.5. On the next frame only 0.1 s
                    // remains, so t is 1 and the scale reaches 1.
                    t = MathHelper.Clamp(deltaTime / remainingTime, 0.0f, 1.0f);
                }
                else
                {
                    t = 1.0f;
                }

                _scale[i] = MathUtils.Lerp(_scale[i], _destScale, t);
            }

            Rect2 rect = new Rect2(_rect);
            // The skin background starts 42 px down and is 43 px shorter, so the top strip gets
            // none of it.
            rect._origin.Y += 42.0f;
            rect._size.Y -= 43.0f;

            _skin.RenderBg(rect, resourceManager);

            base.Draw(resourceManager);
        }

        /// <summary>
        /// Enabled items from index 1 on get full-width 56 px slots starting at y 38, and each one
        /// adds 56 to the 52 px base height. With two enabled items they sit at y 38 and 94, and
        /// the height becomes 164. The item at index 0 is never moved.
        /// </summary>
        public void Resize(bool bIsEditor)
        {
            float y = 38.0f;
            _rect._size.Y = 52.0f;
            for (int i = 1; i < (int)EToolbarGame.Max; ++i)
            {
                ToolbarGameItem item =_items[i];
                if (item._bEnabled)
                {
                    item._rect = new Rect2(8.0f, y, kButtonWidth, kButtonSpace);
                    y += kButtonSpace;
                    _rect._size.Y += kButtonSpace;
                }
            }
        }

        public void Switch(bool bOpen)
        {
            _transitionTime = 0.0f;
            _highlightTime = 1e9f;
            // Closing only restarts the timer, and the scales keep easing toward the current
            // _destScale.
            if (bOpen)
            {
                _scale[0] = _scale[1] = _scale[2] = 0.0f;
                _destScale = 1.0f;
            }
        }
    }
}
