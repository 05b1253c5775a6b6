/*
 * Main menu list drawn over the menu map: Play, Achievements, Leaderboards and Options open their
 * screens by disabling this menu and enabling the target, while item 4 starts the full-game
 * purchase and is enabled only in the trial. Enable also drives the shared back button, turning it
 * off while this menu shows and on when it hides. Each enabled frame, Draw advances the highlight
 * and transition timers and eases three scale values toward _destScale one after another before
 * drawing the items.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA
{
    public class UIMainMenu : UIList
    {
        private static int kToolbarUndoTextMaxLength = 10;
        private static float kButtonSpace = 56.0f;
        private static float kButtonWidth = 250;
        private float _offset;
        Game1 _game;
        public MainMenuItem[] _items;
   
        #region animate logo

        public float _highlightTime;
        public MainMenuItem _highlightedItem;
        public float _transitionTime;
        public float[] _scale;
        public float _destScale;

        #endregion

        public UIMainMenu(Game1 game)
            : base(new Vector2(200, 70), new Vector2(400, 400))
        {
            _game = game;
            _items = new MainMenuItem[(int)EMainMenu.Max];
            _scale = new float[3];
            SetSkin(game._resourceManager._skin);
            _bHasBackground = false;
            _bgColor = new Color(0, 0, 0, 0);
            _bgTexture = -1;
            _bCanScroll = false;
            _itemHighlightedColor = Color.White;
            _alignment = Alignment.Top;

            if (_game._bIsTrial)
                _rect._origin.Y = 50;

            for (int i = 0; i < _items.Length; i++)
            {
                _items[i] = new MainMenuItem();
                MainMenuItem item = _items[i];
                item._bEnabled = true;

                item._index = i;
                // Items stack 75 apart from the menu's top; index 4 is the purchase entry,
                // addressed by number rather than by an EMainMenu value.
                item._rect = new Rect2(_rect._origin.X + 10, _rect._origin.Y + 10 + i * (75), 380, 75);
                AddWidget(item);
            }

            _items[(int)EMainMenu.Play]._text = Strings.ResourceManager.GetString("Play");
            _items[(int)EMainMenu.Achievements]._text = Strings.ResourceManager.GetString("Achievements");
            _items[(int)EMainMenu.Leaderboards]._text = Strings.ResourceManager.GetString("Leaderboard");
            _items[(int)EMainMenu.Options]._text = Strings.ResourceManager.GetString("Options");
            _items[4]._text = Strings.ResourceManager.GetString("Purchase Full Game");
        }

        public override void OnItemSelected(UIList.Item selectedItem, UIListEvent evt)
        {
            AudioDevice.Play(ESounds.MenuClick);

            MainMenuItem item = (MainMenuItem)selectedItem;


            if (item._index == (int)EMainMenu.Play)
            {
                Enable(false);
                // Play switches to the island list and refreshes its contents with
                // UpdateListIsland.
                _game._menuView._listIslands.Enable(true);
                _game._menuView._listIslands.UpdateListIsland();
            }
            else if (item._index == (int)EMainMenu.Options)
            {
                Enable(false);
                _game._menuView._options.Enable(true);
            }
            else if (item._index == (int)EMainMenu.Achievements)
            {
                Enable(false);
                _game._menuView._achievements.Enable(true);
            }
            else if (item._index == (int)EMainMenu.Leaderboards)
            {
                Enable(false);
                _game._menuView._leaderboards.Enable(true);
            }
            else if (item._index == 4)
            {
                _game.PurchaseTheFullGame();
            }
        }

        public override void Enable(bool bEnable)
        {
            if (bEnable)
            {
                // AnimateTouchToStart is called only while the map's flag is unset, so reopening
                // the menu does not call it again.
                if (!_game._menuView._map._bAnimateTouchToStart)
                    _game._menuView._map.AnimateTouchToStart();

                _game._menuView._backButton._bEnabled = false;
                // The purchase entry follows the trial flag each time the menu opens.
                _items[4]._bEnabled = _game._bIsTrial;
            }
            else
            {
                _game._menuView._backButton._bEnabled = true;
            }

            base.Enable(bEnable);
        }

        public void DrawBG(ResourceManager resourceManager)
        {
            _game._renderUtils.SetBlendState(BlendState.Opaque);

            _game._menuView._map.Draw(resourceManager);
            _game._renderUtils.SetBlendState(BlendState.AlphaBlend);
            // A nearly transparent black overlay, alpha 10, lightly dims the map.
            _game._renderUtils.DrawSolidOrientedRect(new Rect2(0, 0, _game.width, _game.height), Vector2.Zero, 0.0f, Vector2.One, new Color(0, 0, 0, 10), false, Color.Black);

            // The 340x170 logo source is drawn at half size in the top-left corner.
            Rectangle source = new Rectangle(0, 0, 340, 170);
            Rect2 rectBG = new Rect2(0, 0, 170, 85);

            _game._renderUtils.DrawTextureRect(rectBG, ETextures.UILogo, source, Color.White);
        }

        public override void Draw(ResourceManager resourceManager)
        {
            if (!_bEnabled)
                return;

            DrawBG(resourceManager);

            float deltaTime = _game._deltaTime;
            float transitionDuration = 0.3f;
            // The three scales begin their transitions in turn, once _transitionTime passes 0,
            // 0.05 and 0.1 seconds.
            float[] kTransitionOffset = new float[3] { 0.0f, 0.05f, 0.1f };
            _transitionTime += deltaTime;
            _highlightTime += deltaTime;
            float lerp = 1.0f;

            for (int i = 0; i < 3; i++)
            {

                float itemTransitionTime = Math.Max(_transitionTime - kTransitionOffset[i], 0.0f);
                float remainTransitionTime = Math.Max(transitionDuration - itemTransitionTime, 0.0f);
                // Before its start a scale keeps its value; after it, each step moves by deltaTime
                // over the time left, so it arrives at _destScale by the end of its 0.3 second
                // window. For example, 0.1 s in with 0.2 s left and a 0.016 s frame gives lerp
                // 0.08; once the time left is no more than one frame, lerp 1 snaps it.
                if (itemTransitionTime < 0.001f)
                    lerp = 0.0f;
                else if (remainTransitionTime > deltaTime)
                    lerp = MathHelper.Clamp(deltaTime / remainTransitionTime, 0.0f, 1.0f);
                else
                    lerp = 1.0f;

                _scale[i] = MathUtils.Lerp(_scale[i], _destScale, lerp);
            }

            base.Draw(resourceManager);
        }

        public void Resize(bool bIsEditor)
        {
            float yStart = 38.0f;

            // Only items 1 onward are laid out; item 0 keeps its rectangle. The height starts at
            // 52 and each enabled item adds 56 and is placed 56 below the previous one from y 38,
            // so four enabled items give height 276 with the last at y 206.
            _rect._size.Y = 52;

            for (int i = 1; i < (int)EMainMenu.Max; i++)
            {
                MainMenuItem item = _items[i];

                
                // Disabled items take no space, so later items move up.
                if (item._bEnabled)
                {
                    item._rect = new Rect2(8, yStart, kButtonWidth, kButtonSpace);
                    yStart += kButtonSpace;
                    _rect._size.Y += kButtonSpace;                
                }
            }        
        }
    }
}
