/*
 * Defines achievement list rows and a vertical "cover flow" list that arranges them. A row draws a
 * background, then either a header with the signed-in gamer's picture, name and score, or an
 * achievement's name, description, score and earned text beside its picture. UICoverFlow keeps one
 * focused item, moves it with motion deltas and decaying inertia, and eases it toward the vertical
 * centre. Each frame, inside Draw, it restacks the items above and below the focused one. Their X
 * and size come from curves keyed on where each item's centre sits on screen. A flick that carries
 * a neighbour near the centre moves focus to that neighbour.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace iBM_XNA
{
    /// <summary>
    /// Update starts its walks through UICoverFlow._items at _index, so _index is expected to be
    /// the item's position in that array.
    /// </summary>
    public class UICoverFlowItem : UIList.Item
    {
        public int _index;

        public UICoverFlowItem()
        {
        }

        /// <summary>
        /// Only flushes the pending render batch; subclasses draw the content.
        /// </summary>
        public override void Draw( ResourceManager resourceManager )
        {
            resourceManager._game._renderUtils.Flush();
        }
    }

    public class AchievementListItem : UICoverFlowItem
    {
        Texture2D picture;
        protected Achievement achievement;

        private Vector2 picturePosition;
        private Vector2 scorePosition;
        private Vector2 earnedPosition;
        private Vector2 namePosition;
        private Vector2 descriptionPosition;

        public string nameText;
        public string descriptionText;
        public string earnedText;
        public string scoreText;

        public bool _bHeader;

        /// <summary>
        /// Row size used for layout in Draw; with these values the inner panel is kItemWidth-66 by
        /// kItemHeight-2, that is 534x68.
        /// </summary>
        public static float kItemWidth = 600.0f;
        public static float kItemHeight = 70.0f;

        /// <summary>
        /// Loads the achievement's picture into a texture; the stream is disposed once the texture
        /// exists.
        /// </summary>
        public AchievementListItem( Game1 game, Achievement a)
            : base()
        {
            achievement = a;
            using (Stream stream = a.GetPicture())
            {
                picture = Texture2D.FromStream( game.GraphicsDevice, stream );
            }
        }

        /// <summary>
        /// Header constructor: uses the picture of the gamer signed in on PlayerIndex.One, and
        /// falls back to the default achievement picture when there is no player or profile, or
        /// when reading it throws.
        /// </summary>
        public AchievementListItem( Game1 game )
        {
            SignedInGamer player = Gamer.SignedInGamers[PlayerIndex.One];

            try
            {
                if ( player != null && player.GetProfile() != null )
                {
                    using ( Stream stream = player.GetProfile().GetGamerPicture() )
                    {
                        picture = Texture2D.FromStream( game.GraphicsDevice, stream );
                    }
                }
                else
                    picture = game._resourceManager._textures[(int)ETextures.Achievement_DefaultPicture];

            }
            catch ( Exception e )
            {
                picture = game._resourceManager._textures[(int)ETextures.Achievement_DefaultPicture];
            }
        }

        public override void Draw( ResourceManager resourceManager )
        {
            if ( !_bEnabled )
                return;

            // The small font is created on first draw and stored in the resource manager, so later
            // rows reuse it.
            if (resourceManager._fontSmall == null)
                resourceManager._fontSmall = resourceManager.CreateFont( "fonts/Arial_20", ETextures.FontArial20 );

            // Flushes earlier batched drawing so that it lands beneath this row.
            resourceManager._game._renderUtils.Flush();


            {
                resourceManager._game._renderUtils.DrawSolidOrientedRect( _rect, Vector2.Zero, 0.0f, Vector2.One, new Color( 26, 64, 85 ), false, Color.Wheat );
            }

            if ( _bHeader )
            {
                Font f = resourceManager._fontMediumNoOutline;
                
                Rect2 r;
                Color c = Color.White;
                // Header: name in the large font 80 pixels in from the left, score right-aligned 6
                // pixels short of the row's width; positions are floored to whole pixels.
                r = new Rect2( (float)System.Math.Floor( _rect._origin.X + 80 ), (float)System.Math.Floor( _rect._origin.Y + 24 ), kItemWidth, 142 );
                resourceManager._fontLarge.Render( r, nameText, Font.Alignment.Left, Color.White, Font.Alignment.Top );

                r = new Rect2( (float)System.Math.Floor( _rect._origin.X ), (float)System.Math.Floor( _rect._origin.Y + 24 ), kItemWidth - 6, 142 );
                f.Render( r, scoreText, Font.Alignment.Right, Color.White, Font.Alignment.Top );

                resourceManager._spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied );
                // The picture goes 1 pixel in from the row's top-left corner, at integer
                // coordinates.
                picturePosition = new Vector2( (int)_rect._origin.X + 1, (int)_rect._origin.Y + 1 );
                resourceManager._spriteBatch.Draw( picture, picturePosition, Color.White );
                resourceManager._spriteBatch.End();

                // Header rows stop here, so they get no inner panel.
                return;
            }

            // The inner panel starts 65 pixels right and 1 down of the row, leaving the left strip
            // for the picture, and stops 1 pixel short of the right and bottom edges.
            Rect2 contentRect = new Rect2( _rect );
            contentRect._origin += new Vector2( 65, 1 );
            contentRect._size = new Vector2( kItemWidth - 65 - 1, kItemHeight - 2 );

            resourceManager._game._renderUtils.DrawSolidOrientedRect( contentRect, Vector2.Zero, 0.0f, Vector2.One, new Color( 41, 101, 132 ), false, Color.Wheat );

            Color textColor = Color.White;
            Font font = resourceManager._fontMediumNoOutline;

            // Text is inset 6 pixels on both sides and 4 pixels from the top of the panel.
            contentRect._origin.X += 6;
            contentRect._origin.Y += 4;
            contentRect._size.X -= 12;

            // Name goes top-left, description 24 below it in the small font, score top-right, and
            // earned text 24 below the score; 142 is only the box height passed to Render.
            Rect2 textRect = new Rect2( (float)System.Math.Floor( contentRect._origin.X ), (float)System.Math.Floor( contentRect._origin.Y ), contentRect._size.X, 142 );
            font.Render( textRect, nameText, Font.Alignment.Left, textColor, Font.Alignment.Top );

            textRect = new Rect2( (float)System.Math.Floor( contentRect._origin.X ), (float)System.Math.Floor( contentRect._origin.Y + 24 ), contentRect._size.X, 142 );
            resourceManager._fontSmall.Render( textRect, descriptionText, Font.Alignment.Left, textColor, Font.Alignment.Top );

            textRect = new Rect2( (float)System.Math.Floor( contentRect._origin.X ), (float)System.Math.Floor( contentRect._origin.Y ), contentRect._size.X, 142 );
            font.Render( textRect, scoreText, Font.Alignment.Right, textColor, Font.Alignment.Top );

            textRect = new Rect2( (float)System.Math.Floor( contentRect._origin.X ), (float)System.Math.Floor( contentRect._origin.Y + 24 ), contentRect._size.X, 142 );
            resourceManager._fontSmall.Render( textRect, earnedText, Font.Alignment.Right, textColor, Font.Alignment.Top );

            // Batched rects and text are flushed before the SpriteBatch pass, so the picture is
            // drawn over the row.
            resourceManager._game._renderUtils.Flush();
            resourceManager._spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied );
            picturePosition = new Vector2( (int)_rect._origin.X + 1, (int)_rect._origin.Y + 1 );
            resourceManager._spriteBatch.Draw( picture, picturePosition, Color.White );
            resourceManager._spriteBatch.End();
        }
    }

    public class UICoverFlow : UIList
    {
        Game1 _game;
        
        public UICoverFlowItem[] _items;
        UICoverFlowItem _focusedItem;

        /// <summary>
        /// Item size as a function of the item centre's height on screen, where 0 is the top and 1
        /// the bottom.
        /// </summary>
        protected InterpCurveVector2 _curveSize;
        /// <summary>
        /// Item X as a function of the same screen fraction.
        /// </summary>
        protected InterpCurveFloat _curvePos;

        Vector2 _targetPos;
        double _startBlendTime;
        public float _ratioSize;

       

        void OnUIButtonSelectCallbackWrapper( int index, object userData )
        {
            AudioDevice.Play( ESounds.MenuClick );
            int _itemToFocusWhenExit = (int)userData;
        }

        public UICoverFlow( Game1 game ) : base( new Vector2(0,0), new Vector2(screenWidth, screenHeight) )
        {
            _game = game;

            _bgColor = new Color( 255, 255, 255, 0 );
            _bHasBackground = false;
            _bCanScroll = true;
            _posFirstItem = _game.width * 0.5f;
            _alignment = Alignment.Left;
            _bHasInertia = true;
            _disposition = Disposition.Square;
            _direction = Direction.Vertical;

            _squareDist = 30;
            _space = 1.0f;

            _curveSize = new InterpCurveVector2( 5 );
            var curveSize = _curveSize;
            // Halfway between 1 and width over screenHeight, so sizes grow half as fast as that
            // ratio; a ratio of 1.6 gives 1.3.
            _ratioSize = 1.0f + ( _game.width / screenHeight - 1.0f ) * 0.5f;
            // Items are 400x50 times _ratioSize, at 0.8 of that except near the middle, where they
            // peak at 1.0 at key 0.5; an item crossing the centre is therefore 25% larger.
            curveSize.AppendPoint( 0.0f, new Vector2( 400.0f, 50.0f ) * _ratioSize * 0.8f );
            curveSize.AppendPoint( 0.4f, new Vector2( 400.0f, 50.0f ) * _ratioSize * 0.8f );
            curveSize.AppendPoint( 0.5f, new Vector2( 400.0f, 50.0f ) * _ratioSize * 1.0f );
            curveSize.AppendPoint( 0.6f, new Vector2( 400.0f, 50.0f ) * _ratioSize * 0.8f );
            curveSize.AppendPoint( 1.0f, new Vector2( 400.0f, 50.0f ) * _ratioSize * 0.8f );

            _curvePos = new InterpCurveFloat( 5 );
            var curvePos = _curvePos;
            // X is the same at every key except 0.5, where the item moves 15*_ratioSize to the
            // left, so the centred item stands out from the column.
            curvePos.AppendPoint( 0.0f, _game.height * 0.5f - 80.0f * _ratioSize );
            curvePos.AppendPoint( 0.4f, _game.height * 0.5f - 80.0f * _ratioSize );
            curvePos.AppendPoint( 0.5f, _game.height * 0.5f - 80.0f * _ratioSize - 15.0f * _ratioSize );
            curvePos.AppendPoint( 0.6f, _game.height * 0.5f - 80.0f * _ratioSize );
            curvePos.AppendPoint( 1.0f, _game.height * 0.5f - 80.0f * _ratioSize );
        }

        /// <summary>
        /// Moves only the focused item vertically. Motion starts once a delta exceeds length 1, and
        /// after that small deltas also apply. Update restacks the other items around it. Always
        /// returns true.
        /// </summary>
        public override bool UpdateMotion( Vector2 vDelta )
        {
            if ( _focusedItem != null )
            {
                if ( _bCanScroll )
                {
                    if ( _bHasMoved || vDelta.LengthSquared() > 1.0f )
                    {
                        _focusedItem._rect._origin.Y += vDelta.Y;
                        _bHasMoved = true;
                        return true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Focuses the itemIndex-th enabled child, not counting disabled ones; if there is none,
        /// the method returns with no layout change.
        /// </summary>
        void Focus( int itemIndex )
        {
            _focusedItem = null;

            int index = 0;
            foreach ( UIWidget w in _widgetChildrenList )
            {
                UICoverFlowItem item = (UICoverFlowItem)w;
                if ( item._bEnabled )
                {
                    if ( index == itemIndex )
                    {
                        SetFocusedItem( item );
                        break;
                    }

                    index++;
                }
            }

            if ( _focusedItem == null )
                return;

            Vector2 pos = new Vector2( 0.0f, 0.0f );
            Vector2 size = new Vector2( 0.0f, 0.0f );
            int itIndex;

            // The starting layout uses the size and X at the curve's last key, the smaller 0.8
            // scale.
            size = _curveSize.Eval( 1.0f, size, out itIndex );

            // First Item
            pos.X = _curvePos.Eval( 1.0f, 120, out itIndex );
            // Y starts as the top of a centred item; each enabled item is pushed down one height
            // plus _space before it is placed, so the first one sits one step below the centre.
            pos.Y = ( _game.height - size.Y ) * 0.5f;

            // Next Items
            foreach ( UIWidget w in _widgetChildrenList )
            {
                UICoverFlowItem item = (UICoverFlowItem)w;
                if ( item._bEnabled )
                {
                    size = _curveSize.Eval( 1.0f, size, out itIndex );

                    pos.Y += _space + size.Y;

                    item._rect = new Rect2( pos.X, pos.Y, size.X, size.Y );
                    item._bHidden = false;
                }
                else
                    item._bHidden = true;
            }
        }

        void SetFocusedItem( UICoverFlowItem focusItem )
        {
            if ( _focusedItem != focusItem )
            {
                _focusedItem = focusItem;
            }
        }

        public override void Enable( bool bEnable)
        {
            base.Enable( bEnable );
        }

        /// <summary>
        /// Per-frame layout called from Draw; deltaTime is not read, so all rates are per frame.
        /// </summary>
        void Update( float deltaTime )
        {
            if ( !_bEnabled )
                return;

            // Focuses the first enabled item on the first run, and stops if there is none.
            if ( _focusedItem == null )
                Focus( 0 );

            if ( _focusedItem == null )
                return;

            if ( _bHasInertia )
            {
                // Inertia loses 5% each frame and is applied through UpdateMotion like a motion
                // delta.
                _inertia *= 0.95f;
                UpdateMotion( _inertia );
            }


            Vector2 pos = new Vector2( 0.0f, 0.0f );
            Vector2 size = new Vector2( 0.0f, 0.0f );

            // The focused item's centre as a fraction of screen height, used as the key into both
            // curves.
            float a = (_focusedItem._rect._origin.Y + _focusedItem._rect._size.Y * 0.5f) / _game.height;

            int itIndex;
            pos.X = _curvePos.Eval( a, 120, out itIndex );
            size = _curveSize.Eval( a, size, out itIndex );

            float b = (_game.height - size.Y) * 0.5f;

            // Eases 10% per frame toward the centred top b. On a 480-high screen with a 50-high
            // item, b is 215, so a top at 315 becomes 305 on the next frame.
            pos.Y = MathUtils.Lerp( _focusedItem._rect._origin.Y, b, 0.1f );
            _focusedItem._rect = new Rect2( pos.X, pos.Y, size.X, size.Y );
            _focusedItem._bHidden = false;

            UICoverFlowItem newFocusItem = null;
            UICoverFlowItem itemAfterFocus = null;

            // item after focus (cast a ray)
            Vector2 vstart = pos;
            Vector2 vsize = size;

            float diff = 0.2f;

            int index;
            // Walks down from the focused index. Each enabled item is stacked under the previous
            // one, with X and size looked up from its own centre in the previous frame, and is
            // hidden once its top passes the screen bottom.
            for ( index = _focusedItem._index; index < _items.Count(); ++index )
            {
                UICoverFlowItem item = _items[index];

                if ( item == _focusedItem )
                    continue;

                if ( !item._bEnabled )
                {
                    item._bHidden = true;
                    continue;
                }

                if ( itemAfterFocus == null )
                    itemAfterFocus = item;

                a = (item._rect._origin.Y + item._rect._size.Y * 0.5f) / _game.height;

                vstart.Y += _space + vsize.Y;

                vstart.X = _curvePos.Eval( a, 120, out itIndex );
                vsize = _curveSize.Eval( a, size, out itIndex );

                item._rect = new Rect2( vstart.X, vstart.Y, vsize.X, vsize.Y );

                if ( item._rect._origin.Y > _game.height )
                {
                    item._bHidden = true;
                }
                else
                    item._bHidden = false;

                // On an upward flick (_inertia.Y below -1), an item whose centre is above 0.7 of
                // the screen becomes the focus candidate; later items in the walk overwrite
                // earlier ones.
                if ( a < 0.5f + diff && _inertia.Y < -1.0f )
                    newFocusItem = item;
            }

            // item before focus (cast a ray)
            UICoverFlowItem firstItemAbove = null;

            vstart = pos;
            vsize = size;

            // Walks up the same way, stacking each enabled item above the last and hiding it once
            // its bottom is above the top of the screen.
            for ( int i = _focusedItem._index; i >= 0; --i)
            {
                UICoverFlowItem item = _items[i];
                if (item == _focusedItem)
                    continue;

                if ( !item._bEnabled )
                {
                    item._bHidden = true;
                    continue;
                }

                a = (item._rect._origin.Y + item._rect._size.Y * 0.5f) / _game.height;

                vsize = _curveSize.Eval( a, size, out itIndex );

                vstart.Y -= _space + vsize.Y;
                vstart.X = _curvePos.Eval( a, 120, out itIndex );

                item._rect = new Rect2( vstart.X, vstart.Y, vsize.X, vsize.Y );

                if ( item._rect._origin.Y + item._rect._size.Y < 0 )
                {
                    item._bHidden = true;
                }
                else
                    item._bHidden = false;

                // Only the nearest enabled item above can take focus, on a downward flick
                // (_inertia.Y above 1), and only if its centre is lower than 0.3 of the screen.
                if ( firstItemAbove == null )
                {
                    firstItemAbove = item;
                    if ( a > 0.5f - diff && _inertia.Y > 1.0f )
                        newFocusItem = item;
                }

            }

            // The new focus is eased toward the centre starting next frame.
            if ( newFocusItem != null )
                SetFocusedItem( newFocusItem );
        }

        public override void Draw( ResourceManager resourceManager )
        {
            if ( !_bEnabled )
                return;

            // Layout runs here, once per frame, before the base list draws the items.
            Update( _game._deltaTime );
            base.Draw( resourceManager );
        }

        /// <summary>
        /// Works from the base class's _selectedItem, not from the parameter. Tapping the focused
        /// item only plays a click and keeps _selectedItem set. Tapping another item moves focus to
        /// it and clears _selectedItem.
        /// </summary>
        public override void OnItemSelected( UIList.Item selectedItem, UIListEvent evt )
        {
            if ( _selectedItem == _focusedItem )
            {
                AudioDevice.Play( ESounds.MenuClick );
                return;
            }
            else
                SetFocusedItem( (UICoverFlowItem)_selectedItem );

            _selectedItem = null;

            return;
        }

        
    }
}
