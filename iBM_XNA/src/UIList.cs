/*
 * Implements a touch-driven list widget whose children are Item widgets laid out in a row or
 * column, scrolled by dragging and tapped to select. Update places every enabled item from the
 * scroll offset _posFirstItem, records where the run ends in _posLastItem, then eases the offset
 * back inside fixed 800x480 screen limits or toward a target set by Focus. The touch methods give
 * child widgets first claim on each touch, turn a drag of more than 8 units into scrolling through
 * UpdateMotion, and report a touch released without movement through OnItemSelected. Draw uses the
 * positions from the latest Update, and an item is tinted as highlighted while it is the list's
 * _selectedItem.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace iBM_XNA
{
    public class UIList : UIWidget
    {
        /// <summary>
        /// OnItemSelected always passes 0 as index, so receivers identify the item only through
        /// userData.
        /// </summary>
        public delegate void OnUIListSelectCallback(int index, object userData);
        public enum Alignment
        {
            Top,
            Bottom,
            Left,
            Right,
            Center
        }

        public enum Direction
        {
            Horizontal,
            Vertical
        }

        public enum Disposition
        {
            Aligned,
            Square,
            CoverFlow
        }

        /// <summary>
        /// Screen size used for hiding items and for scroll limits, whatever the list's own
        /// rectangle is.
        /// </summary>
        public const float screenHeight = 480;
        public const float screenWidth = 800;

        /// <summary>
        /// _disposition is not set here, so it starts as Aligned, the enum's zero value.
        /// </summary>
        public UIList(Vector2 pos, Vector2 size)
            : base()
        {            
            _rect._origin = pos;
            _rect._size = size;

            _posFirstItem = 0;
            _posLastItem = 0;
            _alignment = Alignment.Center;
            _direction = Direction.Vertical;
            _bAcceptInput = true;
            _squareDist = 0;
            _scaledDown = 0.6F;
            _bHasBackground = true;
            _bAutoLayout = true;
            _bCanScroll = false;
            _bAutoScroll = false;
            _bIsSelected = false;
            _bHasInertia = false;
            _bHasFocus = false;
            _bgColor = new Color(255, 255, 255, 128);
            _bgBorderWidth = 0;
            _bgBorderColor = new Color(0, 0, 0);
            _bgTexture = -1;
            _bgUVs = new Rect2(0, 0, 1, 1);
            _itemColor = new Color(255, 255, 255);
            _itemHighlightedColor = new Color(255, 255, 255);
            _space = 4;
            _previousLocation = new Vector2(0, 0);
            _inertia = new Vector2(0, 0);
            _timeTouchesBegan = 0;

            // The default target has an empty body, so selections have no effect until
            // _onSelectCallback is replaced.
            _onSelectCallback = new OnUIListSelectCallback(OnUIListSelectCallbackWrapper);
        }

        public void OnUIListSelectCallbackWrapper(int index, object userData)
        {
        }

        ~UIList()
        {
        }

        public void SetItemSize(Vector2 size)
        {
        }

        public class Item : UIWidget
        {
            public Item()
            {
            }

            /// <summary>
            /// Both tint colours start white in the UIList constructor, so the highlight shows only
            /// after _itemHighlightedColor is changed.
            /// </summary>
            public override void Draw(ResourceManager resourceManager)
            {
                // if selected, display background + highlighted text
                if (((UIList)_owner)._selectedItem == this)
                {
                    resourceManager._game._renderUtils.DrawTextureRect(_rect, (ETextures)_texture, _uvs, ((UIList)_owner)._itemHighlightedColor);
                }
                else
                {
                    resourceManager._game._renderUtils.DrawTextureRect(_rect, (ETextures)_texture, _uvs, ((UIList)_owner)._itemColor);
                }
            }

            public Microsoft.Xna.Framework.Rectangle _uvs;
            public int _texture;
            public object _userData;
        };

        public override void Draw(ResourceManager resourceManager)
        { 
            if (_bEnabled == false)
                return;

            #region Background
            if (_bHasBackground == true)
            {
                if (_bgTexture != -1)
                {
                    SpriteBatch spriteBatch = resourceManager._spriteBatch;
                    // LinearWrap sampling lets _bgUVs beyond the 0..1 range tile the background
                    // texture across the list rectangle.
                    spriteBatch.Begin(SpriteSortMode.Texture, null, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone, null, resourceManager._viewProjection);
                    spriteBatch.Draw(resourceManager._textures[_bgTexture], GetRectangle(), _bgUVs.GetRectangle(), Color.White);
                    spriteBatch.End();
                }
            }
            #endregion

            // Children draw in list order, so later items paint over earlier ones where they
            // overlap.
            foreach (UIWidget child in _widgetChildrenList)
            {
                if (child._bHidden == false && child._bEnabled == true)
                {
                    child.Draw(resourceManager);
                }
            }
        }

        /// <summary>
        /// Passing 0 to Update lays out the items even when the list is disabled, because Update
        /// returns early only for a nonzero deltaTime. The index counts every child, enabled or
        /// not, and the target uses X whatever the direction. Example: _posFirstItem 0 and item X
        /// at 650 gives posItemCenter 250 and target -250, which moves the item's left edge to
        /// screen X 400. An index with no child leaves the old target but still starts the auto
        /// scroll.
        /// </summary>
        public virtual void Focus(int itemIndex)
        {
            Update(0);
            int i = 0;
            foreach (UIWidget child in _widgetChildrenList)
            {
                if (i == itemIndex)
                {
                    float posItemCenter = child._rect._origin.X - (screenWidth * 0.5F);
                    _posAutoScroll = _posFirstItem - posItemCenter;
                    break;
                }
                i++;
            }
            _bAutoScroll = true;
        }

        public virtual void Update(float deltaTime)
        {
            if ((_bEnabled == false && deltaTime != 0))
                return;

            if (_bHasInertia == true)
            {
                // Each call keeps 93% of the last drag delta, so a fling slows down over
                // successive frames whatever deltaTime is.
                _inertia *= 0.93F;
                UpdateMotion(_inertia);
            }

            // Centres items inside the list on both axes; Top and Left drop the offset on one
            // axis, while Bottom and Right get the same centring as Center. Example: list 800x100
            // with largest item 200x80 gives an offset of (300, 10).
            Vector2 deltaSizeItems = (_rect._size - _itemSize) * 0.5F;
            if (_alignment == Alignment.Top)
            {
                deltaSizeItems.Y = 0;
            }
            else if (_alignment == Alignment.Left)
            {
                deltaSizeItems.X = 0;
            }

            float pos = _posFirstItem;
            Vector2 borderPos;
            if (_direction == Direction.Horizontal)
            {
                pos += _rect._origin.X;
                borderPos = new Vector2(pos + deltaSizeItems.X, _rect._origin.Y + deltaSizeItems.Y);
            }
            else
            {
                pos += _rect._origin.Y;
                borderPos = new Vector2(_rect._origin.X + deltaSizeItems.X, pos + deltaSizeItems.Y);
            }
            
            int numVisibles = 0;
            
            foreach (UIWidget child in _widgetChildrenList)
            {
                // The cast throws InvalidCastException if any child is not an Item.
                Item item = (Item)child;
                if (child._bEnabled)
                {
                    if (_bAutoLayout)
                    {
                        item._rect = new Rect2(borderPos.X, borderPos.Y, item._rect._size.X, item._rect._size.Y);

                        // need to hide item if out of bounds ?
                        if (borderPos.X > screenWidth || (borderPos.X + item._rect._size.X) < 0)
                        {
                            item._bHidden = true;
                        }
                        else
                        {
                            item._bHidden = false;
                        }
                    }
                    
                    if (_direction == Direction.Horizontal)
                    {
                        borderPos.X += item._rect._size.X + _space;
                        _posLastItem = borderPos.X;

                        if (_disposition == Disposition.Square)
                        {
                            // numVisibles counts the enabled items already placed, so the offset
                            // alternates +_squareDist, -_squareDist and items zigzag between two
                            // rows.
                            borderPos.Y += (((numVisibles & 1)!=0) ? -1 : 1) * _squareDist;
                        }
                        else if (_disposition == Disposition.CoverFlow)
                        {
                           
                        }
                    }
                    else
                    {
                        borderPos.Y += item._rect._size.Y + _space;
                        _posLastItem = borderPos.Y;
                    }
                    // If no child is enabled, _posLastItem keeps its value from the previous call
                    // before the subtraction below.
                    numVisibles++;
                }
            }
            if (_direction == Direction.Horizontal)
            {
                // _posLastItem becomes relative to the list origin and includes the centring
                // offset and the trailing _space. Example: origin X 0, offset 300, two items 200
                // wide, space 4: 300, 504, 708, so _posLastItem is 708.
                _posLastItem -= _rect._origin.X;
            }
            else
            {
                _posLastItem -= _rect._origin.Y;
            }

            // Scroll
            if (_bAutoScroll == true)
            {
                _posFirstItem = MathUtils.Lerp(_posFirstItem, _posAutoScroll, 0.1F);
                // A new touch on the list cancels the auto scroll at once; otherwise it stops when
                // within 1 unit of the target.
                if (_bIsSelected == true || Math.Abs(_posFirstItem - _posAutoScroll) < 1)
                {
                    _bAutoScroll = false;
                }
            }
            else if (_bCanScroll == true && _bIsSelected == false)
            {
                float screenExtent;
                if (_direction == Direction.Vertical)
                {
                    screenExtent = screenHeight;
                }
                else
                {
                    screenExtent = screenWidth;
                }

                if (_direction == Direction.Vertical)
                {
                    if (_posFirstItem > 0 && _posLastItem > screenExtent)
                    {
                        // Pulled down past its top, the list eases back to start at the top.
                        _posFirstItem = MathUtils.Lerp(_posFirstItem, 0, 0.1F);
                    }
                    else if (numVisibles > 1 && _posFirstItem < 0 && _posLastItem < screenExtent)
                    {
                        _posFirstItem = MathUtils.Lerp(_posFirstItem, 0, 0.1F);
                    }
                    else if (Math.Abs(pos - screenExtent) > 0.001F && _posLastItem > 0 && _posLastItem < screenExtent)
                    {
                        float targetPos = 1;
                        _posFirstItem = MathUtils.Lerp(_posFirstItem, targetPos, 0.1F);
                    }
                }
                else
                {
                    float maxDelta = screenExtent * 0.5F;
                    float minDelta = screenExtent * 0.5F;
                    // A list dragged right by more than half the screen width eases back to 400
                    // and loses its fling.
                    if (_posFirstItem > maxDelta)
                    {
                        _posFirstItem = MathUtils.Lerp(_posFirstItem, maxDelta, 0.1F);
                        _inertia = new Vector2(0, 0);
                    }
                    else if (numVisibles > 1 && _posLastItem < minDelta)
                    {
                        // Shifts the offset so the end of the run lands at 400. Example:
                        // _posFirstItem -500 and _posLastItem 300 give posCrop -400.
                        float posCrop = _posFirstItem + (minDelta - _posLastItem);
                        _posFirstItem = MathUtils.Lerp(_posFirstItem, posCrop, 0.1F);
                        _inertia = new Vector2(0, 0);
                    }
                }
            }
        }

        public override bool TouchesBegan(Vector2 location)
        {
            if (_bEnabled == false || _bDisableInput == true)
                return false;

            if (IsInside(location) == false)
            {
                _bIsSelected = false;
                return false;
            }

            // _bHasMoved is cleared only here, so one drag keeps scrolling for the rest of the
            // touch once UpdateMotion has started it.
            _bHasMoved = false;
            _bIsSelected = true;
            _bHasFocus = true;

            foreach (UIWidget child in _widgetChildrenList)
            {
                if (child._bEnabled && child._bAcceptInput)
                {
                    // A child that consumes the touch skips item selection and leaves
                    // _previousLocation from the earlier touch.
                    if (child.TouchesBegan(location) == true)
                    {
                        return true;
                    }
                }
            }
            UpdateSelection(location);
            _previousLocation = location;
            return true;
        }

        public override bool TouchesMoved(Vector2 location)
        {
            if (_bEnabled == false || _bDisableInput)
                return false;

            // Moves count only for a touch that began inside the list and has not been dragged
            // out.
            if (_bIsSelected == false)
            {
                return false;
            }

            foreach (UIWidget child in _widgetChildrenList)
            {
                if (child._bEnabled && child._bAcceptInput)
                {
                    if (child.TouchesMoved(location) == true)
                    {
                        return true;
                    }
                }
            }

            // The latest drag delta doubles as fling velocity, which Update keeps applying when
            // _bHasInertia is set.
            _inertia = (location - _previousLocation);
            if (UpdateMotion(_inertia) == false)
            {
                UpdateSelection(location);
            }
            if (_selectedItem != null)
            {
                // Dragging outside the list while an item is selected reports it with _bDraggedOut
                // set; the base OnItemSelected ignores the event, so the callback still runs.
                // Clearing _bIsSelected makes later moves and the release of this touch return
                // false.
                if (IsInside(location) == false)
                {
                    UIListEvent evt = new UIListEvent();
                    evt._screenLocation = location;
                    evt._bDraggedOut = true;
                    evt._bOnRelease = false;

                    OnItemSelected(_selectedItem, evt);
                    _bIsSelected = false;
                    _selectedItem = null;
                }
            }
            _previousLocation = location;

            return true;
        }

        public override bool TouchesEnded(Vector2 location)
        {
            if (_bEnabled == false || _bDisableInput == true) 
                return false;
            
            // Focus is dropped before the selection check, so a release after a drag out still
            // clears it.
            _bHasFocus = false;
            {
                if (_bIsSelected == false)
                {
                    return false;
                }

                foreach (UIWidget child in _widgetChildrenList)
                {
                    if (child._bEnabled && child._bAcceptInput)
                    {
                        if (child.TouchesEnded(location) == true)
                        {
                            // A child that consumes the release cancels the item selection, so no
                            // tap is reported.
                            _selectedItem = null;
                        }
                    }
                }

                if (_selectedItem != null)
                {
                    // Only a touch that never scrolled counts as a tap; a scrolled touch clears
                    // the selection instead.
                    if (_bHasMoved == false)
                    {
                        UIListEvent evt = new UIListEvent();
                        evt._screenLocation = location;
                        evt._bDraggedOut = false;
                        evt._bOnRelease = true;
                        OnItemSelected(_selectedItem, evt);
                    }
                    else
                    {
                        _selectedItem = null;
                    }
                }

                _bIsSelected = false;
                // True only when a tap was reported; the item stays _selectedItem and drawn
                // highlighted until the next selection change.
                return (_selectedItem != null);
            }
        }

        public virtual void OnItemSelected(Item selectedItem, UIListEvent evt)
        {
            _onSelectCallback(0, selectedItem._userData);
        }

        public override void Enable(bool bEnable)
        {
            _bEnabled = bEnable;
            // Clearing the selection removes any highlight and stops a pending touch from
            // reporting an item.
            _selectedItem = null;
        }

        public override void AddWidget(UIWidget child)
        {
            base.AddWidget(child);
            // _itemSize grows to the widest and tallest child added and never shrinks; size
            // changes made after adding are not seen.
            _itemSize.X = Math.Max(child._rect._size.X, _itemSize.X);
            _itemSize.Y = Math.Max(child._rect._size.Y, _itemSize.Y);
        }

        public Item UpdateSelection(Vector2 location)
        {
            _selectedItem = null;
            foreach (UIWidget child in _widgetChildrenList)
            {
                UIWidget item = child;

                // Strict comparisons mean a point exactly on an item edge does not hit; the first
                // matching child in list order wins, and hidden items can still match.
                if (item._bEnabled &&
                    item._bIsSelectable &&
                    location.X > item._rect._origin.X &&
                    location.Y > item._rect._origin.Y &&
                    location.X < item._rect._origin.X + item._rect._size.X &&
                    location.Y < item._rect._origin.Y + item._rect._size.Y)
                {
                    // Stopping the fling here keeps a selected item from sliding away under the
                    // finger.
                    _inertia = new Vector2(0, 0);
                    _selectedItem = (Item)item;
                    return _selectedItem;
                }
            }
            return null;
        }

        public virtual bool UpdateMotion(Vector2 vDelta)
        {
            if (_bCanScroll == true)
            {
                // Scrolling starts only after a move longer than 8 units (64 squared); after that
                // every delta of the touch, and any fling, moves the list.
                if ((_bHasMoved == true || vDelta.LengthSquared() > 64))
                {
                    float deltaMotion;
                    if (_direction == Direction.Vertical)
                    {
                        deltaMotion = vDelta.Y;
                        // Motion is halved past the same limits that Update eases back from, which
                        // gives a rubber-band drag.
                        if (_posFirstItem > 0 && _posLastItem > screenHeight)
                        {
                            deltaMotion *= 0.5F;
                        }
                        else if (_posFirstItem < 0 && _posLastItem < screenHeight)
                        {
                            deltaMotion *= 0.5F;
                        }
                    }
                    else
                    {
                        deltaMotion = vDelta.X;
                        float maxDelta = screenWidth * 0.5F;
                        float minDelta = screenWidth * 0.5F;
                        if (_posFirstItem > maxDelta)
                        {
                            deltaMotion *= 0.5F;
                        }
                        else if (_posLastItem < minDelta)
                        {
                            deltaMotion *= 0.5F;
                        }
                    }

                    _posFirstItem += deltaMotion;
                    _bHasMoved = true;
                    // Returning true tells TouchesMoved not to change the selection while
                    // scrolling.
                    return true;
                }
            }
            return false;
        }

        public bool _bHasBackground;
        public float _bgBorderWidth;
        public Color _bgBorderColor;
        public Color _bgColor;
        public int _bgTexture;
        public Rect2 _bgUVs;

        public Color _itemColor;
        public Color _itemHighlightedColor;

        /// <summary>
        /// Largest child size seen by AddWidget, used by Update to centre items.
        /// </summary>
        public Vector2 _itemSize;

        public float _space;

        public Vector2 _scrollPos;
        /// <summary>
        /// Scroll offset along the list direction, added to the origin to place the first item.
        /// </summary>
        public float _posFirstItem;
        /// <summary>
        /// End of the last enabled item plus trailing spacing, relative to the origin, recomputed
        /// by each Update.
        /// </summary>
        public float _posLastItem;
        /// <summary>
        /// Target offset set by Focus and approached while _bAutoScroll is set.
        /// </summary>
        public float _posAutoScroll;
        public bool _bAutoScroll;
        public bool _bHasMoved;
        public double _timeTouchesBegan;

        /// <summary>
        /// Set when a touch begins inside the list and cleared on release or drag out.
        /// </summary>
        public bool _bIsSelected;
        public OnUIListSelectCallback _onSelectCallback;
        public bool _bCanScroll;
        public bool _bAutoLayout;
        public Item _selectedItem;

        /// <summary>
        /// Last touch position, used to turn each move into a delta.
        /// </summary>
        public Vector2 _previousLocation;
        public Vector2 _inertia;
        public bool _bHasInertia;
        public bool _bHasFocus;

        public Direction _direction;
        public Alignment _alignment;
        protected Disposition _disposition;

        /// <summary>
        /// Vertical step between alternating items in the Square disposition.
        /// </summary>
        public float _squareDist;
        public float _scaledDown;
    };
}
