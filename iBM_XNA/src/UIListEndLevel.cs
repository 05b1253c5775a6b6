/*
 * The end-of-level screen is a UIList with one item per EListEndLevelButtons value: Replay, Next,
 * Rate and Quit. Enable resets an intro animation and blocks input. Draw must be called every
 * frame: it advances that animation through the private Update using the game's _deltaTime, then
 * renders either the win panel (time, bonus count, score, medal, stamp) or the failed overlay. The
 * animation moves Time, Flowers, Score, Pause, Medal, Stamp and then Last, and input is re-enabled
 * when Stamp finishes. Button presses mostly set public flags for outside code to poll; Replay
 * instead calls StartReplay directly.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;

namespace iBM_XNA
{
    public class UIListEndLevel : UIList
    {
        // Index          Button      Action displayed
        // 0 - Left       Replay      If failed
        // 1 - Right      Next Level,
        // 2 - Right      Rate,
        // 3 -            Quit
        public UIListEndLevelItem[] _items;
        /// <summary>
        /// Game used for screen size, rendering, frame time and the game view.
        /// </summary>
        Game1 _game;

        /// <summary>
        /// Every large button gets the same 152x51 size and the same UV cell; location is its
        /// top-left corner.
        /// </summary>
        public void InitEndLevelButton(Vector2 location, UIListEndLevelItem item)
        {
            item._rect = new Rect2(location.X, location.Y, 152, 51.0f);
            item._texture = (int) ETextures.UILevelMenu;
            item._uvs = new Rectangle(0, 205, 152, 51);
            item._bEnabled = true;
        }

        #region animation

        enum AnimState : int
        {
            Time = 0,
            Flowers,
            Score,
            Pause,
            Medal,
            Stamp,
            Last
        }

        /// <summary>
        /// Reset to 0 on every state change, so each phase measures its own duration from zero.
        /// </summary>
        AnimState _animState;
        float _animTime;
        /// <summary>
        /// X positions of the three win rows. Despite the numbering, the "second" line is the Time
        /// row, the "first" is the bonus row and the "3rd" is the Score row, which matches the
        /// order they slide in.
        /// </summary>
        float _firstLineOffset;
        float _secondLineOffset;
        float _3rdLineOffset;

        private float _3rdAngle = 0.0f;
        private float _medalAngle = 0.0f;
        private float _medalScale;
        /// <summary>
        /// A negative value skips drawing the medal.
        /// </summary>
        public int _medal;

        public int _score;
        private float _stampAngle = 0.0f;
        private float _stampScale;

        #endregion animation

        #region callbacks

        /// <summary>
        /// Clicks are ignored while a cinematic transition is running. userData is the item index
        /// stored in the constructor, so the cast maps it back to the matching EListEndLevelButtons
        /// value.
        /// </summary>
        private void OnUIButtonSelectCallbackWrapper(int index, object userData)
        {
            if (_game._bCinematicTransitionOut || _game._bCinematicTransitionIn)
                return;

            AudioDevice.Play(ESounds.MenuClick);
            switch ((int)userData)
            {
                case (int)EListEndLevelButtons.Replay: //replay level
                    _game._gameView.StartReplay();
                    break;

                case (int)EListEndLevelButtons.Next: //next level
                    // Next and Rate disable the whole list, which stops Draw and therefore the
                    // animation; Quit only raises its flag and leaves the screen up.
                    _bNextLevel = true;
                    _bEnabled = false;
                    break;

                case (int)EListEndLevelButtons.Rate: //rate level
                    _bEnabled = false;
                    _bRate = true;
                    break;

                case (int)EListEndLevelButtons.Quit: //quit level
                    _bQuit = true;
                    break;
            };
        }

        public bool _bNextLevel;
        public bool _bHasFailed;
        public bool _bReplay;
        public bool _bRate;
        public bool _bQuit;
        #endregion callbacks

        /// <summary>
        /// The list covers the whole screen; positions below are derived from the game width and
        /// height.
        /// </summary>
        public UIListEndLevel(Game1 game)
            : base(new Vector2(0, 0), new Vector2(screenWidth, screenHeight))
        {
            _game = game;
            _bNextLevel = false;
            _bHasFailed = false;
            _bReplay = false;
            _bRate = false;
            _bQuit = false;

            _bAutoLayout = false;
            // A zero alpha keeps the list background invisible on the win screen; Draw swaps in a
            // dark color for the failed overlay.
            _bgColor = new Color(255, 255, 255, 0);
            _bgBorderWidth = 2.0f;
            _itemHighlightedColor = new Color(0, 0, 0);

            Vector2 center = new Vector2(_game.width * 0.5f, _game.height * 0.5f);
            float yOffset = 150.0f;
            // One item is created per enum value below Max, and its array index equals its enum
            // value.
            _items = new UIListEndLevelItem[(int)EListEndLevelButtons.Max];

            for (int i = 0; i < (int)EListEndLevelButtons.Max; ++i)
            {
                _items[i] = new UIListEndLevelItem();
                UIListEndLevelItem item = _items[i];
                // The boxed index is read back by OnUIButtonSelectCallbackWrapper to decide which
                // action to take.
                item._userData = i;
                AddWidget(item);
            }

            //failed buttons
            InitEndLevelButton(new Vector2(center.X-200, center.Y + yOffset), _items[(int)EListEndLevelButtons.Replay]);
            
            //replay
            InitEndLevelButton(new Vector2(center.X+46, center.Y + yOffset), _items[(int)EListEndLevelButtons.Next]);

            //if the level was cleared place that in th right
            InitEndLevelButton(new Vector2(center.X+46, center.Y + yOffset), _items[(int)EListEndLevelButtons.Rate]);

            // Next and Rate were given the same position above. Quit is a smaller 112x24 button
            // near the top-left, with its own UV cell.
            _items[(int)EListEndLevelButtons.Quit]._rect = new Rect2(40, 0, 112, 24);
            _items[(int)EListEndLevelButtons.Quit]._texture = (int)ETextures.UILevelMenu;
            _items[(int)EListEndLevelButtons.Quit]._uvs = new Rectangle(400, 0, 112, 24);
            _items[(int)EListEndLevelButtons.Quit]._bEnabled = true;

            // Rate starts disabled, so only Next responds in the spot the two share.
            _items[(int)EListEndLevelButtons.Rate]._bEnabled = false;
            // Replaces the list's select callback, so every item click goes to the handler above.
            _onSelectCallback = new OnUIListSelectCallback(OnUIButtonSelectCallbackWrapper);
        }

        /// <summary>
        /// Resets the intro so each opening replays it, with input blocked until the stamp lands.
        /// The first and third lines start 200 px off the left edge and the second just past the
        /// right edge. Medal and stamp start 10x size at 240 so they shrink in.
        /// </summary>
        public override void Enable(bool bEnable)
        {
            // Rate is disabled again on every opening, whatever state it was left in.
            _items[(int)EListEndLevelButtons.Rate]._bEnabled = false;
            base.Enable(bEnable);
            _bDisableInput = true;

            _animTime = 0.0f;
            _animState = AnimState.Time;
            _firstLineOffset = -200.0f;
            _secondLineOffset = _game.width + 20; ;
            _3rdLineOffset = -200.0f;
            _medalAngle = 240.0f;
            _medalScale = 10.0f;
            _stampAngle = 240.0f;
            _stampScale = 10.0f;
        }

        /// <summary>
        /// Each phase eases a value toward its target over a fixed duration. lambda is the share of
        /// the phase's remaining time that this frame covers. Example for the 0.2 s Time phase with
        /// 0.05 s frames: remaining times of 0.15 and 0.1 give lambda 1/3 and then 1/2; at 0.05
        /// remaining, time no longer exceeds deltaTime, so lambda stays 1 and the state advances.
        /// Only one phase runs per call.
        /// </summary>
        private void Update(float deltaTime)
        {
            _animTime += deltaTime;
            // The row's resting X is 150 px left of screen center; for an 800 px wide screen that
            // is 250.
            float centerX = _game.width*0.5f - 150.0f;

            #region animateScreen
            if (_animState == AnimState.Time)
            {
                float time = Math.Max(0.2f - _animTime, 0.0f);
                float lambda = 1.0f;
                if (time > deltaTime)
                {
                    lambda = MathHelper.Clamp(deltaTime / time, 0.0f, 1.0f);
                }
                else
                {
                    // The state switches, but the lerp below still runs this frame with lambda 1,
                    // so the row lands exactly on its target.
                    _animState = AnimState.Flowers;
                    _animTime = 0.0f;
                }

                _secondLineOffset = MathUtils.Lerp(_secondLineOffset, centerX, lambda);

                // Returns after each phase, so the next phase starts counting on the following
                // frame.
                return;
            }
            else if (_animState == AnimState.Flowers)
            {
                float time = Math.Max(0.2f - _animTime, 0.0f);
                float lambda = 1.0f;
                if (time > deltaTime)
                {
                    lambda = MathHelper.Clamp(deltaTime / time, 0.0f, 1.0f);
                }
                else
                {
                    _3rdAngle = 0.0f;
                    _animState = AnimState.Score;
                    _animTime = 0.0f;
                }

                _firstLineOffset = MathUtils.Lerp(_firstLineOffset, centerX, lambda);
                return;
            }
            else if (_animState == AnimState.Score)
            {
                float time = Math.Max(0.2f - _animTime, 0.0f);
                float lambda = 1.0f;
                if (time > deltaTime)
                {
                    lambda = MathHelper.Clamp(deltaTime / time, 0.0f, 1.0f);
                    _3rdAngle = 0.0f;
                }
                else
                {
                    _animState = AnimState.Pause;
                    _animTime = 0.0f;
                    _3rdAngle = 0.0f;
                }

                _3rdLineOffset = MathUtils.Lerp(_3rdLineOffset, centerX, lambda);
                return;
            }
            else if (_animState == AnimState.Pause)
            {
                // A 0.1 s hold after the three rows land, before the medal appears.
                if (_animTime > 0.1f)
                {
                    _animState = AnimState.Medal;
                    _animTime = 0.0f;
                }

                return;
            }
            #endregion animateScreen

            #region animateMedal
            if (_animState == AnimState.Medal)
            {
                // The medal phase lasts 0.5 s and brings scale from 10 down to 1.
                float time = Math.Max(0.5f - _animTime, 0.0f);
                float lambda = 1.0f;
                if (time > deltaTime)
                {
                    lambda = MathHelper.Clamp(deltaTime / time, 0.0f, 1.0f);
                }
                else
                {
                    _animState = AnimState.Stamp;
                    _animTime = 0.0f;
                }

                _medalScale = MathUtils.Lerp(_medalScale, 1.0f, lambda);
                _medalAngle = MathUtils.Lerp(_medalAngle, -0.0f, lambda);

                return;
            }

            if (_animState == AnimState.Stamp)
            {
                // The stamp phase lasts 0.4 s and shrinks the stamp from 10 to 0.6.
                float time = Math.Max(0.4f - _animTime, 0.0f);
                float lambda = 1.0f;
                if (time > deltaTime)
                {
                    lambda = MathHelper.Clamp(deltaTime / time, 0.0f, 1.0f);
                }
                else
                {
                    // On landing, the camera shakes, the stamp sound plays and input opens. Last
                    // matches no branch, so later calls only advance _animTime.
                    _game._camera.GenerateShake(6);
                    AudioDevice.Play(ESounds.Stamp);
                    _animState = AnimState.Last;
                    _bDisableInput = false;
                }

                _stampScale = MathUtils.Lerp(_stampScale, 0.6f, lambda);
                _stampAngle = MathUtils.Lerp(_stampAngle, 30.0f, lambda);

                return;
            }

            #endregion animateMedal
        }

        /// <summary>
        /// Returns early while disabled, so the animation advances only while the screen is shown.
        /// </summary>
        public override void Draw(ResourceManager resourceManager)
        {
            if (!_bEnabled)
                return;

            // The animation is driven from Draw with the game's frame delta, not from a separate
            // update.
            Update(_game._deltaTime);

            if (!_bHasFailed)
            {
                _bgColor = new Color(255, 255, 255, 0);
                // The win panel is a 395x205 texture placed about screen center.
                Rect2 uiBg = new Rect2(_game.width * 0.5f - 198, _game.height * 0.5f - 130, 395, 205);
                Rectangle uiBgUVs = new Rectangle(0, 0, 395, 205);
                _game._renderUtils.DrawTextureRect(uiBg, ETextures.UIWin, uiBgUVs, Color.White);

                resourceManager._fontLarge.Render(new Rect2(_game.width * 0.5f - 172, _game.height * 0.5f - 116, 348, 320), Strings.LevelCleared, Font.Alignment.Center, Color.White, Font.Alignment.Top);
            }
            else
            {
                //blend quad
                _bgColor = new Color(0, 0, 0, 120);
                // The failed branch draws a black overlay with alpha 120 using non-premultiplied
                // blending, draws the buttons under that blend, then switches back to AlphaBlend
                // for the text.
                _game._renderUtils.SetBlendState(BlendState.NonPremultiplied);
                _game._renderUtils.DrawSolidRect(_rect, _bgColor, false, Color.White);

                base.Draw(resourceManager);
                _game._renderUtils.SetBlendState(BlendState.AlphaBlend);

                resourceManager._fontLarge.Render(new Rect2(0, _rect._origin.Y + _game.height*0.3f, _game.width, _game.height), Strings.Failed, Font.Alignment.Center, Color.White, Font.Alignment.Top);
            }

            if (!_bHasFailed)
            {
                // Row Y positions relative to screen center: Time at -70, bonus icons at -40,
                // Score at +30.
                float lineOffset = _game.height*0.5f - 70;
                float lineOffsetIcons = _game.height * 0.5f - 40;
                float lineOffsetScore = _game.height*0.5f + 30;
                resourceManager._fontLarge.Render(new Rect2(_secondLineOffset, lineOffset, 348, 320), Strings.Time, Font.Alignment.Left, Color.White, Font.Alignment.Top);
                // F01 keeps one decimal, so 12.345 s shows as 12.3.
                string valueText = string.Format("{0}", _game._gameManager._simulationTime.ToString("F01"));
                resourceManager._fontMediumNoOutline.Render(new Rect2(_secondLineOffset + 160, lineOffset + 4, 348, 320), valueText, Font.Alignment.Left, Color.White, Font.Alignment.Top);

                // More than 5 bonuses shows a single icon with "x N". Otherwise N icons are drawn
                // 63 px apart, so 3 bonuses sit at offsets 0, 63 and 126 with 1 px overlap.
                if (_game._gameManager._numBonusCollected > 5)
                {   
                    _game._renderUtils.DrawTextureRect(new Rect2(_firstLineOffset, lineOffsetIcons, 64, 64), ETextures.Bonus, new Rectangle(0, 0, 64, 64), Color.White);
                    valueText = string.Format("x {0}", _game._gameManager._numBonusCollected);
                    resourceManager._fontMediumNoOutline.Render(new Rect2(_firstLineOffset + 160, lineOffsetIcons + 20, 64, 64), valueText, Font.Alignment.Left, Color.White, Font.Alignment.Top);
                }
                else
                {
                    for (int i = 0; i < _game._gameManager._numBonusCollected; ++i)
                    {
                        _game._renderUtils.DrawTextureRect(new Rect2(_firstLineOffset + i * 63, lineOffsetIcons, 64, 64), ETextures.Bonus, new Rectangle(0, 0, 64, 64), Color.White);
                    }
                }

               resourceManager._fontLarge.Render(new Rect2(_3rdLineOffset, lineOffsetScore, (int)_game.width, (int)_game.height), Strings.Score, Font.Alignment.Left, Color.White, Font.Alignment.Top);
                valueText = string.Format("{0}", _score);
                resourceManager._fontMediumNoOutline.Render(new Rect2(_3rdLineOffset + 160, lineOffsetScore + 4, (int)_game.width, (int)_game.height), valueText, Font.Alignment.Left, Color.White, Font.Alignment.Top);
                Vector2 center = new Vector2(_game.width *0.5f, _game.height * 0.5f);

                //medal
                if (_animState >= AnimState.Medal)
                {
                    // Drawn with angle 0; only _medalScale from the animation is applied.
                    if (_medal >= 0)
                        _game.RenderMedal(_medal, null, center + new Vector2(115, -30), 0.0f, new Vector2(_medalScale, _medalScale));
                }

                if (_animState >= AnimState.Stamp)
                {
                    Rectangle stampUVs = new Rectangle(0, 216, 236, 236);
                    Rect2 stampRect = new Rect2(-118, -118, 236, 236);
                    // The stamp's X offset scales with the ratio of game width to screenHeight.
                    Vector2 stampPosition = new Vector2(_game.width * 0.5f + 90.0f * _game.width / screenHeight, _game.height * 0.5f + 80);
                    _game._renderUtils.DrawTextureOrientedRect(stampRect, stampPosition, 0, new Vector2(_stampScale, _stampScale), ETextures.UILevelMenu, stampUVs);
                }

                // Buttons are drawn last so they sit on top of the panel and text.
                base.Draw(resourceManager);
            }
        }
    }
}
