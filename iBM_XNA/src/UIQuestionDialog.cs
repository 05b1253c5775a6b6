/*
 * Shows a full-screen yes/no dialog on top of UIList, with two 64x64 buttons: cancel (user data 0)
 * and OK (user data 1). A caller enables it and fills _title and _text. Picking a button plays a
 * click, hides the dialog and raises _bCancel or _bOk for the caller to read. Nothing here clears
 * those flags after construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;

namespace iBM_XNA
{
    public class UIQuestionDialog : UIList
    {
        int _currentLine;
        UIList.Item[] _items;

        public String _title;
        public String _text;
        public bool _bOk;
        public bool _bCancel;
        public bool _bSounds;

        Game1 _game;

        public UIQuestionDialog(Game1 game) : base(new Vector2(0.0f, 0.0f), new Vector2(game.width, game.height))
        {
            _game = game;
            _bAutoLayout = false;
            _bgColor = new Color(255, 255, 255, 180);
            // UVs are normalized by a 1024-pixel texture.
            _bgUVs = new Rect2(0.0f, 0.0f, 728.0f / 1024.0f, 920.0f / 1024.0f);
            _itemColor = Color.White;
            _itemHighlightedColor = new Color(255, 255, 255, 128);
            _bOk = false;
            _bCancel = false;

            // Both buttons share one texture and differ only in their UV column.
            _items = new UIList.Item[2];
            for (int i = 0; i < 2; ++i)
            {
                UIList.Item item = _items[i] = new UIList.Item();
                item._bEnabled = true;
                item._texture = (int)ETextures.UICancelOk;
                AddWidget(item);
            }

            // These corner positions, 4 px in from the screen edges, are replaced on every Draw.
            _items[0]._rect = new Rect2(4.0f, game.height - 64.0f - 4.0f, 64.0f, 64.0f);
            _items[0]._uvs = new Rectangle(0, 0, 64, 64);
            _items[0]._userData = 0;

            _items[1]._rect = new Rect2(game.width - 64.0f - 4.0f, game.height - 64.0f - 4.0f, 64.0f, 64.0f);
            _items[1]._uvs = new Rectangle(64, 0, 64, 64);
            _items[1]._userData = 1;
        }

        public override void Draw(ResourceManager resourceManager)
        {
            if (!_bEnabled)
            {
                return;
            }
            // Enable clears _bSounds, so an enabled dialog draws unless _bSounds is set true
            // afterwards.
            if (!_bSounds)
            {
                Rect2 delimiter = new Rect2(0.0f, 0.0f, _game.width, _game.height);
                // Dims the whole screen with half-transparent black, reaching 10 px past each
                // edge.
                _game._renderUtils.DrawSolidOrientedRect(new Rect2(-10.0f, -10.0f, _game.width + 20.0f, _game.height + 20.0f), Vector2.Zero, 0.0f, Vector2.One, new Color(0, 0, 0, 128), false, Color.Black);
                _bHasBackground = false;

                _bgUVs = new Rect2(0.0f, 0.31933594f, 0.9375f, 0.3125f);
                Vector2 screenSize = new Vector2(_game.width, _game.height);
                Vector2 center = screenSize * 0.5f;

                // The panel is screenHeight wide and 320 tall, centred on screen. Both buttons are
                // placed from its origin, cancel at (92, 144) and OK at (310, 144).
                _rect._origin = (screenSize - new Vector2(screenHeight, 320.0f)) * 0.5f;
                _items[0]._rect = new Rect2(92.0f, 144.0f, 64.0f, 64.0f);
                _items[0]._rect._origin = _items[0]._rect._origin + _rect._origin;
                _items[1]._rect = new Rect2(_rect._origin.X + 310.0f, _rect._origin.Y + 160.0f - 16.0f, 64.0f, 64.0f);

                // The list draws first so the text and title render over it.
                base.Draw(resourceManager);

                resourceManager._fontMediumNoOutline.Render(new Rect2(0.0f, center.Y - 50.0f, _game.width, 150.0f), _text, Font.Alignment.Center, Color.White, Font.Alignment.Top);
                resourceManager._fontLarge.Render(new Rect2(0.0f, 100.0f, _game.width, _game.height - 20.0f), _title, Font.Alignment.Center, Color.White, Font.Alignment.Top);
            }
        }

        public override void Enable(bool bEnable)
        {
            _bSounds = false;
            base.Enable(bEnable);
        }

        public override void OnItemSelected(UIList.Item selectedItem, UIListEvent evt)
        {
            AudioDevice.Play(ESounds.MenuClick);

            switch ((int)selectedItem._userData)
            {
                case 0:
                    // _bEnabled is set directly instead of through Enable, so _bSounds stays as it
                    // was. Any other user data value is ignored.
                    _bEnabled = false;
                    _bCancel = true;
                    break;

                case 1:
                    _bEnabled = false;
                    _bOk = true;
                    break;
            }
        }
    }
}
