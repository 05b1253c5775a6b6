/*
 * Full-game purchase screen: a full-screen list with two buttons, Continue and Purchase Full Game,
 * drawn over the menu map, a purchase image, a dark overlay and three titled text blocks. What
 * Continue does depends on how the screen was opened: after EnableOnExit it quits the game, after
 * Enable it returns to the main menu. Both entry points cache the purchase texture first, which
 * DrawBG draws every frame.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA
{
    public class PurchaseItem : UIList.Item
    {
        public String _text;
        public int _index;
        private float kButtonWidth = 300;
        public override void Draw(ResourceManager resourceManager)
        {
            UIPurchase pop = (UIPurchase)_owner;
            Vector2 center = _rect.Center();
            Rect2 temp = new Rect2(_rect);
            // The button is drawn 300 wide and 60 tall, centered horizontally on the item and
            // starting 16 above its center; the item's own rectangle is saved in temp and restored
            // at the end, so the stored layout is unchanged after drawing.
            _rect = new Rect2(-kButtonWidth * 0.5f, -16, kButtonWidth, 60);
            _rect._origin += center;
            int stateIndex = Math.Min(_index, 2);
            // The list's selected item gets the focused button tiles, every other item the normal
            // ones.
            if (((UIList)_owner)._selectedItem == this)
            {

                UISkin.RenderTiles(_rect, resourceManager._skin._buttonFocusedTiles, resourceManager._skin._buttonTexture, resourceManager);
            }
            else
            {
                
                UISkin.RenderTiles(_rect, resourceManager._skin._buttonTiles, resourceManager._skin._buttonTexture, resourceManager);
            }

            resourceManager._fontLarge.Render(_rect, _text, Font.Alignment.Center, Color.White, Font.Alignment.Center);
            _rect = temp;
        }
    }
    public class UIPurchase : UIList
    {
        private static int kToolbarUndoTextMaxLength = 10;
        private static float kButtonSpace = 56.0f;
        private static float kButtonWidth = 250;
        public bool _bExit;
        Game1 _game;
        public PurchaseItem[] _items;

        public UIPurchase(Game1 game)
            : base(new Vector2(0, 0), new Vector2(800, 480))
        {
            _game = game;
            _items = new PurchaseItem[2];
            SetSkin(game._resourceManager._skin);
            _bHasBackground = false;
            _bgColor = new Color(0, 0, 0, 0);
            _bgTexture = -1;
            _bCanScroll = false;
            _itemHighlightedColor = Color.White;
            _alignment = Alignment.Top;

            // Items are first stacked 75 apart, then the assignments below replace those
            // rectangles with side-by-side buttons along the bottom of the 800x480 screen.
            for (int i = 0; i < _items.Length; i++)
            {
                _items[i] = new PurchaseItem();
                PurchaseItem item = _items[i];
                item._bEnabled = true;
                item._index = i;
                item._rect = new Rect2(10, _rect._origin.Y + 10 + i * (75), 380, 75);
                AddWidget(item);
            }

            _items[0]._text = Strings.ResourceManager.GetString("Continue");
            _items[0]._rect = new Rect2(10, 395, 380, 75);
            _items[1]._text = Strings.ResourceManager.GetString("Purchase Full Game");
            _items[1]._rect = new Rect2(410, 395, 380, 75);
        }

        public override void OnItemSelected(UIList.Item selectedItem, UIListEvent evt)
        {
            AudioDevice.Play(ESounds.MenuClick);

            PurchaseItem item = (PurchaseItem)selectedItem;

            // Index 0 is Continue and index 1 is Purchase Full Game, as set up in the constructor.
            if (item._index == 0)
            {
                if (_bExit)
                {
                    _game.Exit();
                }
                else
                {
                    Enable(false);
                    _game._menuView._mainMenu.Enable(true);
                }
            }
            else if (item._index == 1)
            {
                _game.PurchaseTheFullGame();
            }
        }

        public void EnableOnExit(bool bEnable)
        {
            _game._resourceManager.CacheTexture(ETextures.Purchase, "ui/Purchase");

            // Calls base.Enable rather than this class's Enable, because the override would reset
            // _bExit to false.
            _bExit = true;
            base.Enable(bEnable);
        }

        public override void Enable(bool bEnable)
        {
            _game._resourceManager.CacheTexture(ETextures.Purchase, "ui/Purchase");
            // Opening through this path makes Continue go back to the main menu instead of
            // quitting.
            _bExit = false;
            base.Enable(bEnable);
        }

        public void DrawHeader(Rect2 rect, String text)
        {
            float kSpaceAfterTitle = 36.0f;
            float kSpaceAfterBlock = 28.0f;

            Color kColor = new Color(255, 0, 120);


            // The title is drawn 36 below the rectangle's current top; the further 28 step is
            // applied after drawing.
            rect._origin.Y += kSpaceAfterTitle;
            _game._resourceManager._fontLarge.Render(rect, text, Font.Alignment.Center, kColor, Font.Alignment.Top);
            rect._origin.Y += kSpaceAfterBlock;
        }

        public void DrawName(Rect2 rect, String text)
        {
            float kSpaceAfterLine = 22.0f;

            _game._resourceManager._fontMediumNoOutline.Render(rect, text, Font.Alignment.Center, Color.White, Font.Alignment.Top);

            rect._origin.Y += kSpaceAfterLine;
        }

        public void DrawBG(ResourceManager resourceManager)
        {
            _game._renderUtils.SetBlendState(BlendState.Opaque);

            _game._menuView._map.Draw(resourceManager);

            // The source covers screenWidth by screenHeight of the purchase texture and is
            // stretched to the game's width and height.
            Rect2 fadeRect = new Rect2(0, 0, screenWidth, screenHeight);
            Rect2 rect = new Rect2(0, 0, _game.width, _game.height);
            _game._renderUtils.DrawTextureRect(rect, ETextures.Purchase, fadeRect.GetRectangle(), Color.White);

            _game._renderUtils.SetBlendState(BlendState.AlphaBlend);
            // A black overlay at alpha 160 darkens everything drawn so far, under the text and
            // buttons.
            _game._renderUtils.DrawSolidOrientedRect(new Rect2(0, 0, _game.width, _game.height), Vector2.Zero, 0.0f, Vector2.One, new Color(0, 0, 0, 160), false, Color.Black);

            Rect2 rectText = new Rect2(0, 50, _game.width, 200);

            DrawHeader(rectText, Strings.ResourceManager.GetString("PurchaseTitle1"));
            DrawName(rectText, Strings.ResourceManager.GetString("PurchaseLine1"));
            DrawName(rectText, Strings.ResourceManager.GetString("PurchaseLine2"));

            DrawHeader(rectText, Strings.ResourceManager.GetString("PurchaseTitle2"));
            DrawName(rectText, Strings.ResourceManager.GetString("PurchaseLine3"));
            DrawName(rectText, Strings.ResourceManager.GetString("PurchaseLine4"));

            DrawHeader(rectText, Strings.ResourceManager.GetString("PurchaseTitle3"));
            DrawName(rectText, Strings.ResourceManager.GetString("PurchaseLine5"));
            DrawName(rectText, Strings.ResourceManager.GetString("PurchaseLine6"));
        }

        public override void Draw(ResourceManager resourceManager)
        {
            // A disabled screen draws nothing, background included.
            if (!_bEnabled)
                return;

            DrawBG(resourceManager);
            base.Draw(resourceManager);
        }
    }
}
