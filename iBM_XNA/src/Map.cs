/*
 * Shows the world map: a camera scrolls over a map image while a trail of dots (pastilles) and
 * island markers is laid along a spline whose parameter 0..1 is split into 0.2 steps, one per
 * level. A caller picks a mode with AnimateIntro, AnimateTo, AnimateTouchToStart or SetWorld.
 * These set the mode flags, _time and _toTime, and AnimateTo and SetWorld may rebuild the trail.
 * Draw must then run once per frame: it advances _time for the active mode, moves the camera along
 * trajectory, the intro curves or a circle, and draws the overlay. The _pastilles and _islands
 * lists are shared by all of these. They are filled by InitPath and by Draw, and are cleared by
 * InitPath, AnimateTo and the debug loop's reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO.IsolatedStorage;

namespace iBM_XNA
{
    public class Map
    {
        protected ScrollImage _scrollImage;

        public bool _bEnabled;
        public bool _bAnimate;
        public bool _bAnimateIntro;
        public bool _bAnimateTouchToStart;
        bool _bDebug;

        Vector2[] _levels;
        /// <summary>
        /// Camera-centre curve over parameter 0..1, used in level mode; its first key (240,860) is
        /// the point where _introPath ends, so the camera does not jump when the intro hands over.
        /// </summary>
        InterpCurveVector2 trajectory;
        /// <summary>
        /// Curve that places dots and islands; its keys at 0.5 and 0.7 and its end point match
        /// trajectory, so the camera stays on the trail.
        /// </summary>
        InterpCurveVector2 _path;
        InterpCurveVector2 _introPath;
        /// <summary>
        /// Filmed window size during the intro, going from 900x600 down to 480x320, which zooms in
        /// as _time goes from 0 to 1.
        /// </summary>
        InterpCurveVector2 _introWindow;

        /// <summary>
        /// Curve parameter for the current mode; in touch-to-start mode it is used as an angle in
        /// radians instead.
        /// </summary>
        public float _time;
        public float _toTime;
        /// <summary>
        /// Debug-only hold at each level boundary; Draw removes 1/33 per frame, so a value of 1.0
        /// lasts 33 frames.
        /// </summary>
        float _pauseDuration = 0;

        Vector2 _lastPastillePos;
        /// <summary>
        /// Dot positions in map coordinates, in the order added; AddPastilleAt compares a new point
        /// only with the last one.
        /// </summary>
        List<Vector2> _pastilles;
        List<Vector2> _islands;
        Game1 _game;

        public Map( Game1 game )
        {
            _game = game;

            _scrollImage = new ScrollImage( game );
            
            trajectory = new InterpCurveVector2( 10 );
            AddTrajPt( 0.0f, new Vector2( 240, 860 ) );
            AddTrajPt( 0.1f, new Vector2( 527, 864 ) );
            AddTrajPt( 0.2f, new Vector2( 780, 700 ) );
            AddTrajPt( 0.3f, new Vector2( 630, 674 ) );
            AddTrajPt( 0.4f, new Vector2( 579, 573 ) );
            AddTrajPt( 0.5f, new Vector2( 320, 440 ) );
            AddTrajPt( 0.6f, new Vector2( 460, 384 ) );
            AddTrajPt( 0.7f, new Vector2( 767, 391 ) );
            AddTrajPt( 0.8f, new Vector2( 780, 240 ) );
            AddTrajPt( 1.0f, new Vector2( 552, 162 ) );

            InitPath();

            _introPath = new InterpCurveVector2( 2 );
            _introPath.AppendPoint( 0.0f, new Vector2( 550, 460 ), EInterpCurveMode.CurveAuto );
            _introPath.AppendPoint( 1.0f, new Vector2( 240, 860 ), EInterpCurveMode.CurveAuto );

            _introWindow = new InterpCurveVector2( 2 );
            _introWindow.AppendPoint( 0.0f, new Vector2( 900, 600 ), EInterpCurveMode.CurveAuto );
            _introWindow.AppendPoint( 1.0f, new Vector2( 480, 320 ), EInterpCurveMode.CurveAuto );

            _pauseDuration = 0;
            _time = 0.0f;
            
            _bEnabled = true;
            _bAnimate = true;
            _bAnimateTouchToStart = false;
            _bDebug = false;

            _pastilles = new List<Vector2>();
            _islands = new List<Vector2>();
            _lastPastillePos = new Vector2( 0, 0 );
        }

        void AddTrajPt( float t, Vector2 v )
        {
            trajectory.AppendPoint( t / 1.0f, v, EInterpCurveMode.CurveAuto );
        }

        void AddPathPt( float t, Vector2 v )
        {
            // Keys are written in level units 0..5 and divided by 5, so each whole unit is one 0.2
            // level share; for example, 2.5 becomes 0.5.
            _path.AppendPoint( t / 5.0f, v, EInterpCurveMode.CurveAuto );
        }

        void InitPath()
        {
            _path = new InterpCurveVector2( 20 );
            AddPathPt( 0.0f, new Vector2( 380, 926 ) );
            AddPathPt( 0.4f, new Vector2( 571, 898 ) );
            AddPathPt( 0.7f, new Vector2( 959, 862 ) );
            AddPathPt( 1.0f, new Vector2( 910, 787 ) );
            AddPathPt( 1.3f, new Vector2( 775, 733 ) );
            AddPathPt( 1.6f, new Vector2( 701, 650 ) );
            AddPathPt( 2.0f, new Vector2( 613, 596 ) );
            AddPathPt( 2.5f, new Vector2( 320, 440 ) );
            AddPathPt( 3.0f, new Vector2( 568, 355 ) );
            AddPathPt( 3.5f, new Vector2( 767, 391 ) );
            AddPathPt( 4.0f, new Vector2( 857, 278 ) );
            AddPathPt( 5.0f, new Vector2( 552, 162 ) );
        }

        void AddPastilleAt( float currentTime )
        {
            int itIndex;
            Vector2 pos = _path.Eval( currentTime, Vector2.Zero, out itIndex );

            int numPastilles = _pastilles.Count();
            if ( numPastilles > 0 )
            {
                // The vertical gap is stretched by 33/14, the drawn dot's width over its height,
                // so spacing is measured in dot-shaped units and dots sit farther apart
                // vertically.
                Vector2 d = pos - _pastilles[numPastilles - 1];
                d.Y = d.Y * (33.0f / 14.0f);
                // A point is added only when the stretched distance exceeds 50 (squared 2500). A
                // straight vertical gap of 21 becomes 49.5 and is skipped, while a horizontal gap
                // of 51 is added. Draw calls this every frame, so this test also stops dots piling
                // up while _time barely moves.
                if ( d.LengthSquared() > 2500 )
                    _pastilles.Add( pos );
            }
            else
                _pastilles.Add( pos );
        }

        void AddIslandAt( Vector2 pos )
        {
            // A point within 100 units (squared 10000) of the last island is rejected. Once _time
            // passes _toTime, Draw calls this every frame with the same point, and this test keeps
            // it to one island.
            if ( _islands.Count() > 0 )
            {
                Vector2 prev = _islands.Last();
                float d = (pos-prev).LengthSquared();
                if ( d < 10000.0f )
                    return;
            }

            // Stored at whole map coordinates; the distance test above uses the point before
            // flooring.
            Vector2 ipos = new Vector2( (float)System.Math.Floor(pos.X), (float)System.Math.Floor(pos.Y) );
            _islands.Add( ipos );
        }

        /// <summary>
        /// Clears both lists and replays the trail from fromTime to toTime in 0.01 steps, so a view
        /// can open with the path already drawn up to the current level.
        /// </summary>
        void InitPath( float fromTime, float toTime)
        {
            _pastilles.Clear();
            _islands.Clear();

            for ( float t = fromTime; t < toTime; t += 0.01f )
            {
                // The modulo wraps back only on the step that crosses a level boundary (a multiple
                // of 0.2), which places that level's island just past it.
                if ( MathUtils.GoogleModulo(t+0.01f, 0.2f) < MathUtils.GoogleModulo(t, 0.2f) )
                {
                    int itIndex;
                    Vector2 p = _path.Eval( t+0.01f, Vector2.Zero, out itIndex );
                    AddIslandAt( p );
                }
                AddPastilleAt( t );
            }
        }
        
        void  PlaySparklesFx( float time )
        {
            int itIndex;
            Vector2 p = _path.Eval( time, Vector2.Zero, out itIndex );
            Vector2 o = _scrollImage._cameraRect._origin;
            float ratio = _game.height / _game.width;
            Vector2 s = new Vector2( _game.width, _game.height ) / new Vector2( 480.0f, 480.0f * ratio );
            p = (p - o) * s;
        }

        /// <summary>
        /// Advances the active mode's clock, places the camera, draws the map, then overlays dots
        /// and islands; it changes state, so it must run exactly once per frame.
        /// </summary>
        public void Draw( ResourceManager resourceManager )
        {
            if ( !_bEnabled )
                return;
            int itIndex;

            // Screen height over width; the filmed window is 480 map units wide and 480*ratio
            // tall, so it keeps the screen's aspect.
            float ratio = _game.height / _game.width;

            if ( _bAnimate )
            {
                // oldTime lets the boundary test below tell whether this step crossed a multiple
                // of 0.2.
                float oldTime = _time;
                if ( _bDebug )
                {
                    if ( _pauseDuration > 0 )
                    {
                        _pauseDuration -= 1.0f / 33.0f;
                        
                        PlaySparklesFx( _time );
                    }
                    else
                    {
                        // The debug step is 1/1650 per frame, so one 0.2 level takes 330 frames;
                        // each crossing starts a 1.0 hold and drops an island at the boundary.
                        _time += 1.0f / (50.0f * 33.0f);
                        if ( MathUtils.GoogleModulo(_time, 0.2f) < MathUtils.GoogleModulo(oldTime, 0.2f) )
                        {
                            _pauseDuration = 1.0f;

                            Vector2 p = _path.Eval( _time, Vector2.Zero, out itIndex );
                            AddIslandAt( p );
                            
                        }

                        // Reset
                        if (_time > 1.0f)
                        {
                            _pastilles.Clear();
                            _islands.Clear();

                            _time = 0.0f;
                        }
                    }
                }
                else
                {
                    if ( _bAnimateIntro )
                    {
                        // The intro step of 1/66 per frame reaches _toTime 1.0 after 66 frames;
                        // sparkles are requested during its last 0.15.
                        _time += 1.0f / 66.0f;

                        if ( _time > _toTime - 0.15f && _time < 1.0f )
                        {
                            PlaySparklesFx( 0.0f );
                        }
                    }
                    else
                    {
                        // The level step is 1/1100 per frame, so one 0.2 level takes 220 frames.
                        _time += 1.0f / 1100.0f;

                        if ( _time > _toTime - 0.03f && _time < _toTime )
                        {
                            PlaySparklesFx( _toTime );
                        }
                    }
                    // Once past the target, this runs every frame. The intro marks the path start,
                    // while a level run clamps _time to _toTime so the camera stops on that
                    // level's island.
                    if (_time > _toTime)
                    {
                        if ( _bAnimateIntro )
                        {
                            Vector2 p = _path.Eval( 0.0f, Vector2.Zero, out itIndex );
                            AddIslandAt( p );
                        }
                        else
                        {
                            _time = _toTime;
                            Vector2 p = _path.Eval( _time, Vector2.Zero, out itIndex );
                            AddIslandAt( p );
                        }
                    }
                }
            }

            // _time counts down by 7/3000 per frame as an angle, so the camera circles (512,512)
            // at radius 200, one turn taking about 2693 frames.
            if ( _bAnimateTouchToStart )
            {
                _scrollImage._filmedRect._size = new Vector2( 480, 480 * ratio );

                _time -= 7.0f / 3000.0f;
                Vector2 pos = new Vector2( (float)System.Math.Cos(_time), (float)System.Math.Sin(_time) );
                pos = new Vector2( 512, 512 ) + (pos * 200.0f);

                _scrollImage.SetCameraCenter( pos );
            }
            else if ( _bAnimateIntro )
            {
                // The camera centre and window size both follow _time, moving from (550,460) to
                // the trajectory's start while zooming in.
                Vector2 pos = _introPath.Eval( _time, Vector2.Zero, out itIndex );

                Vector2 windowSize = _introWindow.Eval( _time, Vector2.Zero, out itIndex );
                _scrollImage._filmedRect._size = windowSize;

                _scrollImage.SetCameraCenter( pos );
            }
            else
            {
                // Each frame adds a dot at the current point, subject to spacing, so the trail
                // grows behind the camera.
                AddPastilleAt( _time );

                Vector2 pos = trajectory.Eval( _time, Vector2.Zero, out itIndex );
                _scrollImage._filmedRect._size = new Vector2( 480, 480 * ratio );
                _scrollImage.SetCameraCenter( pos );
            }

            _scrollImage._texture = ETextures.Map;
            _scrollImage.Draw( resourceManager );


            // Map to screen: subtract the camera origin, then scale by screen size over filmed
            // size; on an 800-wide screen, 480 map units span 800 pixels, about 1.67 per unit.
            Vector2 originScreen = _scrollImage._cameraRect._origin;

            // No trail overlay is drawn in touch-to-start mode.
            if ( !_bAnimateTouchToStart )
            {
            Vector2 s = new Vector2( _game.width, _game.height ) / new Vector2( 480.0f, 480.0f * ratio );
            for ( int i = 0; i < _pastilles.Count(); ++i )
            {
                Vector2 pos = _pastilles[i];
                // The dot sprite is a 66x56 texel region at y=200 of a 256 atlas, drawn as 33x14
                // centred on the point.
                Rect2 texCoords = new Rect2( 0.0f, 200.0f / 256.0f, 66.0f / 256.0f, 56.0f / 256.0f );
                pos = (pos - originScreen) * s;
                Rect2 rect = new Rect2( pos.X - 16, pos.Y - 7, 33, 14 );
                _game._renderUtils.DrawTextureRect( rect, ETextures.MapPastilles, texCoords, Color.White );
            }

            for ( int i = 0; i < _islands.Count(); ++i )
            {
                Vector2 pos = _islands[i];
                pos = (pos - originScreen) * s;

                // The island sprite is a 166x152 region at the atlas origin, drawn as 83x38
                // centred on the point.
                Rect2 texCoordsIsland = new Rect2( 0.0f, 0.0f, 166.0f / 256.0f, 152.0f / 256.0f );
                _game._renderUtils.DrawTextureRect( new Rect2( pos.X - 42, pos.Y - 19, 83, 38 ), ETextures.MapPastilles, texCoordsIsland, Color.White );
            }
            }
        }

        /// <summary>
        /// Runs the intro from 0 to 1; the trail lists are left as they are.
        /// </summary>
        public void AnimateIntro()
        {
            _bAnimateIntro = true;
            _bAnimate = true;
            _bAnimateTouchToStart = false;
            _time = 0.0f;
            _toTime = 1.0f;
        }

        /// <summary>
        /// Runs the animation into a level. index is 1-based and, after subtracting 1, is clamped
        /// to 0..5; for example, 3 gives _time 0.4 and _toTime 0.6. The trail is rebuilt up to the
        /// start, so earlier levels already show dots and islands.
        /// </summary>
        public void AnimateTo( int index, bool bDebug )
        {
            _pastilles.Clear();
            _islands.Clear();

            _bAnimateTouchToStart = false;
            _bAnimateIntro = false;
            _bAnimate = true;
            _bDebug = bDebug;

            index = (int)MathHelper.Clamp( (float)(index-1), 0.0f, 5.0f );
            _time = index / 5.0f;
            _toTime = (index+1) / 5.0f;

            InitPath( 0.0f, _time );
        }

        /// <summary>
        /// Stops the level and intro clocks; Draw then only orbits the camera and draws no overlay.
        /// </summary>
        public void AnimateTouchToStart()
        {
            _bAnimateIntro = false;
            _bAnimate = false;
            _bAnimateTouchToStart = true;
            _time = 0.0f;
        }

        /// <summary>
        /// Static view at the start of a level. index is 0-based here and clamped to 0..5, so 2
        /// gives 0.4. Draw then centres the camera on trajectory at _time without advancing it.
        /// Without bDisplayPath, the lists keep their old contents.
        /// </summary>
        public void SetWorld( int index, bool bDisplayPath )
        {
            _bAnimateIntro = false;
            _bAnimate = false;
            _bAnimateTouchToStart = false;

            index = (int)MathHelper.Clamp( (float)index, 0.0f, 5.0f );
            _time = index / 5.0f;

            float ratio = _game.height / _game.width;
            _scrollImage._filmedRect._size = new Vector2( 480, 480 * ratio );
            if ( bDisplayPath )
                InitPath( 0, _time);
        }
    }
}
