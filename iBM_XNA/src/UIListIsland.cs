/*
 * Runs the island-selection carousel. The constructor builds one item per slot, UpdateListIsland
 * maps the visible islands onto those slots, and Draw calls the private Update each frame to lay
 * the items out before drawing them. Update centres the focused item and sizes and places every
 * other enabled item from two curves keyed on its normalized screen x. It moves focus to a
 * neighbour when swipe inertia carries that neighbour toward the middle. UpdateMotion drags the
 * focused item, and OnItemSelected either refocuses a tapped neighbour or opens the focused
 * island's level list.
 */
using System;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA
{
    public class UIListIsland : UIList
    {
        private Game1 _game;

        public UIListIslandItem[] _items;
        public UIListIslandItem  _focusedItem;

        /// <summary>
        /// Both curves are evaluated at an item's centre x divided by screen width, over 0 to 1.
        /// Size is half the scaled item size at either edge and full size at 0.5. Position is
        /// 40*scale at the edges and 20*scale at the centre, so the middle card is largest and sits
        /// highest.
        /// </summary>
        public InterpCurveVector2 _curveSize;
        public InterpCurveFloat  _curvePos;

        public int _numLevels;

        public bool _bIsShowingBonusIslands;
        public bool _bIsJumping;

        public float _jumpTime;
        public float _jumpHeight;
        public float _jumpAmplitude;

        /// <summary>
        /// Scroll offset of the background texture, decreased every time the background is drawn.
        /// </summary>
        public float _offset;
        /// <summary>
        /// Vertical offset added to every card's curve position, for example 640 / 320 * 100 = 200
        /// on a 640-high screen.
        /// </summary>
        public float kCardHeight;

        public UIListIsland( Game1 game, int numLevels) : base (Vector2.Zero, new Vector2(game.width, game.height))
        {
            _game = game;

            _curveSize = new InterpCurveVector2(3);

            InterpCurveVector2 curveSize = _curveSize;
            float scale = _game.width / screenHeight;
            curveSize.AppendPoint(0f, new Vector2 (UIListIslandItem.kItemWidth*scale, UIListIslandItem.kItemHeight*scale) * 0.5f);
            curveSize.AppendPoint(0.5f, new Vector2 (UIListIslandItem.kItemWidth*scale, UIListIslandItem.kItemHeight*scale) *1);
            curveSize.AppendPoint(1, new Vector2 (UIListIslandItem.kItemWidth*scale, UIListIslandItem.kItemHeight*scale) * 0.5f);

            _curvePos = new InterpCurveFloat(3);

            InterpCurveFloat curvePos = _curvePos;
             scale *= 1f;
            curvePos.AppendPoint(0f, 40f * scale);
            curvePos.AppendPoint(0.5f, 20f * scale);
            curvePos.AppendPoint(1f, 40f * scale);


            kCardHeight = _game.height / 320f * 100f;


            _bHasBackground = false;
            _bgUVs = new Rect2(0f, 0f, 960f/1024f, 640f/1024f);
            _bgColor = new Color(255, 255, 255, 255);

            _bCanScroll = true;
            _posFirstItem = _game.width *.5f;       
            _alignment = Alignment.Left;
            _space = 20f;

            _focusedItem = null;


            _bIsJumping = false;
            _jumpTime = 0f;

            // Starts with a bounce active, so the first centred island jumps when the list
            // appears.
            _bIsJumping = true;

            _jumpAmplitude = 30f;

            _bIsShowingBonusIslands = false;

            _numLevels = numLevels;
            // Update and Focus index this array up to the island count, so numLevels must be at
            // least the number of islands.
            _items = new UIListIslandItem[_numLevels];

            UIListIslandItem item;
            for(int i=0; i < _numLevels; i++)
            {
                _items[i] = new UIListIslandItem(_game);
                item = _items[i];
                // Placeholder size only; Focus and Update replace each enabled item's rect with
                // curve-based sizes.
                item._uvs = new Rectangle(0, 0, 184, 120);
                item._rect = new Rect2(0f, 0f, 184f, 120f);
                item._texture = (int)ETextures.UIIsland_0;
                item._index = i;
                item._medal = -1;
                AddWidget(item);
            }
        }

        /// <summary>
        /// Opaque blend lets the background overwrite the frame, and Draw switches back to
        /// AlphaBlend for the items. _offset drops by 0.2 per call and is kept within 1024 by
        /// GoogleModulo. The u origin is -_offset/512, for example offset 512 gives u = -1.
        /// </summary>
        private void RenderIslandBG()
        {      
            _game._renderUtils.SetBlendState(BlendState.Opaque);

            _offset -= 0.2f;

            _offset = MathUtils.GoogleModulo(_offset, 1024);


            Rect2 uvs = new Rect2(-_offset/512, 120f/1024, 1f, 640f/1024);

            Rect2 rect = new Rect2(0f, 0f, _game.width, _game.height);
            _game._renderUtils.DrawTextureRect(rect, ETextures.UIIslandScrollBG, uvs, Color.White);
        }

        public override void Enable(bool bEnable)
        {
            // Refreshes the items from the game's island data before the base class enables the
            // list, so the enabled and hidden flags are current when it is shown.
            if(bEnable) 
            {
                UpdateListIsland();
            }
            base.Enable(bEnable);
        }

 
        public override void Draw(ResourceManager resourceManager)
        {
            if(_bEnabled == false) return;

            // Layout advances once per drawn frame, using the game's frame delta time.
            Update(_game._deltaTime);

            RenderIslandBG();

            _game._renderUtils.SetBlendState(BlendState.AlphaBlend);

            int numItemDrawn = 0;        
            foreach (UIList.Item item in _widgetChildrenList)
            {
                if(item._bHidden == false && item._bEnabled == true)
                {
                    item.Draw(resourceManager);
                    numItemDrawn++;
                }
            }

            Color orange = new Color(50, 77, 107);

             Font font = resourceManager._fontMediumNoOutline;


            {
                {
                    if (_focusedItem != null)
                    {
                        float stripY = _game.height - 62;
                        float margin = 10f;

                        {
                            Rect2 dstRect = new Rect2 (0, 140, _game.width, 100);


                                resourceManager._fontLarge.Render (dstRect, _focusedItem._name, Font.Alignment.Center, Color.White, Font.Alignment.Top);
                            }

                        {
                            Rectangle srcRect = new Rectangle (0, 326, 480, 58);
                            Rect2 dstRect = new Rect2 ((_game.width - 640) * 0.5f, stripY, 640, 58);
                            resourceManager._game._renderUtils.DrawTextureRect (dstRect, ETextures.UIIslandBG, srcRect, Color.White);
                        }

                        {
                            Rect2 dstRect = new Rect2 (margin, stripY + 8, _game.width - 2 * margin, 100);
                            string info;

                            {
                                Rect2 bgRect = new Rect2 ((_game.width - 640) * 0.5f, stripY, 640, 58);



                                // A locked island shows the formatted unlock message with the
                                // remaining level count and the island name. An unlocked island
                                // shows the resource string whose key is _info.
                                if (_focusedItem._numLevelsToUnlock > 0)
                                {
                                    info = String.Format (Strings.NeedXLevelToUnlock, _focusedItem._numLevelsToUnlock, _focusedItem._name);
                                }
                                else
                                {
                                    info = Strings.ResourceManager.GetString(_focusedItem._info);
                                }
                                    

                                // Text that wraps past one line is drawn from the top of the
                                // 58-high strip. A single line goes in the margin-inset rect,
                                // which ends 16 units below the strip top after the extra shift
                                // below.
                                if (resourceManager._fontDefaultText.CountNumberOfLines (bgRect, info, Font.Alignment.Center) > 1)
                                {                                    
                                        resourceManager._fontDefaultText.Render (bgRect, info, Font.Alignment.Center, Color.White, Font.Alignment.Top);                                    
                                }
                                else
                                {
                                    dstRect._origin.Y += 8;
                                    resourceManager._fontDefaultText.Render(dstRect, info, Font.Alignment.Center, Color.White, Font.Alignment.Top);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once a drag exceeds 10 units horizontally, _bHasMoved latches and later deltas move the
        /// focused item directly, even small ones. Every path returns true.
        /// </summary>
        public override bool UpdateMotion(Vector2 vDelta)
        {
            if (_focusedItem != null && _bCanScroll)
            {
                if (_bHasMoved || Math.Abs(vDelta.X) > 10f)
                {
                    _focusedItem._rect._origin.X += vDelta.X;
                    _bHasMoved = true;
                    return true;
                }
            }
            return true;
        }


        /// <summary>
        /// Focus goes to the first enabled child in list order. Every child is cast to
        /// UIListIslandItem, so a child of any other type throws.
        /// </summary>
        private void Focus()
        {
            _focusedItem = null;

            UIListIslandItem item;
            foreach(UIWidget child in _widgetChildrenList)
            {
                item = (UIListIslandItem)child;
                if(item._bEnabled)
                {
                    _focusedItem = item;
                    break;
                }
            }

            if(!(_focusedItem == null))
            {
                Vector2 offsetVector = Vector2.Zero;
                Vector2 size = Vector2.One;

                    int index = 0;
                    // Curve end point 1, so this is the half-size edge size.
                    size = _curveSize.Eval(1f, size, out index);   

                offsetVector.X = (_game.width-size.X)*.5f;
                offsetVector.Y = _curvePos.Eval(1f, 20f * (int)Math.Floor(_game.height/320f), out index); 

                // Each later enabled item gets the same slot, one spacing plus one size right of
                // the centred x. The next Update spreads them out using their positions.
                for(int islandIndex = _focusedItem._index; islandIndex < _game._gameWorld._islands.Count(); islandIndex++) 
                {
                     UIListIslandItem nextItem = _items[islandIndex];

                    if(nextItem._bEnabled == true)
                    {
                            int index2 = index;
                            Vector2 sizeK = _curveSize.Eval(1f, size, out index2);            
                            nextItem._rect = new Rect2(offsetVector.X + _space + size.X, offsetVector.Y, sizeK.X, sizeK.Y);   
                            nextItem._bHidden = false;  
                    } else {
                        nextItem._bHidden = true;
                    }
                } 
            }          
        }


        /// <summary>
        /// Focus is retried every call while it is null, so the list stays empty until
        /// UpdateListIsland enables an item.
        /// </summary>
        private void Update(float deltaTime)
        {
            if(_bEnabled == false)
            {
                return;
            }

            if(_focusedItem == null)
            {
                Focus();
            }

            if(_focusedItem == null)
            {
                return;
            }

            Vector2 offsetPos = Vector2.Zero;
            Vector2 offsetSize = Vector2.One;


            // Normalized centre of the focused card. For example, centre x 240 on a 480-wide
            // screen gives f = 0.5, which yields full size and the 20*scale offset.
            float f = (_focusedItem._rect._origin.X + _focusedItem._rect._size.X * .5f) / _game.width;
            int index;
            offsetPos.Y = _curvePos.Eval(f, 20f, out index) + kCardHeight; 
            offsetSize = _curveSize.Eval(f, offsetSize, out index);   

            float newOffsetX = (_game.width-offsetSize.X)*.5f;

            // When _bIsSelected is false, the card eases 20% of the remaining distance toward the
            // centred x on each call. For example, origin 100 with target 300 gives 140.
            if(_bIsSelected == false)
            {
                offsetPos.X = MathHelper.Lerp(_focusedItem._rect._origin.X, newOffsetX, 0.2f);
            } else {
                offsetPos.X = _focusedItem._rect._origin.X;
            }

            _jumpHeight = 0f;
            // A new bounce starts only once the card is within 10 units of centre and no bounce is
            // running. Changing focus clears _bIsJumping so the next item can bounce.
            if(_bIsJumping ==false && _bIsSelected == false && Math.Abs(offsetPos.X - newOffsetX) < 10)
            {
                _jumpTime = 0f;
                _bIsJumping = true;
                _jumpAmplitude = 30f;
            }

            // Height is |sin(7t) * amplitude|, and the amplitude shrinks by 10% each call. After
            // ten calls it is about 30 * 0.35, roughly 10.5.
            if(_bIsJumping)
            {
                _jumpTime += deltaTime;
                _jumpHeight = Math.Abs((float)(Math.Sin(_jumpTime * 7) * _jumpAmplitude));
                _jumpAmplitude *= 0.9f;
            }



            _focusedItem._rect = new Rect2 (offsetPos.X, offsetPos.Y, offsetSize.X, offsetSize.Y);
            _focusedItem._bHidden = false;

            UIListIslandItem newFocusItem = null;
            UIListIslandItem firstRightItem = null;

            Vector2 offsetVector = offsetPos;
            Vector2 size = offsetSize;

            // right
            for(int islandIndex = _focusedItem._index; islandIndex < _game._gameWorld._islands.Count(); islandIndex++) 
            {
                UIListIslandItem nextItem = _items[islandIndex];

                if(nextItem != _focusedItem) // right side
                {                   
                    if(nextItem._bEnabled == true)
                    {                      
                        if(firstRightItem == null)
                        {
                            firstRightItem = nextItem;
                        }

                        // The f value comes from the item's rect of the previous frame, so curve
                        // sizes and heights settle over successive frames as items slide.
                        f = (nextItem._rect._origin.X + nextItem._rect._size.X * .5f) / _game.width;

                            // This advances by the previous card's width, then takes this card's
                            // size from the curve.
                            offsetVector.X += _space + size.X;
                            offsetVector.Y = _curvePos.Eval(f, 120f, out index) + kCardHeight;
                            size = _curveSize.Eval(f, offsetSize, out index); 
                        {
                            nextItem._rect = new Rect2(offsetVector.X, offsetVector.Y, size.X, size.Y);   
                            nextItem._bHidden = false;
                        }

                        // With a leftward swipe (inertia.X below -1), any right-side item whose
                        // centre is left of 0.8 becomes a candidate, and the last one found wins.
                        if(f < 0.8f && _inertia.X < -1f)
                        {
                            newFocusItem = nextItem;                         
                        }
                    }
                    else 
                    {
                        nextItem._bHidden = true;
                    }
                 } 
            }

            //left
            UIListIslandItem firstLeftItem = null;
            offsetVector = offsetPos;
            size = offsetSize;
            // The left pass runs after the right pass, so a left candidate overrides a right one.
            for(int islandIndex = _focusedItem._index; islandIndex >= 0; islandIndex--) 
            {
                UIListIslandItem nextItem = _items[islandIndex];

                if(nextItem != _focusedItem) // left side
                {
                    if(nextItem._bEnabled == true)
                    {
                        f = (nextItem._rect._origin.X + nextItem._rect._size.X * .5f) / _game.width;
                        // Unlike the right pass, the size is computed first, so each card steps
                        // left by its own width.
                        size = _curveSize.Eval(f, offsetSize, out index);  

                            offsetVector.X -= (_space + size.X);
                            offsetVector.Y = _curvePos.Eval(f, 120f, out index) + kCardHeight;
                        {
                            nextItem._rect = new Rect2(offsetVector.X, offsetVector.Y, size.X, size.Y);   
                            nextItem._bHidden = false;
                        }
                        // Only the nearest enabled left neighbour can take focus, when its centre
                        // is right of 0.2 and inertia.X exceeds 1.
                        if(firstLeftItem == null)
                        {
                            firstLeftItem = nextItem;

                            if(f > 0.2f && _inertia.X > 1f)
                            {
                                newFocusItem = nextItem;
                            }
                        }
                    } else {
                        nextItem._bHidden = true;
                    }
                }
            }

            if(newFocusItem != null) 
            {
                _bIsJumping = false;
                _focusedItem = newFocusItem;
                AudioDevice.Play(ESounds.MenuScroll);
            }
        }



        /// <summary>
        /// All three touch handlers return exactly the base result; OR-ing with false changes
        /// nothing.
        /// </summary>
        public override bool TouchesBegan(Vector2 location)
        {
            bool bAccept = false;

            bAccept |= base.TouchesBegan(location);

            return bAccept;
        }

        public override bool TouchesMoved(Vector2 location)
        {
            bool bAccept = false;
            bAccept |= base.TouchesMoved(location);
            return bAccept;
        }

        public override bool TouchesEnded(Vector2 location)
        {
            bool bAccept = false;
            bAccept |= base.TouchesEnded(location);
            return bAccept;
        }

        public override void OnItemSelected(UIList.Item selectedItem, UIListEvent evt)
        {        
            // This compares the list's _selectedItem, not the parameter, against the focused item.
            // A tap on any other item only refocuses it below, and Update then slides it to the
            // centre.
            if(_selectedItem == _focusedItem) 
            {          
                AudioDevice.Play(ESounds.MenuClick);          

                // The game world's island list is read one position past the item's slot index.
                int islandIndex = ((UIListIslandItem)selectedItem)._index + 1;

                IslandInfo island = _game._gameWorld._islands[islandIndex];

                // An unlocked island switches to its level list and disables the island list.
                // Island 1 without a medal (medal below 0) plays the world intro; any other island
                // sets the map world to islandIndex-1 without animation.
                if(island._numLevelsToUnlock == 0) {

                    _game._menuView._listLevels.UpdateListLevel(islandIndex, true);
                    _game._menuView._listLevels.Enable(true);
                    _game._menuView._listLevels._posFirstItem = 20f;
                    _game._menuView._listIslands._selectedItem = null;
                    _game._menuView._listIslands._bEnabled = false;

                    if(islandIndex == 1 && island._medal < 0)
                    {
                        _game._menuView.IntroWorld();
                    } else {
                        _game._menuView._map._bAnimate = false;
                        _game._menuView._map.SetWorld(islandIndex-1, true);
                    }
                }
                else 
                {

                    // A locked island keeps the island list shown and the level list disabled.
                    _game._menuView._listIslands.Enable(true);
                    _game._menuView._listIslands._posFirstItem = 20f;
                    _game._menuView._listLevels.Enable(false);
                }               
            }
            else 
            {     
                _focusedItem = (UIListIslandItem)_selectedItem;           
                _selectedItem = null;  
            }
        }
        
        


        public void UpdateListIsland()
        {
            int index = 0;

            int i = 0;
            // Here i counts only non-hidden islands. A hidden island disables the item at the
            // current i without advancing it, so the next visible island reuses that same item.
            foreach(IslandInfo island in _game._gameWorld._islands)
            {
                index = i;

                if(index < 0 ) 
                {
                    continue;
                }

                UIListIslandItem item = _items[index];
                if(island.hidden >0)
                {
                    item._bEnabled = false;
                    item._bHidden = true;
                    item._bNeverShow = true;
                }
                else
                {
                    item._bNeverShow = false;
                    item._userData = i;
                    item._numLevelsToUnlock = island._numLevelsToUnlock;
                    item._medal = island._medal;
                    item._name = island.name;
                    item._info = island.info;

                    // An item is enabled only when its bonus flag matches the bonus mode the list
                    // is showing.
                    if(item._bBonus == _bIsShowingBonusIslands)
                    {
                        item._bEnabled = true;
                    }
                    else
                    {
                        item._bEnabled = false;
                    }

                    i++;
                }               
            }

            // hide unused items
            index = i;
            // Slots past the last visible island are disabled and flagged never to show.
            for(int j=index; j< _numLevels; j++)
            {
                UIListIslandItem item = _items[j];
                item._bEnabled = false;
                item._bHidden = true;
                item._bNeverShow = true;
            }

            // In trial mode, every item after the first is disabled.
            if(_game._bIsTrial == true)
            {
                for(int j=1; j< _numLevels; j++)
                {
                    UIListIslandItem item = _items[j];
                    item._bEnabled = false;         
                }                    
            }
        }
    }
}
