/*
 * A pause overlay is a UIList of PauseMenuItem buttons, one per EPauseMenu value, with Resume and
 * Quit given text. Enable sets or clears the pause, gameplay-disable and hide-interface flags
 * together. Choosing either item unpauses and disables the menu, and Quit also closes the game
 * view. Draw darkens the screen, draws the title and advances a staggered per-item scale animation
 * before base.Draw renders the items. Each item temporarily swaps its layout rect for a fixed-size
 * button rect while drawing.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA
{
    public class PauseMenuItem : UIList.Item
    {
        public string _text;
        public int _index;
        float kButtonWidth = 300;

        public override void Draw(ResourceManager resourceManager)
        {
            // The owner must be a UIPauseMenu; otherwise the cast throws.
            UIPauseMenu _pauseMenu = (UIPauseMenu)_owner;

            Vector2 origin = _rect.Center();
            // The layout rect is saved so it can be put back after drawing with the resized rect.
            Rect2 prevRect = new Rect2(_rect);

            //check if it´s highlighted
            bool bIsHighlighted = false;
            float highlightTime = _pauseMenu._highlightTime;

            if (_pauseMenu._highlightedItem == this)
            {
                bIsHighlighted = true;
            }

            // The drawn button is 300x60, centered horizontally on the layout center and starting
            // 16 px above it; a center of (400, 207) gives an origin of (250, 191).
            _rect = new Rect2(-kButtonWidth * 0.5f, -16, kButtonWidth, 60);
            _rect._origin += origin;

            //this is how we limit the animation
            int index = Math.Min(_index, 2);
            float scale = _pauseMenu._scale[index];

            // Selection wins over highlight, and the highlight look shows only during the first
            // 0.15 s of _highlightTime.
            if (((UIList)_owner)._selectedItem == this)
            {
                UISkin.RenderTiles(_rect, resourceManager._skin._buttonFocusedTiles, resourceManager._skin._buttonTexture, resourceManager);
            }
            else if (bIsHighlighted && highlightTime < 0.15f)
            {
                UISkin.RenderTiles(_rect, resourceManager._skin._buttonHighlightedTiles, resourceManager._skin._buttonTexture, resourceManager);
            }
            else
            {
                UISkin.RenderTiles(_rect, resourceManager._skin._buttonTiles, resourceManager._skin._buttonTexture, resourceManager);
            }

            if (_text != null)
            {
                resourceManager._fontLarge.Render(_rect, _text, Font.Alignment.Center, Color.White, Font.Alignment.Center);
            }

            // Restores the layout rect, so the resized draw rect does not persist between frames.
            _rect = prevRect;
        }
    }

    public class UIPauseMenu : UIList
    {
        float _offset;

        static int kToolbarUndoTextMaxLength = 10;
        static float kButtonSpace = 56;
        static float kButtonWidth = 250;

        Game1 _game;
        public PauseMenuItem[] _items;

        public float _highlightTime;
        public PauseMenuItem _highlightedItem;

        public float _transitionTime;
        public float[] _scale;
        public float _destScale;

        public UIPauseMenu(Game1 game)
            : base(new Vector2(0, -0.5f), new Vector2(screenWidth, screenHeight))
        {
            _game = game;
            
            //2 buttons
            _items = new PauseMenuItem[(int)EPauseMenu.Max];
            // Three entries, matching the three stagger offsets used in Draw.
            _scale = new float[3];

            SetSkin(game._resourceManager._skin);
            _bHasBackground = false;
            _bgColor = new Color(0, 0, 0, 0);
            _bgTexture = (int) ETextures.BallMain;
            _bCanScroll = false;

            //this is the configuration for the buttons
            _itemHighlightedColor = Color.White;
            _alignment = UIList.Alignment.Top;

            for (int i = 0; i < (int)EPauseMenu.Max; ++i)
            {
                _items[i] = new PauseMenuItem();
                PauseMenuItem item = _items[i];
                item._bEnabled = true;
                item._index = i;
                
                // Items are stacked 75 px apart, starting 170 px below the list origin.
                item._rect = new Rect2(_rect._origin.X + 210, _rect._origin.Y + 170 + i * 75, 380, 75);
                AddWidget(item);
            }

            // Labels come from the localized string resources.
            _items[(int)EPauseMenu.Resume]._text = Strings.ResourceManager.GetString("Resume");
            _items[(int)EPauseMenu.Quit]._text = Strings.ResourceManager.GetString("Quit");
        }

        public override void OnItemSelected(UIList.Item selectedItem, UIListEvent evt)
        {
            AudioDevice.Play(ESounds.MenuClick);
            PauseMenuItem item = (PauseMenuItem)selectedItem;
            // Both choices unpause; Enable(false) below also clears the flag.
            _game._bPaused = false;

            if (item._index == (int)EPauseMenu.Resume)
            {
                Enable(false);
            }
            else if (item._index == (int)EPauseMenu.Quit)
            {
                Enable(false);
                _game._gameView.Close();
            }
        }

        /// <summary>
        /// Opening pauses the game, disables gameplay and hides the interface; closing undoes all
        /// three before the base list is toggled.
        /// </summary>
        public override void Enable(bool bEnable)
        {
            if (bEnable)
            {
                _game._gameView._bHideInterface = true;
                _game._gameManager._bDisableGameplay = true;

                _game._bPaused = true;
            }
            else
            {
                _game._gameView._bHideInterface = false;
                _game._gameManager._bDisableGameplay = false;
                _game._bPaused = false;
            }

            base.Enable(bEnable);
        }

        public override void Draw(ResourceManager resourceManager)
        {
            if (!_bEnabled)
                return;

            resourceManager._game._renderUtils.SetBlendState(BlendState.NonPremultiplied);
            // The black overlay at alpha 150 extends 10 px past every screen edge.
            _game._renderUtils.DrawSolidOrientedRect(new Rect2(-10, -10, _game.width + 20, _game.height + 20), Vector2.Zero, 0.0f, Vector2.One, new Color(0, 0, 0, 150), false, Color.Black);
            resourceManager._game._renderUtils.SetBlendState(BlendState.AlphaBlend);

            //render pause title
            resourceManager._fontLarge.Render(new Rect2(0, 90, _game.width, 30), Strings.ResourceManager.GetString("Game Paused"), Font.Alignment.Center, Color.White, Font.Alignment.Center);

            //do animation
            float deltaTime = _game._deltaTime;

            float animTime = 0.3f;
            // Start delays per item, so the three scale animations begin 0.05 s apart.
            float[] itemOffset = { 0, 0.05f, 0.1f };
          
            _transitionTime += deltaTime;
            _highlightTime += deltaTime;

            float lambda = 1;

            for (int i = 0; i < 3; ++i)
            {
                // Example: with _transitionTime 0.1, item 1 has run 0.05 s and has 0.25 s left, so
                // a 0.016 s frame gives lambda 0.064.
                float time = Math.Max(_transitionTime - itemOffset[i], 0.0f);
                float itemAnimTime = Math.Max(animTime - time, 0.0f);

                // Before an item's delayed start, lambda is 0 and its scale stays where it is.
                if (time < 0.001f)
                {
                    lambda = 0;
                }
                else if (itemAnimTime > deltaTime)
                {
                    lambda = MathHelper.Clamp(deltaTime / itemAnimTime, 0.0f, 1.0f);
                }
                else
                {
                    lambda = 1;
                }

                _scale[i] = MathUtils.Lerp(_scale[i], _destScale, lambda);
            }


            // Items are drawn after the scale update, so they read this frame's values.
            base.Draw(resourceManager);
        }
    }
}
