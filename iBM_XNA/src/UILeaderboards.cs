/*
 * Shows one page of a leaderboard as a cover-flow list of LeaderboardListItem widgets: a header
 * row, a title bar with the total entry count or a status message, and page-up and page-down
 * buttons added to the root UI. Enabling the screen on a device starts an asynchronous read of the
 * best-score leaderboard for player one's signed-in gamer and sets the game state to waiting. Each
 * completion callback rebuilds the list from the reader, enables the page buttons by CanPageUp and
 * CanPageDown, and moves a waiting state to viewing. The list must be rebuilt in the order
 * BeginAddingLeaderboards, AddLeaderboard for each entry, EndLeaderboardsAdded, and
 * FillLeaderboard and Draw share leaderboardsLockObject so a rebuild from a callback and a draw
 * cannot interleave.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.Devices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace iBM_XNA
{
    public class UILeaderboards : UICoverFlow
    {
        /// <summary>
        /// Passed as the second argument to LeaderboardIdentity.Create in Enable, together with
        /// LeaderboardKey.BestScoreLifeTime.
        /// </summary>
        public const int           BestScoreLeaderboard         = 0;

        /// <summary>
        /// Number of entries asked for in BeginRead; each page fetched later replaces the whole
        /// list rather than adding to it.
        /// </summary>
        public const int           LeaderboardPageSize          = 20;

        Game1 _game;
        public LeaderboardListItem _header;
        /// <summary>
        /// Set from TotalLeaderboardSize after each fill; while it is zero the title shows the
        /// state message instead of a count.
        /// </summary>
        int                        _totalEntries;

        UIButton                   _pageUpButton;
        UIButton                   _pageDownButton;

        /// <summary>
        /// Build list holding the header at position 0 and then one item per entry;
        /// EndLeaderboardsAdded copies it into the base class's _items.
        /// </summary>
        public List<LeaderboardListItem> _leaderboardItems;

        /// <summary>
        /// Kept from the completed BeginRead; the page callbacks advance this same instance in
        /// place, which is why both page buttons start disabled and are enabled only after a read
        /// succeeds.
        /// </summary>
        LeaderboardReader                _leaderboardReader;

        public UILeaderboards( Game1 game, UIWidget uiRoot ) : base( game )
        {
            _game               = game;
            _leaderboardItems   = new List<LeaderboardListItem>();
            _space              = 0;
            
            // Both curve ends use the same size and the position curve is flat at 100, so every
            // item is drawn at one size and offset whatever its place in the flow.
            _curveSize          = new InterpCurveVector2( 5 );
            InterpCurveVector2 curveSize        = _curveSize;
            curveSize.AppendPoint( 0.0f, new Vector2( LeaderboardListItem.kItemWidth, LeaderboardListItem.kItemHeight ) );
            curveSize.AppendPoint( 1.0f, new Vector2( LeaderboardListItem.kItemWidth, LeaderboardListItem.kItemHeight ) );

            _curvePos           = new InterpCurveFloat( 5 );
            InterpCurveFloat curvePos           = _curvePos;
            curvePos.AppendPoint( 0.0f, 100.0f );
            curvePos.AppendPoint( 1.0f, 100.0f );

            // Sits at the right edge just below the 64-pixel title bar; both buttons share
            // OnPageCallbackWrapper and are told apart by _index.
            _pageUpButton                       = new UIButton(
                new Vector2( game.width - 44, 68 ),
                new Vector2( 40, 58) );

            _pageUpButton._bEnabled             = false;
            _pageUpButton._index                = 0;
            _pageUpButton._texture              = (int)ETextures.Button;
            _pageUpButton._uvs                  = new Rectangle( 82, 0, 40, 58 );
            _pageUpButton._selectedUvs          = new Rectangle( 82, 0, 40, 58 );
            _pageUpButton._onSelectCallback     = new OnUIButtonSelectCallback( OnPageCallbackWrapper );

            uiRoot.AddWidget( _pageUpButton );

            _pageDownButton                     = new UIButton(
                new Vector2( game.width - 44, game.height - 58 - 4 ),
                new Vector2( 40, 58) );

            _pageDownButton._bEnabled           = false;
            _pageDownButton._index              = 1;
            _pageDownButton._texture            = (int)ETextures.Button;
            _pageDownButton._uvs                = new Rectangle( 82, 57, 40, 58 );
            _pageDownButton._selectedUvs        = new Rectangle( 82, 57, 40, 58 );
            _pageDownButton._onSelectCallback   = new OnUIButtonSelectCallback( OnPageCallbackWrapper );

            uiRoot.AddWidget( _pageDownButton );
        }
        public void BeginAddingLeaderboards()
        {
            // _items is null until the first EndLeaderboardsAdded; removing the old widgets here
            // keeps repeated fills from stacking a new page on top of the last.
            if( _items != null )
            {
                foreach( UICoverFlowItem item in _items )
                {
                    LeaderboardListItem leaderboardItem = ( LeaderboardListItem )item;

                    RemoveWidget( leaderboardItem );
                }
            }

            _leaderboardItems.Clear();

            // A fresh header is made on every rebuild, so it always holds _index 0.
            _header                             = new LeaderboardListItem( _game );
            _leaderboardItems.Add( _header );

            _header._bHeader                    = true;
            _header.nameText                    = Strings.ResourceManager.GetString( "Overall Score" );
            _header.scoreText                   = "";
            _header._index                      = 0;
            _header._bEnabled                   = true;
            AddWidget( _header );
        }
        public void AddLeaderboard( LeaderboardEntry entry )
        {
            LeaderboardListItem item            = new LeaderboardListItem( _game, entry );

            _leaderboardItems.Add( item );
            // _index matches the item's position in _leaderboardItems: the header is 0 and the
            // first entry is 1.
            item._index                         = _leaderboardItems.Count - 1;
            item._bEnabled                      = true;
            AddWidget( item );
        }
        /// <summary>
        /// Adds an item with fixed name and score text, indexed the same way as AddLeaderboard; it
        /// appears only after EndLeaderboardsAdded runs.
        /// </summary>
        public void AddLeaderboardTest()
        {
            LeaderboardListItem item            = new LeaderboardListItem( _game );

            _leaderboardItems.Add( item );
            item.nameText                       = "Test";
            item.scoreText                      = "10";
            item._index                         = _leaderboardItems.Count - 1;
            item._bEnabled                      = true;
            AddWidget( item );
        }
        public void EndLeaderboardsAdded()
        {
            // A header plus a full page of 20 entries gives a 21-element array, in the order the
            // items were added.
            _items      = new LeaderboardListItem[ _leaderboardItems.Count ];

            int itemIndex = 0;
            foreach( LeaderboardListItem item in _leaderboardItems )
            {
                _items[itemIndex] = item;
                ++itemIndex;
            }
        }

        public override void Draw( ResourceManager resourceManager )
        {
            // Holding the lock across the base draw keeps a callback from swapping _items while
            // the items are being drawn.
            lock( _game.leaderboardsLockObject )
            {
                base.Draw( resourceManager );

                Font mediumFont = resourceManager._fontMediumNoOutline;
                string codeMessage  = "";

                // Any state other than these three leaves the message empty, so only the localized
                // title is shown.
                switch( _game.gameState )
                {
                    case Game1.GameState.Error:
                        codeMessage = " - Error communicating with LIVE";
                        break;
                    case Game1.GameState.WaitingForSignIn:
                        codeMessage = " - Waiting for Login...";
                        break;
                    case Game1.GameState.WaitingForBestScoreLeaderboard:
                        codeMessage = " - Waiting for Leaderboard...";
                        break;
                }


                Rect2 titleRect     = new Rect2( 0, - 1, _game.width, 64 );
                resourceManager._game._renderUtils.DrawSolidOrientedRect( titleRect, Vector2.Zero, 0, Vector2.One, new Color( 26, 64,85 ), false, Color.Wheat );

                string title   = Strings.ResourceManager.GetString( "Leaderboard" );
                // With TotalLeaderboardSize 350 the title reads the localized "Leaderboard"
                // followed by " - 350"; at zero the state message is appended instead.
                if( _totalEntries > 0 )
                {
                    title += string.Format( " - {0}", _totalEntries );
                }
                else
                {
                    title += codeMessage;
                }

                resourceManager._fontLarge.Render(
                    titleRect,
                    title,
                    Font.Alignment.Center,
                    Color.White,
                    Font.Alignment.Center );
            }
        }

        public void FillLeaderboard( LeaderboardReader leaderboardReader )
        {
            lock( _game.leaderboardsLockObject )
            {
                BeginAddingLeaderboards();

                for( int index = 0; index < leaderboardReader.Entries.Count; ++index )
                {
                    LeaderboardEntry leaderboardEntry = leaderboardReader.Entries[index];
                    bool bIsLocalPlayer = leaderboardEntry.Gamer != null && leaderboardEntry.Gamer.Gamertag == Gamer.SignedInGamers[ PlayerIndex.One ].Gamertag;

                    AddLeaderboard( leaderboardEntry );
                }

                // This is the size of the whole leaderboard, not the number of entries on the
                // current page.
                _totalEntries = leaderboardReader.TotalLeaderboardSize;

                EndLeaderboardsAdded();
            }
        }

        /// <summary>
        /// The read was started with the signed-in gamer as its state object; a null state means
        /// there is nothing to finish and the callback does nothing. The page buttons come back
        /// only while the screen is still shown. Any exception from EndRead or the refill sets the
        /// game to Error and disables both page buttons, so no page request can start on a reader
        /// that failed.
        /// </summary>
        protected void LeaderboardReadCallback( IAsyncResult result )
        {
            SignedInGamer signedInGamer = result.AsyncState as SignedInGamer;
            if( signedInGamer != null )
            {
                try
                {
                    _leaderboardReader = LeaderboardReader.EndRead( result );

                    FillLeaderboard( _leaderboardReader );

                    _pageUpButton._bEnabled     = _bEnabled && _leaderboardReader.CanPageUp;
                    _pageDownButton._bEnabled   = _bEnabled && _leaderboardReader.CanPageDown;

                    // Only a waiting state moves to viewing; any other state, such as Error from
                    // an earlier failure, is left as it is.
                    switch( _game.gameState )
                    {
                        case Game1.GameState.WaitingForBestScoreLeaderboard:
                            _game.gameState     = Game1.GameState.ViewingBestScoreLeaderboard;
                            break;
                    }
                }
                catch( System.Exception )
                {
                    _game.gameState             = Game1.GameState.Error;
                    _pageUpButton._bEnabled     = false;
                    _pageDownButton._bEnabled   = false;
                }
            }
        }
        /// <summary>
        /// Works like LeaderboardReadCallback, except that EndPageUp moves the stored reader to the
        /// previous page in place and the list is refilled from that same reader.
        /// </summary>
        protected void LeaderboardPageUpCallback( IAsyncResult result )
        {
            SignedInGamer signedInGamer = result.AsyncState as SignedInGamer;
            if( signedInGamer != null )
            {
                try
                {
                    _leaderboardReader.EndPageUp( result );

                    FillLeaderboard( _leaderboardReader );

                    _pageUpButton._bEnabled     = _bEnabled && _leaderboardReader.CanPageUp;
                    _pageDownButton._bEnabled   = _bEnabled && _leaderboardReader.CanPageDown;

                    switch( _game.gameState )
                    {
                        case Game1.GameState.WaitingForBestScoreLeaderboard:
                            _game.gameState     = Game1.GameState.ViewingBestScoreLeaderboard;
                            break;
                    }
                }
                catch( System.Exception )
                {
                    _game.gameState             = Game1.GameState.Error;
                    _pageUpButton._bEnabled     = false;
                    _pageDownButton._bEnabled   = false;
                }
            }
        }
        /// <summary>
        /// The mirror of LeaderboardPageUpCallback for the next page, ending with EndPageDown on
        /// the stored reader.
        /// </summary>
        protected void LeaderboardPageDownCallback( IAsyncResult result )
        {
            SignedInGamer signedInGamer = result.AsyncState as SignedInGamer;
            if( signedInGamer != null )
            {
                try
                {
                    _leaderboardReader.EndPageDown( result );

                    FillLeaderboard( _leaderboardReader );

                    _pageUpButton._bEnabled     = _bEnabled && _leaderboardReader.CanPageUp;
                    _pageDownButton._bEnabled   = _bEnabled && _leaderboardReader.CanPageDown;

                    switch( _game.gameState )
                    {
                        case Game1.GameState.WaitingForBestScoreLeaderboard:
                            _game.gameState     = Game1.GameState.ViewingBestScoreLeaderboard;
                            break;
                    }
                }
                catch( System.Exception )
                {
                    _game.gameState             = Game1.GameState.Error;
                    _pageUpButton._bEnabled     = false;
                    _pageDownButton._bEnabled   = false;
                }
            }
        }
        void OnPageCallbackWrapper( int index, object userData )
        {
            // Both buttons go off at once so a second tap cannot start another page request before
            // this one completes; the page callbacks turn them back on.
            _pageUpButton._bEnabled     = false;
            _pageDownButton._bEnabled   = false;

            // Going back to waiting lets the page callback move the state to viewing again, the
            // same way the first read does.
            switch( _game.gameState )
            {
                case Game1.GameState.ViewingBestScoreLeaderboard:
                    _game.gameState     = Game1.GameState.WaitingForBestScoreLeaderboard;
                    break;
            }
            SignedInGamer signedInGamer     = Gamer.SignedInGamers[ PlayerIndex.One ];

            // _index 0 is the page-up button and 1 is the page-down button, as set in the
            // constructor.
            if( index == 0 )
            {
                _leaderboardReader.BeginPageUp( new AsyncCallback( LeaderboardPageUpCallback ), signedInGamer );
            }
            else
            {
                _leaderboardReader.BeginPageDown( new AsyncCallback( LeaderboardPageDownCallback ), signedInGamer );
            }


        }
        public override void Enable( bool bEnable )
        {
            base.Enable( bEnable );

            if( bEnable == true )
            {
                // No read starts unless running on a physical device, so elsewhere the state is
                // unchanged and the page buttons stay disabled.
                if( Microsoft.Devices.Environment.DeviceType == DeviceType.Device )
                {
                    SignedInGamer signedInGamer = Gamer.SignedInGamers[ PlayerIndex.One ];
                    LeaderboardIdentity leaderboardId   = LeaderboardIdentity.Create( LeaderboardKey.BestScoreLifeTime, BestScoreLeaderboard );
                    // The state is set before BeginRead so that the completion callback finds it
                    // waiting and changes it to viewing.
                    _game.gameState     = Game1.GameState.WaitingForBestScoreLeaderboard;
                    LeaderboardReader.BeginRead( leaderboardId, signedInGamer, LeaderboardPageSize, new AsyncCallback( LeaderboardReadCallback ), signedInGamer );
                }
            }
            else 
            {
                // A read still in progress can finish after this, but its callback ANDs with
                // _bEnabled and so keeps these buttons off.
                _pageUpButton._bEnabled     = false;
                _pageDownButton._bEnabled   = false;
            }
        }
    }
}
