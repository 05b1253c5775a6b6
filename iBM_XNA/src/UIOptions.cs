/*
 * Builds the options screen and the credits screen of the menu. UIOptions places two UIScrollbar
 * widgets for music and effects volume and two OptionsItem buttons. Slider changes are written
 * straight into AudioDevice, and enabling the screen copies the current volumes back into the
 * sliders. Selecting Credits disables the options and enables the menu view's credits widget,
 * which restarts its scroll and moves its text up on every Draw. Both screens draw the menu map
 * with opaque blending first, then switch to alpha blending for the skin and text.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Info;
namespace iBM_XNA
{
    /// <summary>
    /// Scrolling credits screen; `_offset` is the top of the text block and drops by 2 on every
    /// Draw.
    /// </summary>
    public class UICredits : UIWidget
    {
        public UICredits(Game1 game)
        {
            _game = game;
        }

        /// <summary>
        /// The map is drawn with opaque blending, and alpha blending is restored afterwards for
        /// everything drawn on top.
        /// </summary>
        public void DrawBG(ResourceManager resourceManager)
        {
            _game._renderUtils.SetBlendState(BlendState.Opaque);
            _game._menuView._map.Draw(resourceManager);
            _game._renderUtils.SetBlendState(BlendState.AlphaBlend);
        }

        /// <summary>
        /// Renders a pink header 26 units below the rectangle's current top with the large font,
        /// then moves that top down by 48 in total.
        /// </summary>
        public void DrawHeader(Rect2 rect, String text)
        {
            Color col = new Color(255, 0, 120);
            float incBefore = 26;
            float incAfter = 22;
            rect._origin.Y += incBefore;
            _game._resourceManager._fontLarge.Render(rect,
                            text, Font.Alignment.Center, col, Font.Alignment.Top);
            rect._origin.Y += incAfter;
        }

        /// <summary>
        /// Renders a white name at the rectangle's top with the medium font and moves the top down
        /// 22 units.
        /// </summary>
        public void DrawName(Rect2 rect, String text)
        {
            float inc = 22;
            _game._resourceManager._fontMediumNoOutline.Render(rect,
                            text,
                            Font.Alignment.Center,
                            new Color(255, 255, 255),
                            Font.Alignment.Top);
            rect._origin.Y += inc;
        }

        /// <summary>
        /// Every enable or disable resets the scroll start to 350, so reopening the credits starts
        /// the text at y = 350 again.
        /// </summary>
        public override void Enable(bool bEnable)
        {
            _offset = 350;
            base.Enable(bEnable);
        }

        public override void Draw(ResourceManager resourceManager)
        {
            if (_bEnabled == false)
            {
                return;
            }

            DrawBG(resourceManager);
            // Background tiles cover the screen plus 10 units on every side.
            UISkin.RenderTiles(new Rect2(-10, -10, _game.width + 20, _game.height + 20), resourceManager._skin._bgTiles, resourceManager._skin._buttonTexture, resourceManager);
            base.Draw(resourceManager);

            // The text block starts at the current scroll position; after 100 Draw calls it has
            // risen 200 units.
            Rect2 rect = new Rect2(0, _offset, _game.width, 200);
            _offset -= 2;

            DrawHeader(rect, "-= Telnedex =-");
            DrawHeader(rect, "Code & Design");
            DrawName(rect, "Alex Sample");
            DrawName(rect, "Robin Example");

            DrawHeader(rect, "Graphics");
            DrawName(rect, "Alex Sample");

            DrawHeader(rect, "Music & Sound");
            DrawName(rect, "Casey Placeholder aka Demo Beats");

            DrawHeader(rect, "Production");
            DrawName(rect, "Jamie Example");

            DrawHeader(rect, "-= Fentetra Team =-");
            DrawHeader(rect, "Production Team");
            DrawName(rect, "Taylor Sample");
            DrawName(rect, "Morgan Example");
            DrawName(rect, "Jordan Sample");
            DrawName(rect, "Riley Example");
            DrawHeader(rect, "Test Team");
            DrawName(rect, "Avery Sample");
            DrawName(rect, "Quinn Example");
            DrawName(rect, "Drew Sample");
            DrawName(rect, "Parker Example");
            DrawHeader(rect, "Product Planning & Business Team");
            DrawName(rect, "Skyler Sample");
            DrawName(rect, "Reese Example");
            DrawHeader(rect, "Marketing");
            DrawName(rect, "Dana Sample");
            DrawHeader(rect, "Special Thanks");
            DrawName(rect, "Kai Example");
            DrawName(rect, "Rowan Sample");
            DrawName(rect, "Emerson Example");
            DrawName(rect, "Finley Sample");
            DrawName(rect, "Hayden Example");
            DrawName(rect, "Sage Sample");
            DrawHeader(rect, "-= Uses Box2D Physics =-");
        }


        float _offset;
        Game1 _game;
    }

    /// <summary>
    /// Horizontal slider that maps a touch's X position to a value between `_minValue` and
    /// `_maxValue` and reports each change through `_onChangeValueFunction`.
    /// </summary>
    internal class UIScrollbar : UIWidget
    {
        public UIScrollbar()
        {
            _bEnabled = true;
            _bAcceptInput = true;
            _bIsSelected = false;
            _bIsSelectable = false;
            _value = 0;
            _minValue = 0;
            _maxValue = 1;
            // The no-op default handler lets UpdateValue call the delegate without a null check
            // until a caller assigns its own.
            _onChangeValueFunction = OnScrollbarChangeValueWrapper;
        }

        private void OnScrollbarChangeValueWrapper(float value, int userData)
        {
        }

        /// <summary>
        /// Maps X linearly across the widget width and clamps to the range; with origin X 210,
        /// width 380 and range 0 to 1, a touch at X 400 gives (400 - 210) / 380 = 0.5.
        /// </summary>
        private void UpdateValue(Vector2 location)
        {
            _value = ((location.X - _rect._origin.X) * (_maxValue - _minValue) / _rect._size.X) + _minValue;
            _value = MathHelper.Clamp(_value, _minValue, _maxValue);
            _onChangeValueFunction(_value, _userData);
        }

        /// <summary>
        /// A drag starts only on a touch inside the widget; that touch sets the value at once and
        /// marks the bar selected.
        /// </summary>
        public override bool TouchesBegan(Vector2 location)
        {
            if (_bEnabled == false || _bDisableInput == true)
            {
                return false;
            }

            if (!IsInside(location))
            {
                return false;
            }

            UpdateValue(location);
            _bIsSelected = true;
            return true;
        }

        /// <summary>
        /// The value keeps updating only while a drag started by TouchesBegan is active, even after
        /// the finger leaves the widget.
        /// </summary>
        public override bool TouchesMoved(Vector2 location)
        {
            if (_bEnabled == false || _bDisableInput == true)
            {
                return false;
            }

            if (_bIsSelected == true)
            {
                UpdateValue(location);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ends any drag but reports the touch as not handled.
        /// </summary>
        public override bool TouchesEnded(Vector2 location)
        {
            if (_bEnabled == false || _bDisableInput == true)
            {
                return false;
            }

            _bIsSelected = false;
            return false;
        }

        /// <summary>
        /// Draws the bar 22 units below the widget top, under the title, in four texture pieces:
        /// left cap, filled part up to the cursor's middle, empty part up to the right cap, and
        /// right cap. The cursor follows 8 units higher, then the title at the top. Source
        /// rectangles are texture fractions, with element sizes divided by 64.
        /// </summary>
        public override void Draw(ResourceManager resourceManager)
        {
            Rect2 rect = new Rect2(_rect);
            rect._origin.Y += 22;

            float xp = rect._origin.X;
            // The cursor's left edge sits at the value's fraction of the width minus the cursor
            // width, floored at 0; with value 0.5, width 380 and a 40-wide cursor it is at 150.
            float cursorX = (_value - _minValue) / (_maxValue - _minValue) * _rect._size.X - _cursorSize.X;
            cursorX = Math.Max(cursorX, 0);

            rect = new Rect2(xp, rect._origin.Y, kBarElementWidth, kBarElementHeight);
            resourceManager._game._renderUtils.DrawTextureRect(rect, ETextures.UIScrollbar, new Rect2(0 * kBarElementWidth / 64.0f, 0.375f, kBarElementWidth / 64.0f, kBarElementHeight / 64.0f), new Color(255, 255, 255));
            xp += kBarElementWidth;

            rect = new Rect2(xp, rect._origin.Y, Math.Max(cursorX + _cursorSize.X * 0.5f - xp + _rect._origin.X, 0), kBarElementHeight);
            resourceManager._game._renderUtils.DrawTextureRect(rect, ETextures.UIScrollbar, new Rect2(kBarElementWidth / 64.0f, 0.375f, kBarElementWidth / 64.0f, kBarElementHeight / 64.0f), new Color(255, 255, 255));
            xp += cursorX + _cursorSize.X * 0.5f;

            rect = new Rect2(xp, rect._origin.Y, _rect._size.X + _rect._origin.X - xp - kBarElementWidth, kBarElementHeight);
            resourceManager._game._renderUtils.DrawTextureRect(rect, ETextures.UIScrollbar, new Rect2(kBarElementWidth / 64.0f, 0.625f, kBarElementWidth / 64.0f, kBarElementHeight / 64.0f), new Color(255, 255, 255));

            // The right cap is placed from the widget's right edge, independent of the cursor.
            xp = _rect._size.X + _rect._origin.X - kBarElementWidth;

            rect = new Rect2(xp, rect._origin.Y, kBarElementWidth, kBarElementHeight);
            resourceManager._game._renderUtils.DrawTextureRect(rect, ETextures.UIScrollbar, new Rect2(2 * kBarElementWidth / 64.0f, 0.625f, kBarElementWidth / 64.0f, kBarElementHeight / 64.0f), new Color(255, 255, 255));

            rect = new Rect2(_rect._origin.X + cursorX, rect._origin.Y - 8, _cursorSize.X, _cursorSize.Y);
            resourceManager._game._renderUtils.DrawTextureRect(rect, ETextures.UIScrollbar, _cursorUVs, new Color(255, 255, 255));

            rect = new Rect2(_rect);

            resourceManager._fontMediumNoOutline.Render(rect, _title, Font.Alignment.Left,
                            new Color(255, 255, 255),
                            Font.Alignment.Top);
        }

        /// <summary>
        /// `_cursorUVs` selects the cursor's region in the scrollbar texture; UIOptions gives each
        /// bar a different half.
        /// </summary>
        public Rect2 _cursorUVs;
        public Vector2 _cursorSize;
        public float _minValue;
        public float _maxValue;
        public float _value;
        public int _textureSlider;
        public bool _bIsSelected;
        public String _title;
        /// <summary>
        /// `_userData` is passed unchanged to the change handler.
        /// </summary>
        public int _userData;
        public OnScrollbarChangeValue _onChangeValueFunction;

        static float kBarElementWidth = 8;
        static float kBarElementHeight = 16;
    }

    /// <summary>
    /// Options list with hand-placed widgets, since `_bAutoLayout` is turned off in the
    /// constructor.
    /// </summary>
    public class UIOptions : UIList
    {
        private UIScrollbar _musicScrollbar;
        private UIScrollbar _fxScrollbar;
        private float _offset;
        private Game1 _game;

        public OptionsItem[] _items;

        /// <summary>
        /// The slider handlers write the new value straight into AudioDevice and ignore userData.
        /// </summary>
        private void OnSoundFxChange(float value, int userData)
        {
            AudioDevice.VolumeSoundEffects = value;
        }
        private void OnMusicChange(float value, int userData)
        {
            AudioDevice.VolumeMusic = value;
        }

        public UIOptions(Game1 game) : base(new Vector2(0, 0), new Vector2(game.width, game.height))
        {
            _game = game;
            _bAutoLayout = false;
            _bHasBackground = false;
            _bgBorderWidth = 2;

            _itemHighlightedColor = new Color(0, 0, 0);

            // Sliders are 380 wide and buttons 320, each centred on the screen; on an 800-wide
            // screen they start at X 210 and 240. Vertically the music bar sits at 120, the
            // effects bar at 200, and the two buttons at 280 and 360.
            Vector2 itemHG = new Vector2(320, 60);
            Vector2 itemBG = new Vector2(380, 60);
            float opening, offset;
            offset = 120;
            opening = 80.0f;

            // Scrollbars
            _musicScrollbar = new UIScrollbar();
            float scaleFactor = 1;
            _musicScrollbar._rect = new Rect2(game.width * 0.5f - (itemBG.X * 0.5f), offset, itemBG.X, itemHG.Y);
            _musicScrollbar._cursorUVs = new Rect2(0.375f, 0, 0.625f, 0.5f);
            _musicScrollbar._cursorSize = new Vector2(40, 32);
            _musicScrollbar._onChangeValueFunction = OnMusicChange;
            _musicScrollbar._title = Strings.ResourceManager.GetString("Music Volume");
            AddWidget(_musicScrollbar);

            _fxScrollbar = new UIScrollbar();
            _fxScrollbar._rect = new Rect2(game.width * 0.5f - (itemBG.X * 0.5f), offset + (opening * scaleFactor), itemBG.X, itemHG.Y);
            _fxScrollbar._onChangeValueFunction = OnSoundFxChange;
            _fxScrollbar._userData = 1;
            _fxScrollbar._cursorUVs = new Rect2(0.375f, 0.5f, 0.625f, 0.5f);
            _fxScrollbar._cursorSize = new Vector2(40, 32);
            _fxScrollbar._title = Strings.ResourceManager.GetString("Effects Volume");
            AddWidget(_fxScrollbar);

            // Buttons
            _items = new OptionsItem[(int)EOptions.Max];
            int index;
            for (index = 0; index < (int)EOptions.Max; index++)
                _items[index] = new OptionsItem();

            InitOptionsButton(new Vector2(game.width * 0.5f - (itemHG.X * 0.5f), offset + (160.0f * scaleFactor)), (int)EOptions.SoundSwitch);
            AddWidget(_items[(int)EOptions.SoundSwitch]);

            InitOptionsButton(new Vector2(game.width * 0.5f - (itemHG.X * 0.5f), offset + (240.0f * scaleFactor)), (int)EOptions.Credits);
            AddWidget(_items[(int)EOptions.Credits]);
        }

        /// <summary>
        /// Sets the rectangle, enables the item and stores the option index in `_userData`, which
        /// OptionsItem.Draw and OnItemSelected turn back into an EOptions value.
        /// </summary>
        private void InitOptionsButton(Vector2 location, int index)
        {
            UIList.Item item = _items[index];
            item._rect = new Rect2(location.X, location.Y, 320, 60);
            item._userData = index;
            item._bEnabled = true;
        }

        public override void OnItemSelected(UIList.Item selectedItem, UIListEvent evt)
        {
            // The click sound plays for every selected item before the option is handled.
            AudioDevice.Play(ESounds.MenuClick);

            OptionsItem item = (OptionsItem)selectedItem;

            switch ((EOptions)item._userData)
            {
                case EOptions.SoundSwitch:
                    AudioDevice.Enable(!AudioDevice.IsEnable());
                    // Clearing the selection returns the button to its unfocused tiles after the
                    // toggle.
                    _selectedItem = null;
                    break;
                case EOptions.Credits:
                    // The options list is disabled before the credits widget is enabled, and the
                    // credits Enable resets its scroll.
                    Enable(false);
                    _game._menuView._credits.Enable(true);
                    break;
            }
        }

        public override void Enable(bool bEnable)
        {
            // The sliders are reloaded from AudioDevice before enabling, so they show the current
            // volumes.
            if (bEnable)
            {
                _musicScrollbar._value = AudioDevice.VolumeMusic;
                _fxScrollbar._value = AudioDevice.VolumeSoundEffects;
            }

            base.Enable(bEnable);
        }

        public void DrawBG(ResourceManager resourceManager)
        {
            _game._renderUtils.SetBlendState(BlendState.Opaque);
            _game._menuView._map.Draw(resourceManager);
            _game._renderUtils.SetBlendState(BlendState.AlphaBlend);
        }

        public override void Draw(ResourceManager resourceManager)
        {
            if (_bEnabled == false)
                return;

            DrawBG(resourceManager);
            // A fixed 500×170 panel at (150,100) is drawn behind the widgets, then the base list
            // draws them.
            UISkin.RenderTiles(new Rect2(150, 100, 500, 170), resourceManager._skin._bgTiles, resourceManager._skin._buttonTexture, resourceManager);
            base.Draw(resourceManager);
        }
    }
} // namespace
