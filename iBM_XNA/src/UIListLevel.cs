/*
 * Shows one island's levels as a horizontal carousel of tiles whose size and height depend on
 * where each tile sits across the screen. The constructor builds a fixed pool of tiles and two
 * curves keyed by a tile center's fraction of screen width, both peaking at 0.5. UpdateListLevel
 * fills the tiles from an island's levels and picks the focused tile. Draw then runs Update every
 * frame: it eases the focused tile toward the center, lines up its neighbours to the right and
 * left, hides those off screen, and may hand focus to a neighbour while the list is flung. Tapping
 * the focused tile starts the cinematic transition into the game.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
    public class UIListLevel:UIList
    {
        Game1 _game;
        public UIListLevelItem[] _items;
        public UIListLevelItem _focusedItem;
        /// <summary>
        /// Maps a tile center's screen-width fraction to tile size.
        /// </summary>
        InterpCurveVector2 _curveSize;
        /// <summary>
        /// Maps the same fraction to the tile's Y position.
        /// </summary>
        InterpCurveFloat _curvePos;
        /// <summary>
        /// Number of tiles in the pool; an island shown must have at most this many levels.
        /// </summary>
        int _numLevels;
        /// <summary>
        /// Shown with _numLevelsInIsland in the corner status box.
        /// </summary>
        int _numUnlockedLevels;
        int _numLevelsInIsland;
        Vector2 _targetPos;
        double _startBlendTime;
        /// <summary>
        /// Scale applied to every tile size and offset, derived from screen proportions in the
        /// constructor.
        /// </summary>
        float _ratioSize;
        bool _bIsEmpty;
        bool _bIsBonusIsland = false;
        bool _bIsBrowsingOnline = false;
        bool _bIsBrowsingLocal = false;
        void OnUIButtonSelectCallbackWrapper(int index, object userData)
        {
            AudioDevice.Play(ESounds.MenuClick);
            int iTmp = (int)userData;
        }
        /// <summary>
        /// Creates numLevels tiles up front and registers each with AddWidget; Focus walks the
        /// widget children while Update walks _items.
        /// </summary>
        public UIListLevel(Game1 game, int numLevels)
            : base(new Vector2(0, 0), new Vector2(screenWidth, screenHeight))
        {
            _game = game;
            _bIsBrowsingOnline = false;
            _bIsBrowsingLocal = false;
            _bIsBonusIsland = false;


            _bgColor = new Color(255, 255, 255, 0);
            _bHasBackground = false;
            _bCanScroll = true;
            _posFirstItem = _game.width * 0.5f;
            _alignment = Alignment.Left;
            _bHasInertia = true;

            _disposition = Disposition.Square;
            _direction = Direction.Horizontal;

            _squareDist = 30;
            _space = 20;
            _curveSize = new InterpCurveVector2(5);
            InterpCurveVector2 curveSize = _curveSize;

            // Halfway between 1 and the width-to-height ratio: if _game.width / screenHeight
            // evaluates to 2, the ratio is 1.5.
            _ratioSize = 1 + ((_game.width / screenHeight) - 1) * 0.5f;

            // Tiles are sized at 0.8 scale everywhere but the middle, where they grow to full size
            // at 0.5 and shrink back by 0.4 and 0.6; with a non-constant interpolation mode, a
            // tile centered at 0.45 is at 0.9 scale.
            curveSize.AppendPoint(0, new Vector2(UIListLevelItem.kItemWidth, UIListLevelItem.kItemHeight) * _ratioSize * 0.8f);
            curveSize.AppendPoint(0.4f, new Vector2(UIListLevelItem.kItemWidth, UIListLevelItem.kItemHeight) * _ratioSize * 0.8f);
            curveSize.AppendPoint(0.5f, new Vector2(UIListLevelItem.kItemWidth, UIListLevelItem.kItemHeight) * _ratioSize * 1f);
            curveSize.AppendPoint(0.6f, new Vector2(UIListLevelItem.kItemWidth, UIListLevelItem.kItemHeight) * _ratioSize * 0.8f);
            curveSize.AppendPoint(1, new Vector2(UIListLevelItem.kItemWidth, UIListLevelItem.kItemHeight) * _ratioSize * 0.8f);

            _curvePos = new InterpCurveFloat(5);
            InterpCurveFloat curvePos = _curvePos;

            // Tiles sit 80 * _ratioSize above mid-screen and rise another 15 * _ratioSize as they
            // reach the center.
            curvePos.AppendPoint(0, (_game.height) * 0.5f - 80 * _ratioSize);
            curvePos.AppendPoint(0.4f, (_game.height) * 0.5f - 80 * _ratioSize);
            curvePos.AppendPoint(0.5f, (_game.height) * 0.5f - 80 * _ratioSize - 15 * _ratioSize);
            curvePos.AppendPoint(0.6f, (_game.height) * 0.5f - 80 * _ratioSize);
            curvePos.AppendPoint(1, (_game.height) * 0.5f - 80 * _ratioSize);

            _numLevels = numLevels;
            _items = new UIListLevelItem[_numLevels];

            for (int i = 0; i < _numLevels; i++)
            {
                _items[i] = new UIListLevelItem();
                UIListLevelItem item = _items[i];
                item._index = i;
                // Placeholder rectangle; Focus and Update overwrite it before the tile is laid out
                // on screen.
                item._rect = new Rect2(0, 0, 100, 160);
                item._medal = -1;
                AddWidget(item);
            }
        }
        /// <summary>
        /// Drags only the focused tile horizontally. Until a move has started, deltas of 10 pixels
        /// or less are ignored; once one passes, _bHasMoved stays set and every later delta
        /// applies. Neighbours follow because Update lays them out from the focused tile.
        /// </summary>
        public override bool UpdateMotion(Vector2 vDelta)
        {
            if (_focusedItem != null && _bCanScroll)
            {

                if (_bHasMoved || Math.Abs(vDelta.X) > 10)
                {
                    _focusedItem._rect._origin.X += vDelta.X;

                    _bHasMoved = true;
                }
            }
            return true;
        }
        /// <summary>
        /// Focuses the itemIndex-th child only if that child is enabled; otherwise nothing gets
        /// focus and the layout is left alone. It then lines up every enabled tile at the curve's
        /// edge size and height, and hides disabled ones.
        /// </summary>
        void Focus(int itemIndex)
        {
            _focusedItem = null;
            int index = 0;
            foreach (UIWidget widget in this._widgetChildrenList) 
            {

                UIListLevelItem item = (UIListLevelItem)widget;

                if (item._bEnabled && index == itemIndex)
                {
                    SetFocusedItem(item);
                    break;
                }
                index++;
            }

            if (_focusedItem == null)
                return;

            Vector2 curPos = new Vector2(0, 0);
            Vector2 curSize = new Vector2(0, 0);

            int ptIdx;
            // Evaluating at 1.0 returns the last curve point, which holds the 0.8-scale edge
            // values; the defaults apply only to an empty curve.
            curSize = _curveSize.Eval(1.0f, curSize, out ptIdx);
            curPos.X = (_game.width - curSize.X) * 0.5f;
            curPos.Y = _curvePos.Eval(1.0f, 120, out ptIdx);
            foreach (UIWidget thisElmt in this._widgetChildrenList) 
            {
                UIListLevelItem item = (UIListLevelItem)thisElmt;

                if (item._bEnabled)
                {
                    Vector2 curSizeItem = _curveSize.Eval(1.0f, curSize, out ptIdx);

                    // The step is added before a tile is placed, so the first enabled tile starts
                    // one tile width plus _space right of the centered position. Example: width
                    // 1280, tile 100 and _space 20 give a centered X of 590 and a first tile at
                    // 710.
                    curPos.X += _space + curSize.X;
                    item._rect = new Rect2(curPos.X, curPos.Y, curSizeItem.X, curSizeItem.Y);
                    item._bHidden = false;
                }
                else
                {
                    item._bHidden = true;
                }
            }
        }

        void SetFocusedItem(UIListLevelItem focusItem)
        {
            if (_focusedItem != focusItem)
            {
                _focusedItem = focusItem;
            }
        }
        public override void Enable(bool bEnable)
        {
            base.Enable(bEnable);
        }
        /// <summary>
        /// Runs once per Draw. It requires _items to hold at least as many tiles as
        /// _game._gameWorld._levels has entries, because the right-hand pass indexes up to that
        /// count.
        /// </summary>
        void Update(float deltaTime)
        {

            if (!_bEnabled)
                return;
            if (_focusedItem == null)
            {
                Focus(0);
            }

            if (_focusedItem == null)
            {
                return;
            }

            if (_bHasInertia)
            {

                // Once inertia falls under 20 it is pinned to plus or minus 2 and no longer moves
                // the tile. Above that it decays by 0.9 per call, regardless of deltaTime, so 100
                // drops below 20 after 16 calls.
                if (Math.Abs(_inertia.X) < 20)
                {
                    _inertia.X = Math.Sign(_inertia.X) * 2.0f;
                }
                else
                {
                    _inertia *= 0.9f;
                    UpdateMotion(_inertia);
                }
            }

            Vector2 curSize = new Vector2(0, 0);
            Vector2 curPos = new Vector2(0, 0);
            // Fraction of screen width at the focused tile's center; a 120-wide tile at X 580 on a
            // 1280 screen gives 640 / 1280 = 0.5, the curve peak.
            float focusPos = (_focusedItem._rect._origin.X + _focusedItem._rect._size.X * 0.5f) / _game.width;
            int ptIdx;
            curPos.Y = _curvePos.Eval(focusPos, 120, out ptIdx);
            curSize = _curveSize.Eval(focusPos, curSize, out ptIdx);

            float finalPos = (_game.width - curSize.X) * 0.5f;
            // Moves 30% of the remaining distance toward the centered X on each call; from 400
            // toward 500 it goes to 430.
            curPos.X = MathUtils.Lerp(_focusedItem._rect._origin.X, finalPos, 0.3f);
            _focusedItem._rect = new Rect2(curPos.X, curPos.Y, curSize.X, curSize.Y);
            _focusedItem._bHidden = false;
            UIListLevelItem nextFocusItem = null;
            UIListLevelItem focusRightItem = null;
            Vector2 curPosLeft = curPos;
            Vector2 curSizeLeft = curSize;
            float delta = 0.2f;
            // Right-hand pass: each enabled tile after the focused one is placed _space past the
            // previous tile, sized and raised according to where its rectangle was before this
            // pass. A tile whose left edge passes the screen width is hidden.
            for (int i = _focusedItem._index; i < _game._gameWorld._levels.Count(); i++)
            {
                UIListLevelItem item = _items[i];
                if (item != _focusedItem)
                {
                    if (item._bEnabled)
                    {
                        if (focusRightItem == null)
                            focusRightItem = item;
                        focusPos = (item._rect._origin.X + item._rect._size.X * 0.5f) / _game.width;
                        curPosLeft.X = curPosLeft.X + _space + curSizeLeft.X;
                        curPosLeft.Y = _curvePos.Eval(focusPos, 120, out ptIdx);
                        curSizeLeft = _curveSize.Eval(focusPos, curSize, out ptIdx);
                        item._rect = new Rect2(curPosLeft.X, curPosLeft.Y, curSizeLeft.X, curSizeLeft.Y);

                        if (item._rect._origin.X > _game.width)
                        {
                            item._bHidden = true;
                        }
                        else
                        {
                            item._bHidden = false;
                        }
                        
                        // While the list is flung left, any right-hand tile centered before 0.7
                        // becomes the candidate; later tiles in the loop overwrite earlier ones.
                        if (focusPos < 0.5f + delta && _inertia.X < -1)
                        {
                            nextFocusItem = item;
                        }

                    }
                    else
                        item._bHidden = true;

                }
            }
            UIListLevelItem FirstItem = null;
            
            curPosLeft = curPos;
            curSizeLeft = curSize;
            // Left-hand pass: the same placement mirrored, subtracting each tile's width and
            // _space, and hiding tiles whose right edge is left of 0.
            for (int i = _focusedItem._index; i >= 0; i--)
            {
                UIListLevelItem item = _items[i];

                if (item != _focusedItem)
                {
                    if (item._bEnabled)
                    {
                        focusPos = (item._rect._origin.X + item._rect._size.X * 0.5f) / _game.width;

                        curSizeLeft = _curveSize.Eval(focusPos, curSize, out ptIdx);
                        curPosLeft.X = curPosLeft.X - (_space + curSizeLeft.X);
                        curPosLeft.Y = _curvePos.Eval(focusPos, 120, out ptIdx);

                        item._rect = new Rect2(curPosLeft.X, curPosLeft.Y, curSizeLeft.X, curSizeLeft.Y);

                        if ((item._rect._origin.X + item._rect._size.X) < 0)
                        {
                            item._bHidden = true;
                        }
                        else
                        {
                            item._bHidden = false;
                        }

                        // Only the nearest enabled tile on the left can take focus, when the list
                        // is flung right and that tile's center is past 0.3; because it is set
                        // after the right-hand pass, it overrides a right-hand candidate.
                        if (FirstItem == null)
                        {
                            FirstItem = item;

                            if (focusPos > 0.5f - delta && _inertia.X > 1)
                            {
                                nextFocusItem = item;
                            }

                        }
                    }
                    else
                        item._bHidden = true;
                }
            }
            if (nextFocusItem != null)
            {

                SetFocusedItem(nextFocusItem);
            }
            
        }

        /// <summary>
        /// Updates the layout before drawing, so tiles are drawn at this frame's positions. Outside
        /// local and online browsing it adds a 208 by 58 box in the bottom-right corner with the
        /// unlocked count, island size and score, for example "3/10 - Score 1500".
        /// </summary>
        public override void Draw(ResourceManager resourceManager)
        {
            if (!_bEnabled)
                return;
            Update(_game._deltaTime);
            
            if (_bIsBrowsingLocal || _bIsBonusIsland)
            {
                _bHasBackground = false;
            }
            else
            {
                _bHasBackground = false;
            }
            base.Draw(resourceManager);
            float width = 208;
            float height = 58;



            if (!_bIsBrowsingLocal && !_bIsBrowsingOnline)
            {
                Vector2 posEnd = new Vector2(_game.width - width, _game.height - height);

                Rect2 rectUV = new Rect2(0, 71, width, height);
                Rect2 posRectMessageBox = new Rect2(posEnd.X, posEnd.Y, width, height);
                resourceManager._game._renderUtils.DrawTextureRect(posRectMessageBox, ETextures.UILevelMenu, rectUV.GetRectangle(), Color.White);
                string s = String.Format("{0}/{1} - Score {2}", _numUnlockedLevels, _numLevelsInIsland, resourceManager._game._gameData._score);
                // The text sits 7 pixels in from the box's left edge and 20 down from its top.
                resourceManager._fontMediumNoOutline.Render(new Rect2(posEnd.X + 7, posEnd.Y + 20, 200, 100), s, Font.Alignment.Left, Color.White, Font.Alignment.Top);
            }
        }

        void HideAllLevels()
        {
            for (int i = 0; i < _numLevels; i++)
            {
                UIListLevelItem item = _items[i];
                item._bEnabled = false;
            }
        }
        /// <summary>
        /// Ignored while the transition into the game is already running. A tap on the focused tile
        /// starts that transition with a 0.5 transition time; a tap on any other tile only moves
        /// focus to it and clears _selectedItem.
        /// </summary>
        public override void OnItemSelected(Item selectedItem, UIListEvent evt)
        {
            if (_game._bCinematicTransitionToGame)
                return;
            if (_selectedItem == _focusedItem)
            {
                AudioDevice.Play(ESounds.MenuClick);
                _game._bCinematicTransitionOut = true;
                _game._bCinematicTransitionToGame = true;
                _game._transitionTime = 0.5f;


            }
            else
            {

                SetFocusedItem((UIListLevelItem)_selectedItem);
                _selectedItem = null;
            }

        }

        /// <summary>
        /// Fills tiles from the island's levels in order, enabling each and storing its level,
        /// name, medal and icon, then disables the rest of the pool. When bFocus is set, focus goes
        /// to the first level whose medal is below zero, or to tile 0 if there is none and at least
        /// one level was filled. The island's level count must not exceed the pool size.
        /// </summary>
        public void UpdateListLevel(int islandIndex, bool bFocus)
        {
            IslandInfo curIsland = _game._gameWorld._islands[islandIndex];

            if (islandIndex != -1)
            {

                _numLevelsInIsland = curIsland.Levels.Length;
                _numUnlockedLevels = curIsland._numUnlocked;
            }

            int lastLevelIndex = -1;

            int count = 0;
            //iterate through all levels in islandData
            foreach (iBM_Data.LevelData level in curIsland.Levels)
            {
                //for live tiles and browsing purposes we don't have LevelInfo defined hence no need...
                LevelInfo lvl = (LevelInfo)level;
                // The explicit cast throws InvalidCastException for a record that is not a
                // LevelInfo, so this check skips only null entries.
                if (lvl != null)
                {
                    

                    UIListLevelItem item = _items[count];

                    item._medal = lvl._medal;
                    if (islandIndex != -1)
                    {

                        bool bUnlocked = false;
                        bUnlocked=true;
                        // Levels with a medal below zero use a fixed icon. Others use their
                        // environment's cell in a grid eight icons wide with 64-pixel cells, so
                        // environment 10 maps to (128, 64).
                        if (bUnlocked)
                        {
                            if (lvl._medal < 0)
                                item._uvs = new Rectangle(448, 0, 64, 64);
                            else
                                item._uvs = new Rectangle((curIsland.environment % 8) * 64, (curIsland.environment / 8) * 64, 64, 64);
                        }
                        
                        if (bUnlocked)
                        {
                            item._texture = 33;
                            item._bEnabled = true;
                            item._level = lvl;

                            // Consumes bFocus, so only the first level with a medal below zero is
                            // focused and the fallback Focus(0) below is skipped.
                            if (bFocus && (item._medal < 0))
                            {

                                Focus(count);
                                bFocus = false;
                            }

                            lastLevelIndex = count;
                            item._levelName = lvl.name;
                        }
                        else
                            item._bEnabled = false;

                    }
                    count++;

                }

            }

            // Tiles after the last filled one are disabled, which hides them on the next layout.
            for (int i = lastLevelIndex + 1; i < _numLevels; i++)
            {
                UIListLevelItem item = _items[i];
                item._bEnabled = false;
            }

            if (bFocus == true && lastLevelIndex != -1)
            {
                Focus(0);
            }

            if (islandIndex != -1)
            {   
                // Points the menu map at the island and turns off its animation flag.
                _game._menuView._map.SetWorld(islandIndex-1, true);
                _game._menuView._map._bAnimate = false;         
            }
        }
    }

}
