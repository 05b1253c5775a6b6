/*
 * Runs one level session: it builds the HUD, turns touches into selection and edit actions on
 * physics actors or into camera scrolling, decides when a level ends, and draws the background,
 * HUD and magnifier lens. A touch goes through TouchesBegan (pick an actor with a physics query
 * and DoSelectActor), then TouchesMoved (drag through TouchesMovedSelection or scroll), then
 * TouchesEnded (double-click delete or EndEditMode). The selection fields, _editMode,
 * _deltaWithFingers and _bHideInterface are shared by all of these and by the drawing code.
 * SelectLevel sets the environment, loads the map, builds the tutorial and inventory, and starts
 * an intro cinematic. DrawUI calls UpdateUI each frame, which moves the intro and replay
 * cinematics forward and shows the end-of-level panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Box2D.XNA;

namespace iBM_XNA
{
    /// <summary>
    /// Holds the per-level play state. Each touch handler works through _game's camera, game
    /// manager and physics world. DoSelectActor clears all three selection slots before it fills
    /// one, so at most one of _selectedActor, _selectedBomb and _selectedBar is set after a
    /// selection.
    /// </summary>
    public class GameView : ViewInterface
    {
        // INSTANCE
        public enum EditMode
        {
            None,
            /// <summary>
            /// Default mode, set at the top of every DoSelectActor call: a drag moves the selected
            /// object, keeping the finger offset stored in _deltaWithFingers.
            /// </summary>
            Move,
            /// <summary>
            /// Turning the finger around a selected bomb changes its fuse (_life) in proportion to
            /// the change in angle, instead of moving the bomb.
            /// </summary>
            Time,
            Scroll,
            Rotate
        }

	    /// <summary>
	    /// Length of the intro's opening wait, in seconds. UpdateReplayCinematic adds frame time to
	    /// _transitionTime until it reaches this value, and only then moves the camera. Quit sets
	    /// _transitionTime straight to this value.
	    /// </summary>
	    public static float kCircleTransitionDuration = 0.5f;
        /// <summary>
        /// Two TouchesBegan calls less than this many seconds apart mark a double click. In Edit
        /// mode, the following TouchesEnded then deletes the actor under the finger and puts it
        /// back in the inventory.
        /// </summary>
        public static float kDoubleClickDelay = 0.3f;

        /// <summary>
        /// Two-point curve built in the constructor, from 0.5 at t=0 to 1.0 at t=1. The intro
        /// evaluates it at elapsed/2 seconds, together with the level's view scale, to get the
        /// camera scale for each frame.
        /// </summary>
        private InterpCurveFloat _curveCinematicScale;
        /// <summary>
        /// True while the level plays back toward its saved state after StartReplay. While it is
        /// set, the win and fail panels are held back and PressStart will not start a second
        /// replay.
        /// </summary>
        public bool _bCinematicReplay;
        /// <summary>
        /// Set by SelectLevel and cleared by UpdateReplayCinematic when the intro camera move
        /// finishes. Until then, gameplay and the buttons stay disabled.
        /// </summary>
        public bool _bCinematicIntro;
        /// <summary>
        /// Intro time counted after the opening wait. It grows by _game._deltaTime each frame and
        /// is compared against a total of 2 seconds.
        /// </summary>
        public float _cinematicElapsedTime;
        private Game1 _game;
        /// <summary>
        /// Second camera used only by DrawZoom. It is overwritten from the main camera each time
        /// the lens is drawn, then re-centred so the lens shows the area under the finger.
        /// </summary>
        public Camera2D _zoomCamera;
        /// <summary>
        /// Turns on the magnifier drawn by DrawZoom. It is set when a non-bomb actor is grabbed and
        /// cleared when a drag starts with nothing selected or when an Edit-mode touch ends.
        /// </summary>
        public bool _bZoomEnabled;
        /// <summary>
        /// Chooses what TouchesMovedSelection does with the finger for the current selection: Move,
        /// Time for a bomb fuse, or Rotate.
        /// </summary>
        private EditMode _editMode;
        private BasicEffect _simpleColorEffect;

        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Screen-space position of the latest touch, updated by TouchesBegan and TouchesMoved.
        /// </summary>
        public Vector2 _currentLocation;
        /// <summary>
        /// Screen-space position where the current touch started, set only by TouchesBegan.
        /// </summary>
        public Vector2 _touchStartLocation;
        /// <summary>
        /// World-space position of the latest touch, written at the end of TouchesBegan and
        /// TouchesMoved.
        /// </summary>
        private Vector2 _worldLastLocation;
        public UIButton _menuButton;
        public UIButton _startButton;
        public UIWidget _uiRoot;
        public UIListGameItems _listGameItems;
        public UIListEndLevel _listEndLevel;
        public UIToolbarGame _toolbarGame;
        public UITextDialog _textDialog;
        public UIQuestionDialog _questionDialog;
        public UIPauseMenu _pauseMenu;
        public ActionScriptManager _scriptManager;

        public bool _bHideInterface;
        public float _actorAngle;
        /// <summary>
        /// Actor being edited when it is a balloon or a wheel, or any actor in the editor.
        /// DoSelectActor sets it only after UnSelectAll has cleared the other slots.
        /// </summary>
        public Actor _selectedActor;
        /// <summary>
        /// Bomb whose position or fuse is being edited. Unlike the other slots, EndEditMode keeps
        /// it selected after the finger lifts, so a later tap near it can re-enter timer mode.
        /// </summary>
        public Bomb _selectedBomb;
        /// <summary>
        /// Bar whose ends or whole body are being moved. MoveBar reads its _selectedExtrema to know
        /// which end follows the finger.
        /// </summary>
        public Bar _selectedBar;
        /// <summary>
        /// World offset from the selected object's position to the finger at the moment of the
        /// grab. Drags subtract it so the object keeps its place under the finger instead of
        /// jumping its centre to the touch point.
        /// </summary>
        public Vector2 _deltaWithFingers;
        /// <summary>
        /// Game time of the last TouchesBegan, used to detect double clicks on both touch-down and
        /// touch-up.
        /// </summary>
        private float _lastTouchTime;
        /// <summary>
        /// Set when the second touch of a double click comes down. TouchesEnded reads it and clears
        /// it.
        /// </summary>
        private bool _doubleClick;
        /// <summary>
        /// Previous angle, in radians, of the finger around the selected bomb. Each move uses the
        /// difference from this angle to turn the bomb and change its fuse.
        /// </summary>
        private float _bombAngle;
        /// <summary>
        /// True when SelectActorAnchors picked an actor through one of its selection points, so
        /// MoveBar stretches only the chosen end of a bar. False when the brick fallback or a newly
        /// spawned bar was picked, so the whole bar moves.
        /// </summary>
        private bool _bIsMovingExtrema;
        /// <summary>
        /// World point the magnifier centres on. It follows the finger, or the clamped bar end
        /// while a bar end is dragged.
        /// </summary>
        private Vector2 _zoomCenter;

        /// <summary>
        /// Index into _game._gameWorld._levels. It is Constants.kIndexNone until SelectLevel
        /// chooses a level.
        /// </summary>
        public int _levelIndex;
        public LevelInfo _currentLevel;
        /// <summary>
        /// Ambient particle emitter for the current environment. InitEnvironmentFx replaces it, and
        /// it is null for environments without effects.
        /// </summary>
        ParticleEmitter _envFx;
        /// <summary>
        /// Screen-space finger movement from the latest camera scroll. UpdateEnvironmentFx adds it
        /// to every live particle once and then resets it to zero.
        /// </summary>
        public Vector2 _scrollFxSpeed;
        /// <summary>
        /// Starts at EEnv.Max, so the first SetEnvironment call with any other value does not
        /// return early and loads the environment's resources.
        /// </summary>
        public EEnv _environment;
        /// <summary>
        /// Foreground colour chosen by SetEnvironment for each environment.
        /// </summary>
        public Color _fgColor;

        /// <summary>
        /// Horizontal scroll of the sky strip in texture pixels. DrawBG advances it by 0.2 per call
        /// and wraps it with a period of 1024.
        /// </summary>
        public float _skyOffset;

        public GameView(Game1 game)
        {
            _game = game;
            _zoomCamera = new Camera2D();
            // The lens camera starts at half the game's width and height. DrawZoom later overrides
            // its size with 800x480.
            _zoomCamera._size = new Vector2(game.width/2f, game.height/2f);
            _bZoomEnabled = false;
            _levelIndex = Constants.kIndexNone;
            _editMode = EditMode.Move;

            var w = 129;
            var h = 96;
            // Start button sits in the bottom-left corner of a 480-pixel-high layout: y = 480 - 96
            // = 384.
            _startButton = new UIButton(new Vector2(4, 480 - h), new Vector2(w, h));
            _startButton._bEnabled = true;
            _startButton._bIsToggleable = true;
            _startButton._texture = (int)ETextures.UIStart;
            // _uvs and _selectedUvs are two regions of the same texture, one for each toggle
            // state.
            _startButton._uvs = new Rectangle(0, 96, 129, 96);
            _startButton._selectedUvs = new Rectangle(0, 0, 129, 96);
            // Pressing Start calls PressStart, which toggles between Edit and Simulation modes.
            _startButton._onSelectCallback = OnUIButtonSelectCallbackWrapper;

            w = 65;
            h = 43;
            _menuButton = new UIButton(new Vector2(4, 4), new Vector2(w, h));
            _menuButton._bEnabled = true;
            _menuButton._bIsToggleable = true;
            _menuButton._texture = (int)ETextures.BackMenuButton;
            _menuButton._uvs = new Rectangle(178, 246, 65, 43);
            // Both states use the same region, so the menu button does not change look when it is
            // toggled.
            _menuButton._selectedUvs = new Rectangle(178, 246, 65, 43);
            // The menu button's toggle state decides whether the game toolbar is shown.
            _menuButton._onSelectCallback = OnUIButtonSelectMenuCallbackWrapper;
            _bHideInterface = false;

            // Every HUD widget hangs under _uiRoot, which the touch handlers and DrawUI call
            // directly. Only _listGameItems also gets its own TouchesEnded and Update calls from
            // this class.
            _uiRoot = new UIWidget();
            _uiRoot.SetRoot();
            _pauseMenu = new UIPauseMenu(game);
            _uiRoot.AddWidget(_pauseMenu);
            _uiRoot.AddWidget(_startButton);
            _uiRoot.AddWidget(_menuButton);
            _listEndLevel = new UIListEndLevel(game);
            _uiRoot.AddWidget(_listEndLevel);
            _listGameItems = new UIListGameItems(game);
            _uiRoot.AddWidget(_listGameItems);
            _toolbarGame = new UIToolbarGame(game);
            _uiRoot.AddWidget(_toolbarGame);
            _textDialog = new UITextDialog(game);
            _uiRoot.AddWidget(_textDialog);
            _questionDialog = new UIQuestionDialog(game);
            _uiRoot.AddWidget(_questionDialog);
            
            // The current origin and the target are both set to the visible position, so the
            // inventory panel appears at once instead of sliding in.
            _listGameItems._rect._origin =
                _listGameItems._targetPos = UIListGameItems.panelVisible;
            _listGameItems._bIsEmpty = false;
            _listGameItems._posFirstItem = 1;
            _listGameItems.Enable(true);
            _listGameItems._bDisableInput = false;

            // Actors added to this list get their DrawUI called on the next DrawUI pass, after
            // which the list is cleared.
            _actorsToDrawUI = new List<Actor>();
            _environment = EEnv.Max;
            
            // Stencil state that marks the lens area. The depth test always passes, and every
            // pixel drawn writes the reference value 1 into the stencil buffer.
            _markStencil = new DepthStencilState();
            var s = _markStencil;
            s.DepthBufferFunction = CompareFunction.Always;
            s.StencilEnable = true;
            s.StencilPass = StencilOperation.Replace;
            s.StencilWriteMask = 0xFF;
            s.StencilMask = 0xFF;
            s.ReferenceStencil = 0x1;

            // Stencil state that only lets pixels through where the stencil already equals 1. Its
            // pass operation is left at its default, so drawing does not change the mark.
            _writeStencil = new DepthStencilState();
            s = _writeStencil;
            s.DepthBufferFunction = CompareFunction.Always;
            s.StencilFunction = CompareFunction.Equal;
            s.StencilEnable = true;
            s.StencilWriteMask = 0xFF;
            s.StencilMask = 0xFF;
            s.ReferenceStencil = 1;

            // Stencil state that zeroes the stencil for every pixel drawn. DrawBG uses it for the
            // first full-screen background quad, so the lens mark from the previous frame is
            // erased.
            _clearStencil = new DepthStencilState();
            s = _clearStencil;
            s.StencilPass = StencilOperation.Zero;
            s.DepthBufferFunction = CompareFunction.Always;
            s.StencilFunction = CompareFunction.Always;
            s.StencilEnable = true;
            s.StencilWriteMask = 0xFF;
            s.StencilMask = 0xFF;
            s.ReferenceStencil = 0;

            // Scale curve for the intro: half scale at the start, full scale at the end of the
            // 2-second move.
            _curveCinematicScale = new InterpCurveFloat(2);
            _curveCinematicScale.AppendPoint(0f, 0.5f);
            _curveCinematicScale.AppendPoint(1f, 1.0f);

            _scriptManager = new ActionScriptManager();
        }

        void OnUIButtonSelectCallbackWrapper(int index, object userData)
        {
            // The button index and user data are ignored; any press of Start calls PressStart.
            PressStart();
        }

        void OnUIButtonSelectMenuCallbackWrapper(int index, object userData)
        {
            // Shows and switches the toolbar according to the menu button's new toggle state.
            AudioDevice.Play(ESounds.MenuClick);
            _toolbarGame.Enable(_menuButton._bIsToggled);
            _toolbarGame.Switch(_menuButton._bIsToggled);
        }

        /// <summary>
        /// Leaves the level by resetting the menu button, hiding the toolbar, and asking the game
        /// for a 0.5-second cinematic transition out to the level list. Disposing the level is not
        /// done here.
        /// </summary>
        public void Close()
        {
            _menuButton._bEnabled = true;
            _menuButton._bIsToggled = false;

            _toolbarGame.Enable(false);

            _game._bCinematicTransitionOut = true;
            _game._transitionTime = 0.5f;
            _game._bCinematicTransitionToListLevel = true;
        }

        /// <summary>
        /// Clears each selection slot that is set, resetting the object's own _bIsSelected flag as
        /// well as the view's reference. It does nothing when all three slots are already null.
        /// </summary>
        void UnSelectAll()
        {
            if (_selectedActor != null) {
                _selectedActor._bIsSelected = false;
                _selectedActor = null;
            }
            if (_selectedBomb != null) {
                _selectedBomb._bIsSelected = false;
                _selectedBomb = null;
            }
            if (_selectedBar != null) {
                _selectedBar._bIsSelected = false;
                _selectedBar = null;
            }
        }

        /// <summary>
        /// Routes a picked actor by type into one of the three selection slots and returns true
        /// when something was selected. It returns false for null and for unhandled types.
        /// _editMode is reset to Move first, even when nothing gets selected.
        /// </summary>
        bool DoSelectActor(Actor actor, Vector2 world)
        {
            _editMode = EditMode.Move;
            if (actor == null) {
                return false;
            }
            // In the editor this branch takes every actor type, bombs and bars included, because
            // the editor check is tested before the type checks.
            if (_game._gameManager._bIsEditor ||
                actor._actorType == (ushort)ActorType.Balloon ||
                actor._actorType == (ushort)ActorType.Wheel) {
                UnSelectAll();
                if (actor._actorType == (ushort)ActorType.Balloon) {
                    AudioDevice.Play(ESounds.EditBalloon1);
                } else {
                    AudioDevice.Play(ESounds.EditWheel);
                }
                _selectedActor = actor;
                actor._bIsSelected = true;
                // Remember where on the actor the finger landed, so later drags keep that offset.
                _deltaWithFingers = world - actor.GetPosition();
                return true;
            } else if (actor._actorType == (ushort)ActorType.Bomb) {
                // The previous bomb is kept before UnSelectAll, because UnSelectAll nulls
                // _selectedBomb.
                Bomb oldSelectedBomb = _selectedBomb;
                UnSelectAll();
                Bomb selectedBomb = (Bomb)actor;
                if (oldSelectedBomb != null && oldSelectedBomb != selectedBomb) {
                    oldSelectedBomb._bIsSelected = false;
                }
                // Select bomb for new selection :)
                _selectedBomb = selectedBomb;
                selectedBomb._bIsSelected = true;
                var center = world - selectedBomb.GetPosition();
                // Distance from the bomb centre, converted to screen pixels by the camera scale.
                // For example, a world offset of 10 at scale 2 is 20 px, inside the 32 px core, so
                // the bomb moves. An offset of 20 at scale 2 is 40 px, so the fuse timer is used
                // when it is allowed.
                float dst = center.Length()*_game._camera._scale;
                if (dst < 32) {
                    if (!_game._gameManager._bIsEditor) {
                        _editMode = EditMode.Move;
                    }
                    AudioDevice.Play(ESounds.EditBomb);
                } else if (_game._gameManager._bCanUseBombTimer){
                    _editMode = EditMode.Time;
                    // Seeds the angle so the first move gives a small delta instead of one
                    // measured from a stale angle.
                    _bombAngle = (float)Math.Atan2(center.Y, center.X);
                }
                _deltaWithFingers = world - actor.GetPosition();
                return true;
            } else if (actor._actorType == (ushort)ActorType.Bar) {
                UnSelectAll();
                Bar bar = (Bar)actor;
                _selectedBar = bar;
                bar._bIsSelected = true;
                Vector2 first, last;
                // Picks the bar end nearer the finger using squared distances. A tie selects end
                // 1.
                _selectedBar.ComputeExtremas(out first, out last);
                float distance1 = (first - world).LengthSquared();
                float distance2 = (last - world).LengthSquared();

                if (distance1 < distance2) {
                    _selectedBar._selectedExtrema = 0;
                }
                else {
                    _selectedBar._selectedExtrema = 1;
                }
                AudioDevice.Play(ESounds.EditRope);
                // The offset is stored even for end drags; MoveBar uses it only when the whole bar
                // moves.
                _deltaWithFingers = world - actor.GetPosition();
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// True when any of the three selection slots holds an object. TouchesMoved uses it to
        /// choose between dragging and scrolling.
        /// </summary>
        public bool HasObjectSelected()
        {
            return _selectedActor != null ||
                   _selectedBomb != null ||
                   _selectedBar != null;
        }

        /// <summary>
        /// Collects candidates from a broad-phase query. It keeps the selectable dynamic actor
        /// whose selection point scores best, and buffers every bar and brick it meets for the
        /// fallback in SelectActorAnchors.
        /// </summary>
        public class SelectActorAnchorsCallback {
            public int _count;
            public Brick[] _brickBuffer;
            public int _numBricks;
            public Camera2D _camera;
            public Vector2 _center;
            public float _radius;
            public Actor _closestActor;
            public float _closestDist;

            public SelectActorAnchorsCallback(Vector2 center, float radius, Camera2D camera)
            {
                // _count counts every proxy the query reports, including those on static bodies.
                _count = 0;
                _numBricks = 0;
                _center = center;
                _radius = radius;
                _camera = camera;
                // Forty slots; each selectable bar or brick the query reports takes one.
                _brickBuffer = new Brick[40];
                _closestActor = null;
                // Large starting value, so the first point inside the radius wins.
                _closestDist = 1e10f;
            }

            /// <summary>
            /// Called once per overlapping proxy. Returning true lets the tree keep reporting.
            /// </summary>
            public bool ReportFixtureCallback(int proxyId)
            {
                BroadPhase broadPhase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
                DynamicTree dynamicTree = broadPhase.GetDynamicTree();
                Fixture fixture = (Fixture)dynamicTree.GetUserData(proxyId);
                Body body = fixture.GetBody();
                ++_count;

                // Don't select static bodies even if they possess a shape :)
                if (body.GetType() == BodyType.Dynamic) {
                    // Fixtures on dynamic bodies with no Actor user data are skipped.
                    Actor actor = (Actor)body.GetUserData();
                    if (actor == null) {
                        return true;
                    }

                    // If more than one fixture we are touching a device a small selection radius is enough :D 
                    float selectionRadius = _radius;
                    // After the first reported proxy, the radius becomes the actor's own selection
                    // radius divided by min(1, scale). For example, radius 10 becomes 20 at scale
                    // 0.5 and stays 10 at scale 2.
                    if (_count > 1) {
                        selectionRadius = actor.GetSelectionRadius()/(Math.Min(1.0f, _camera._scale));
                    }
                    // Squared once here so it compares directly with the squared distances below.
                    selectionRadius *= selectionRadius;
                    if (actor != null && actor._bIsSelectable) {
                        if (actor._actorType == (ushort)ActorType.Bar ||
                            actor._actorType ==(ushort)ActorType.Brick) {
                            // Bars and bricks are buffered for the brick fallback even when none
                            // of their points is close enough.
                            _brickBuffer[_numBricks++] = (Brick)actor;
                        }
                        Vector2[] buffer;
                        // Asks the actor for at most 4 selection points, written into buffer.
                        int numPoints = actor.GetSelectionPoints(out buffer, 4);
                        for (int i=0; i<numPoints; i++) {
                            float distance = (_center - buffer[i]).LengthSquared();
                            // A point must lie inside the radius, and its score (squared distance
                            // times squared radius) must beat the best so far. For example, radius
                            // 10 and distance 5 give 25 < 100 and a score of 25 * 100 = 2500.
                            if (distance < selectionRadius && distance*selectionRadius < _closestDist) {
                                _closestActor = actor;
                                _closestDist = distance*selectionRadius;
                            }
                        }
                    }
                }
                return true; //Continue the query
            }
        }

        /// <summary>
        /// Picks an actor in two stages: first the best selection point found by the callback,
        /// then, if none is found, the nearest buffered bar or brick by body distance. It sets
        /// _bIsMovingExtrema to show which stage won.
        /// </summary>
        Actor SelectActorAnchors(Vector2 center, float radius)
        {
            AABB aabb;
            aabb = new AABB();
            // Query boxes are in physics units, and screen-space world values are scaled by world2PhyScale (0.05).
            // For example, center (200,100) with radius 38 gives a box from (8.1,3.1) to
            // (11.9,6.9).
            aabb.lowerBound = new Vector2((center.X-radius)*Physics.world2PhyScale,
                                          (center.Y-radius)*Physics.world2PhyScale);
            aabb.upperBound = new Vector2((center.X+radius)*Physics.world2PhyScale,
                                          (center.Y+radius)*Physics.world2PhyScale);
            // Assumes an end-point grab. It is turned off only if the brick fallback below makes
            // the pick.
            _bIsMovingExtrema = true;
            BroadPhase broadPhase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
            DynamicTree dynamicTree = broadPhase.GetDynamicTree();
            SelectActorAnchorsCallback callback = new SelectActorAnchorsCallback(center, radius, _game._camera);
            // The callback reads the same broad phase again for each proxy to map it back to its
            // fixture.
            dynamicTree.Query(callback.ReportFixtureCallback, ref aabb);

            // Select Active bricks dimensions before moving extrema
            if (callback._closestActor == null) {
                // Restarts the best distance for the fallback scan, which uses plain squared
                // distances instead of the callback's weighted scores.
                callback._closestDist = 999999.0f;
                for (int i=0; i<callback._numBricks; i++) {
                    var brick = callback._brickBuffer[i];
                    // Here the selection radius is multiplied by the camera scale, while the
                    // callback divides by min(1, scale).
                    float minRadius = brick.GetSelectionRadius()*_game._camera._scale;
                    minRadius *= minRadius;
                    float distance = brick.DistanceSquaredTo(center); // we don't care about extrema that much
                    if (distance < callback._closestDist && distance < minRadius) {
                        callback._closestActor = brick;
                        callback._closestDist = distance;
                        // A brick picked this way is moved as a whole, not by an end.
                        _bIsMovingExtrema = false;
                    }
                }
            }
            // Null when nothing selectable was close enough in either stage.
            return callback._closestActor;
        }

        /// <summary>
        /// Broad-phase callback that stops at the first selectable actor on a dynamic body. The
        /// result depends on the order in which the tree reports proxies, not on distance.
        /// </summary>
        public class SelectActorCallback {
            public Camera2D _camera;
            public Vector2 _center;
            public float _radius;
            public Actor _selectedActor;

            public SelectActorCallback(Vector2 center, float radius, Camera2D camera)
            {
                _center = center;
                _radius = radius;
                _camera = camera;
            }

            public bool ReportFixtureCallback(int proxyId)
            {
                BroadPhase broadPhase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
                DynamicTree dynamicTree = broadPhase.GetDynamicTree();
                Fixture fixture = (Fixture)dynamicTree.GetUserData(proxyId);
                Body body = fixture.GetBody();

                // Don't select static bodies even if they possess a shape :)
                if (body.GetType() == BodyType.Dynamic) {
                    Actor actor = (Actor)body.GetUserData();
                    if (actor == null) {
                        return true;
                    }
                    if (actor != null && actor._bIsSelectable) {
                        _selectedActor = actor;
                        // Returning false ends the query at once, so _selectedActor holds the
                        // first match.
                        return false;
                    }
                }
                return true; //Continue the query
            }
        }
        /// <summary>
        /// Returns the first selectable dynamic actor whose fixture proxy overlaps the square of
        /// half-size radius around center, or null. Double-click delete calls it with radius 8.
        /// </summary>
        Actor SelectActor(Vector2 center, float radius)
        {
            AABB aabb;
            aabb = new AABB();
            // World units are scaled into physics units, the same way as in SelectActorAnchors.
            aabb.lowerBound = new Vector2((center.X-radius)*Physics.world2PhyScale,
                                          (center.Y-radius)*Physics.world2PhyScale);
            aabb.upperBound = new Vector2((center.X+radius)*Physics.world2PhyScale,
                                          (center.Y+radius)*Physics.world2PhyScale);
            BroadPhase broadPhase = Physics.GetInstance()._world.GetContactManager().GetBroadPhase();
            DynamicTree dynamicTree = broadPhase.GetDynamicTree();
            SelectActorCallback callback = new SelectActorCallback(center, radius, _game._camera);
            dynamicTree.Query(callback.ReportFixtureCallback, ref aabb);
            return callback._selectedActor;
        }

        public override void TouchesBegan(Vector2 location)
        {
            // Both screen positions are recorded before the double-click check, so they update
            // even on a touch that returns early.
            _currentLocation = location;
            _touchStartLocation = location;

            // Time since the previous TouchesBegan. A gap strictly between 0 and 0.3 seconds marks
            // a double click, and this touch returns before the UI hit test and before any
            // selection. TouchesEnded then does the delete.
            var deltaTime = _game._absoluteTime - _lastTouchTime;
            if (deltaTime > 0 && deltaTime < kDoubleClickDelay) {
                _doubleClick = true;
                _lastTouchTime = _game._absoluteTime;
                return;
            }
            _doubleClick = false;
            // A plain touch restarts the double-click clock.
            _lastTouchTime = _game._absoluteTime;
            
            Vector2 world;
            _game._camera.ScreenToWorld(out world, location);
            
            // The UI is hit-tested first. While the HUD is visible, a touch the UI consumes clears
            // the selection and never reaches the world.
            var uiConsume = _uiRoot.TouchesBegan(location);
            // Scrolling in TouchesMoved measures from this position, so it must be set on
            // touch-down.
            _game._touchLastLocation = location;
            _worldLastLocation = world;

            if (!_bHideInterface) {
                if (uiConsume) {
                    UnSelectAll();
                    return;
                }
            }
            // World selection happens only in Edit mode while gameplay is enabled, so intro and
            // replay touches leave the selection alone.
            if (_game._gameMode == GameMode.Edit && !_game._gameManager._bDisableGameplay) {
                _zoomCenter = world;
                Actor actor = null;
                // The search radius is 38 world units divided by min(scale, 1). It is 76 at scale
                // 0.5 and stays 38 at any scale of 1 or more.
                actor = SelectActorAnchors(world, 38.0f/Math.Min(_game._camera._scale, 1));
                // Bombs do not turn on the magnifier; every other successful grab does.
                if (actor != null && DoSelectActor(actor, world)) {
                    if (actor._actorType != (ushort)ActorType.Bomb) {
                        _bZoomEnabled = true;
                    }
                } else {
                    // Nothing was picked, but a bomb is still selected from an earlier touch. A
                    // tap inside the bomb's own radius keeps it selected and, when the timer is
                    // allowed, enters Time mode.
                    if (_selectedBomb != null) {
                        // It's much faster to do the check over the bomb selection instead searching for objects again :)
                        actor = _selectedBomb != null ? _selectedBomb : _selectedActor;
                        // At this point actor is _selectedBomb, since this block runs only when it
                        // is set.
                        Vector2 actorPosition = actor.GetPosition();
                        var center = world - actorPosition;
                        float radius = actor.GetSelectionRadius();
                        if (center.LengthSquared() < radius*radius) {
                            // The offset is stored so a Move-mode drag that follows keeps the
                            // finger position.
                            _deltaWithFingers = center;
                            if (_game._gameManager._bCanUseBombTimer) {
                                _editMode = EditMode.Time;
                                // Both the rotation angle and the bomb angle start from the
                                // finger's current direction, so the first move turns the fuse by
                                // a small delta.
                                _actorAngle = _bombAngle = (float)Math.Atan2(center.Y, center.X);
                            }
                            return;
                        } else {
                            // A tap outside the bomb drops its selection.
                            UnSelectAll();
                        }
                    }
                    // Signs are looked up when nothing was selected. Reading one hides the HUD and
                    // opens the text dialog at its first line.
                    if (!uiConsume) {
                        // No click on a actor; check for sign reading
                        actor = _game._gameManager.SelectTickableActors(world, 34);
                        // Only a Sign result reacts to the tap; any other tickable actor returned
                        // here is ignored.
                        if (actor != null && actor._actorType == (ushort)ActorType.Sign) {
                            var sign = (Sign)actor;
                            sign.SetHasBeenRead(true);
                            SetButtonsVisibility(false);
                            _bHideInterface = true;
                            _textDialog.Enable(true, null);
                            _textDialog._currentLine = 1;
                            AudioDevice.Play(ESounds.MenuClick);
                        }
                    }
                    // The selection is cleared after a miss, whether or not a sign was opened.
                    UnSelectAll();
                }
            }
        }

        /// <summary>
        /// Drags the selected bar in one of two ways. When an end is held, that end follows the
        /// finger, limited to Bar.MaxLength from the fixed end, and attachments are searched each
        /// move. Otherwise the whole bar follows the finger loose and is reattached only on touch
        /// end.
        /// </summary>
        void MoveBar(Vector2 world, bool isTouchEnd)
        {
            if (_bIsMovingExtrema) {
                // Remove bar until it finds a new solution
                Vector2 first, last;
                // The current end points are read before Detach(false), so the fixed end stays
                // where it was.
                _selectedBar.ComputeExtremas(out first, out last);
                _selectedBar.Detach(false);
                // The old end actors are kept so a change of attachment can be heard.
                Actor firstActor = _selectedBar._firstActor;
                Actor lastActor = _selectedBar._lastActor;
                Vector2 newWorld = world;
                if (_selectedBar._selectedExtrema == 0) {
                    Vector2 dir0 = world-last;
                    // The dragged end is clamped onto a circle around the fixed end. For example,
                    // with the fixed end at (0,0) and the finger at (3*MaxLength,0), the end lands
                    // at (MaxLength,0).
                    if (dir0.LengthSquared() > Bar.MaxLength*Bar.MaxLength) {
                        dir0.Normalize();
                        newWorld = last + dir0*Bar.MaxLength;
                    }
                    // The fixed end is passed in its own slot, so the bar keeps its orientation.
                    _game._gameManager.FindAttachment(_selectedBar, newWorld, last);
                } else {
                    Vector2 dir0 = world-first;
                    if (dir0.LengthSquared() > Bar.MaxLength*Bar.MaxLength) {
                        dir0.Normalize();
                        newWorld = first + dir0*Bar.MaxLength;
                    }
                    _game._gameManager.FindAttachment(_selectedBar, first, newWorld);
                }
                // The magnifier follows the clamped end, not the raw finger.
                _zoomCenter = newWorld;
                // The attach sound plays only when an end now sits on a non-null actor that
                // differs from before.
                if ((_selectedBar._firstActor != null && firstActor != _selectedBar._firstActor) ||
                    (_selectedBar._lastActor != null && lastActor != _selectedBar._lastActor)) {
                    AudioDevice.Play(ESounds.EditAttach);
                }
            } else {
                Actor firstActor = _selectedBar._firstActor;
                Actor lastActor = _selectedBar._lastActor;  
                // The bar is detached with true and moved by the grab offset. It stays unattached
                // until the touch ends.
                _selectedBar.Detach(true);
                _selectedBar.SetPosition(world - _deltaWithFingers);
                if (isTouchEnd) {
                    // Attach to the floor automatically by searching for things to attach :)
                    Vector2 first, last;
                    // End points are taken after the final move, so the attachment search uses the
                    // dropped pose.
                    _selectedBar.ComputeExtremas(out first, out last);
                    _game._gameManager.FindAttachment(_selectedBar, first, last);
                    if ((_selectedBar._firstActor != null && firstActor != _selectedBar._firstActor) ||
                        (_selectedBar._lastActor != null && lastActor != _selectedBar._lastActor)) {
                        AudioDevice.Play(ESounds.EditAttach);
                    }
                }
            }
        }

        /// <summary>
        /// After an attached actor moves, this rebuilds the bars jointed to it. The first pass
        /// pulls the new position back within Bar.MaxLength of a bar's far end when the move would
        /// overstretch it. The second pass destroys each bar and recreates it from its far end to
        /// the actor's anchor.
        /// </summary>
        void MoveAttachedBodies(Actor actor, Vector2 world)
        {
            var body = actor._physicsComponent._body;
            Bar longestBar = null;
            float maxDist = 0;
            if (body != null) {
                // First pass: walks the joint edges to find bars that the move would stretch past
                // MaxLength.
                for (var jeLink = body.GetJointList(); jeLink != null; jeLink = jeLink.Next) {
                    if (jeLink.Other != null && jeLink.Other.GetUserData() != null) {
                        var other = (Actor)jeLink.Other.GetUserData();
                        if (other != null) { 
                            if (other._actorType == (ushort)ActorType.Bar) {
                                // Limit using the most strict bar
                                var bar = (Bar)other;
                                Vector2 first, last;
                                bar.ComputeExtremas(out first, out last);
                                float distance1 = (first - world).LengthSquared();
                                float distance2 = (last - world).LengthSquared();
                                // The larger of the two squared distances says how far the bar
                                // would have to reach.
                                float maxDistance = Math.Max(distance1, distance2);

                                // A later bar replaces an earlier clamp only when its reach is
                                // larger than the one already applied. world is recomputed after
                                // each accepted clamp.
                                if (maxDistance > maxDist && maxDistance > Bar.MaxLength*Bar.MaxLength) {
                                    maxDist = maxDistance;
                                    longestBar = bar;
                                    // Update new world to force a correct pose
                                    if (distance1 < distance2) {
                                        // The actor is at the bar's first end, so the position is
                                        // pulled onto the MaxLength circle around the last end.
                                        Vector2 worldDir = world-last;
                                        worldDir.Normalize();
                                        world = last + worldDir*Bar.MaxLength;
                                    } else {
                                        Vector2 worldDir = world-first;
                                        worldDir.Normalize();
                                        world = first + worldDir*Bar.MaxLength;
                                    }
                                }
                            }
                        }
                    }
                }
                if (longestBar != null) {
                    // The actor is repositioned only when some bar forced a clamp. Otherwise the
                    // caller's position stands.
                    actor.SetPosition(world);
                }
                JointEdge jeNext;
                // jeNext is read before the bar is destroyed and recreated, so the walk does not
                // depend on this edge after the bar's joints change.
                for (var jeLink = body.GetJointList(); jeLink != null; jeLink = jeNext) {
                    jeNext = jeLink.Next;
                    if (jeLink.Other != null && jeLink.Other.GetUserData() != null) {
                        var other = (Actor)jeLink.Other.GetUserData();
                        if (other != null) {
                            if (other._actorType == (ushort)ActorType.Bar) {
                                // Rebuild the bar to follow the moved actor
                                var bar = (Bar)other;
                                // Squared distances to world decide which end of the bar belongs
                                // to the moved actor.
                                Vector2 first, last;
                                bar.ComputeExtremas(out first, out last);
                                bar.Destroy();
                                // Defaults to the touch point; when the bar's end actor exists,
                                // its anchor position is used instead.
                                Vector2 lastTouch = world;
                                float distance1 = (first - world).LengthSquared();
                                float distance2 = (last - world).LengthSquared();
                                if (distance1 < distance2) {
                                    if (bar._firstActor != null) {
                                        bar._firstActor.GetAnchor(bar._firstAnchorIndex, out lastTouch);
                                    }
                                    // The bar is recreated from the moved actor's anchor to its
                                    // untouched last end, with the same end actors.
                                    bar.Create(lastTouch, last, bar._firstActor, bar._lastActor, 6f);
                                } else {
                                    if (bar._lastActor != null) {
                                        bar._lastActor.GetAnchor(bar._lastAnchorIndex, out lastTouch);
                                    }
                                    // Mirror case: the first end stays, and the last end goes to
                                    // the moved actor's anchor.
                                    bar.Create(first, lastTouch, bar._firstActor, bar._lastActor, 6f);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies one drag step to the current selection. A bar takes priority, then a selected
        /// actor, then a bomb. Each branch reads _editMode.
        /// </summary>
        public void TouchesMovedSelection(Vector2 world)
        {
            if (_selectedBar != null) {
                MoveBar(world, false);
                return;
            }

            if (_selectedActor != null) {
                if (_editMode == EditMode.Rotate) {
                    // Rotate adds the change in finger angle around the actor since the last move,
                    // then pushes the new angle to the physics body.
                    var actorPosition = _selectedActor.GetPosition();
                    var center = world - actorPosition;
                    float angle = (float)Math.Atan2(center.Y, center.X);
                    float deltaAngle = angle-_actorAngle;
                    _selectedActor._angle += deltaAngle;
                    _selectedActor.UpdateBodyFromObject();
                    _actorAngle = angle;
                } else if (_editMode == EditMode.Move) {
                    // Move keeps the grab offset, then drags the actor's jointed bars along with
                    // it.
                    world = world - _deltaWithFingers;
                    _selectedActor.SetPosition(world);
                    MoveAttachedBodies(_selectedActor, world);
                }
            } else if (_selectedBomb != null) {
                if (_editMode == EditMode.Move) {
                    // A bomb moves freely with no attached-bar handling.
                    world = world - _deltaWithFingers;
                    _selectedBomb.SetPosition(world);
                } else if (_editMode == EditMode.Time) {
                    // Time mode turns the bomb by the change in finger angle and, under the rule
                    // below, changes the fuse by 0.2 per radian.
                    var actorPosition = _selectedBomb.GetPosition();
                    var center = world - actorPosition;
                    float angle = (float)Math.Atan2(center.Y, center.X);
                    float deltaAngle = angle-_bombAngle;
                    _selectedBomb._angle += deltaAngle;
                    // Atan2 wraps at plus and minus pi, so crossing that line gives a jump near
                    // 2*pi. Steps of 1 radian or more leave _life unchanged. A 0.1 rad turn adds
                    // 0.02 to _life.
                    if (Math.Abs(deltaAngle) < 1) {
                        _selectedBomb._life += deltaAngle*0.2f;
                        // A tick plays each time _life drifts more than 0.1 from the last tick,
                        // which is about every half radian of turning.
                        if (Math.Abs(_selectedBomb._life-_selectedBomb._lifeLastSound) > 0.1f) {
                            _selectedBomb._lifeLastSound = _selectedBomb._life;
                            AudioDevice.Play(ESounds.Tic);
                        }
                    }
                    // The fuse is floored at 0.05, so turning backwards cannot take it to zero or
                    // below.
                    if (_selectedBomb._life < 0.05f) {
                        _selectedBomb._life = 0.05f;
                    }
                    // Stores the angle for the next step's delta, even when the step was too large
                    // to change the fuse.
                    _bombAngle = angle;
                }
            }
        }

        public override void TouchesMoved(Vector2 location)
        {
            Vector2 world;
            _game._camera.ScreenToWorld(out world, location);
            // The magnifier follows the finger on every move; MoveBar may override this with a
            // clamped end.
            _zoomCenter = world;
            _currentLocation = location;
            // The UI sees every move, even when gameplay is disabled.
            var uiConsume = _uiRoot.TouchesMoved(location);

            // With gameplay disabled the method returns before _game._touchLastLocation is
            // updated, so the next scroll measures from the older position.
            if (_game._gameManager._bDisableGameplay)
                return;

            if (_game._gameMode == GameMode.Edit) {
                bool bHasObjectSelected = HasObjectSelected();
                // Touches over the inventory panel do not scroll the camera.
                bool isOverGameItemUI = _listGameItems.IsInside(location);
                
                if (bHasObjectSelected) {
                    TouchesMovedSelection(world);
                } else {
                    _bZoomEnabled = false;
                    // Fetch past selection coming form the inventory objects
                    if (!_bHideInterface && _listGameItems._newlySpawned != null) {
                        // An item just dragged out of the inventory becomes selected on its first
                        // move. From then on it is dragged like any other selection.
                        DoSelectActor(_listGameItems._newlySpawned, world);
                        if (_listGameItems._newlySpawned._actorType != (ushort)ActorType.Bomb) {
                            _bZoomEnabled = true;
                        }
                        if (_listGameItems._newlySpawned._actorType == (ushort)ActorType.Bar) {
                            // A freshly spawned bar moves as a whole instead of by an end.
                            _bIsMovingExtrema = false;
                        }
                        // The spawn is consumed once, so later moves go through the normal
                        // selection path.
                        _listGameItems._newlySpawned = null;
                        return;
                    } else {
                        if (!uiConsume && !_bHideInterface && !isOverGameItemUI && 
                            !_game._gameManager._bLockedCamera) {
                            // Scroll the camera around
                            var deltaPos = location - _game._touchLastLocation;
                            // Scrolling needs the touch to be free of the UI and the panel, the
                            // HUD shown, and the camera unlocked.
                            var cam = _game._camera;
                            cam._lastPos = cam._pos;
                            // The screen delta is divided by scale to get world units, and
                            // subtracted so the scene follows the finger. For example, 20 px at
                            // scale 2 moves the camera 10 units.
                            cam._pos -= deltaPos/cam._scale;
                            _scrollFxSpeed = deltaPos;
                        }
                    }
                }
            } else {
                if (!_game._gameManager._bLockedCamera) {
                    // Scroll the camera around
                    var deltaPos = location - _game._touchLastLocation;
                    // In Simulation mode the camera scrolls through cam.Scroll, and a zero move is
                    // skipped.
                    _scrollFxSpeed = deltaPos;
                    var cam = _game._camera;
                    if (deltaPos.LengthSquared() > 0) {
                        cam.Scroll(-deltaPos/cam._scale);
                    }
                }
            }

            // Both last-known positions update after the move is handled, so the next delta is
            // measured from here.
            _game._touchLastLocation = location;
            _worldLastLocation = world;
        }
        /// <summary>
        /// Sets only the panel's target position and restarts its blend clock; DrawUI does the
        /// slide over the following 0.5 seconds. When showing, an empty list keeps its target, but
        /// the clock is still reset.
        /// </summary>
        void SetListItemVisibility(bool bVisible)
        {
            if (!bVisible) {
                _listGameItems._targetPos = UIListGameItems.panelHidden;
                _listGameItems._startBlendTime = _game._absoluteTime;
            } else {
                if (!_listGameItems._bIsEmpty) {
                    if (_listGameItems._bIsEditingInventory) {
                        _listGameItems._targetPos = UIListGameItems.panelVisibleLarge;
                    } else {
                        _listGameItems._targetPos = UIListGameItems.panelVisible;
                    }
                }
                _listGameItems._startBlendTime = _game._absoluteTime;
            }
        }

        /// <summary>
        /// Finishes the edit for a touch that ends. A bar gets its final placement and
        /// reattachment, a wheel or balloon gets its final position and rebuilt bars, and
        /// everything except a bomb is unselected.
        /// </summary>
        public void EndEditMode(Vector2 world)
        {
            if (_game._gameMode == GameMode.Edit) {
                // In Edit mode the lens closes and the inventory panel slides back in.
                _bZoomEnabled = false;
                SetListItemVisibility(true);
            }

            if (_selectedBar != null) {
                // Passing true makes a whole-bar move reattach its ends at the drop position.
                MoveBar(world, true);
                _selectedBar._bIsSelected = false;
                _selectedBar = null;
            } else if (_selectedActor != null) {
                // Only wheels and balloons get their final position reapplied; other actors keep
                // the pose from the last move.
                if (_selectedActor._actorType == (ushort)ActorType.Wheel ||
                    _selectedActor._actorType == (ushort)ActorType.Balloon) {
                    world = world - _deltaWithFingers;
                    _selectedActor.SetPosition(world);
                    MoveAttachedBodies(_selectedActor, world);
                    float selectionRadius = _selectedActor.GetSelectionRadius();
                }
            }
            var allowUnselect = true;
            // A selected bomb stays selected after release, so the next tap near it can adjust its
            // timer.
            if (_selectedBomb != null) {
                allowUnselect = false;
            }
            // Allow manual unselection by clicking on UIListGameItems
            if (allowUnselect) {
                UnSelectAll();
            }
        }

        /// <summary>
        /// Handles a touch that ends. A double click in Edit mode deletes the actor under the
        /// finger. Otherwise the edit is finished, the inventory panel may take the touch, and the
        /// UI root receives it.
        /// </summary>
        public override void TouchesEnded(Vector2 location)
        {
            Vector2 world;
            _game._camera.ScreenToWorld(out world, location);
            if (!_game._gameManager._bDisableGameplay) {
                // The time is measured from the second touch-down, so the release must also come
                // within kDoubleClickDelay.
                var deltaTime = _game._absoluteTime - _lastTouchTime;
                if (_doubleClick && deltaTime < kDoubleClickDelay) {
                    _doubleClick = false;
                    if (_game._gameMode == GameMode.Edit) {
                        // Select the exact actor we are pressing
                        var actor = SelectActor(world, 8.0f);
                        // The actor goes back to the inventory count before it is deleted from the
                        // game.
                        if (actor != null) {
                            UnSelectAll();
                            _listGameItems.AddItemQuantity(actor, 1);
                            _game._gameManager.DeleteUserActor(actor);
                            AudioDevice.Play(ESounds.Erase);
                        }
                        // In Edit mode a double click returns here even when nothing was hit, so
                        // EndEditMode and the UI release are skipped for this touch.
                        return;
                    }
                }

                // This runs for every release while gameplay is enabled and no Edit-mode double
                // click was handled.
                EndEditMode(world);
                if (!_bHideInterface) {
                    // Check if we are trying to add a new custom item
                    if (_listGameItems.TouchesEnded(location))
                        return;
                }
            }
            // Reached when gameplay is disabled or the inventory panel did not claim the touch.
            _uiRoot.TouchesEnded(location);
        }

        /// <summary>
        /// Puts Start and menu back in their default untoggled, enabled state, hides the toolbar,
        /// and disables six of its items.
        /// </summary>
        void ResetButtons()
        {
            _startButton._bIsToggled = false;
            _startButton._bEnabled = true;

            _menuButton._bEnabled = true;
            _menuButton._bIsToggled = false;

            _toolbarGame.Enable(false);
            _toolbarGame._items[(int)EToolbarGame.Edit]._bEnabled = false;
            _toolbarGame._items[(int)EToolbarGame.Save]._bEnabled = false;
            _toolbarGame._items[(int)EToolbarGame.Rename]._bEnabled = false;
            _toolbarGame._items[(int)EToolbarGame.Help]._bEnabled = false;
            _toolbarGame._items[(int)EToolbarGame.Undo]._bEnabled = false;
            _toolbarGame._items[(int)EToolbarGame.Redo]._bEnabled = false;
            // Resize(false) is called last, after the items are disabled.
            _toolbarGame.Resize(false);
        }

        /// <summary>
        /// Shows or hides Start, the menu button and the inventory panel together. The toolbar is
        /// only ever hidden here; showing it is left to the menu button's callback.
        /// </summary>
        public void SetButtonsVisibility(bool bVisible)
        {
            // Start is untoggled in both cases, so a shown button always starts in its default
            // look.
            _startButton._bIsToggled = false;
            _startButton._bEnabled = bVisible;

            _menuButton._bEnabled = bVisible;
            if (!bVisible)
                _toolbarGame.Enable(bVisible);


            SetListItemVisibility(bVisible);
        }

        /// <summary>
        /// Opens the end-level panel in its success form with Next enabled, and hides the HUD.
        /// </summary>
        void EnableListEndLevel()
        {
            _listEndLevel._bHasFailed = false;
            _listEndLevel.Enable(true);

            LevelInfo level = _game._gameWorld._levels[_levelIndex];
            _listEndLevel._items[(int)EListEndLevelButtons.Next]._bEnabled = true;
            _bHideInterface = true;
            SetButtonsVisibility(false);
        }

        /// <summary>
        /// Score is time*200 + flowers*100, plus 100 when all flowers were taken; 0.9999 allows for
        /// float rounding. For example, time 0.5 with flowers 1.0 gives 100 + 100 + 100 = 300. The
        /// tutorial value of 0.5 flowers with time 0.5 gives 150. The cast truncates.
        /// </summary>
        int ComputeLevelScore(float time, float flowers, int medal)
        {
            float score = time*200 + flowers*100;

            if (flowers >= 0.9999f) {
                score += 100;
            }
            return (int)score;
        }

        /// <summary>
        /// Environment upkeep is currently only the ambient particle update.
        /// </summary>
        public void UpdateEnvironment(float deltaTime)
        {
            UpdateEnvironmentFx();
        }

        /// <summary>
        /// Per-frame game logic, called from DrawUI. It ticks the tutorial script and ambient
        /// effects, moves the cinematics forward, then acts on end-level panel buttons, the win or
        /// fail state, and the question dialog, in that order.
        /// </summary>
        public void UpdateUI(float deltaTime)
        {
            if (_game._gameManager._bDisplayTutorialElements) {
                _scriptManager.Tick();
            }

            UpdateEnvironment(deltaTime);
            UpdateReplayCinematic(deltaTime);

            // Next was pressed: game data is saved and a 0.5-second transition out starts.
            if (_listEndLevel._bNextLevel) {
                _listEndLevel._bNextLevel = false;
                _game.SaveGameData();
                _game._bCinematicTransitionOut = true;
                _game._transitionTime = 0.5f;
            } else if (_listEndLevel._bQuit) {
                _listEndLevel._bQuit = false;
                Close();
            } else if (_game._gameManager._bHasFailed && !_listEndLevel._bEnabled && !_bCinematicReplay) {
                _listEndLevel._bHasFailed = true;
                _listEndLevel.Enable(true);
                _listEndLevel._items[(int)EListEndLevelButtons.Next]._bEnabled = false;
                _bHideInterface = true;
                SetButtonsVisibility(false);
            } else if (_game._gameManager._bHasWin && !_listEndLevel._bEnabled && !_bCinematicReplay) {
                // Compute level score
                LevelInfo level = _game._gameWorld._levels[_levelIndex];

                // Compute medal
                var medalResult = 0;
                // First medal: all bonuses collected. A level with no bonuses also passes, because
                // 0 equals 0.
                if (_game._gameManager._numBonusCollected == _game._gameManager._numBonus) {
                    medalResult++;
                }
                // Special case for tutorials with no flowers to collect
                if (_game._gameManager._numBonus == 0) {
                    // With nothing to collect, flowers is fixed at 0.5 instead of a 0/0 division.
                    level._flowers = 0.5f;
                } else {
                    // For example, 3 of 4 bonuses gives 0.75.
                    level._flowers = (float)_game._gameManager._numBonusCollected/(float)_game._gameManager._numBonus;
                }
                float time = _game._gameManager._simulationTime;
                // Second medal: the time is under best time plus 10 percent. With best 20, a time
                // of 21.5 passes (1.5 < 2) and 25 does not. Any time below best passes too.
                if (time-level.bestTime < level.bestTime*0.1f) {
                    medalResult++;
                }
                // For example, time 15 with best 20 gives 0.25. Any time at or above best clamps
                // to 0 in the next line.
                float timeScore = 1.0f - (_game._gameManager._simulationTime/level.bestTime);
                level._time = MathHelper.Clamp(timeScore, 0, 1); 
                // The stored medal only ever rises; the panel shows this run's medal.
                if (medalResult > level._medal) {
                    level._medal = medalResult;
                }
                _listEndLevel._medal = medalResult;
                // Level time score
                level._score = ComputeLevelScore(MathHelper.Clamp(timeScore, 0, 1), level._flowers, medalResult);
                // The panel shows this run's score even if an earlier run scored higher.
                _listEndLevel._score = (int)level._score;
                var bHasExtraMode = _game._gameManager._bExtraModeUnlocked;
                bool bShouldAllowTransition = false;
                var island = level._island;
                // Checked before _gameWorld.Update, so it records whether the island still had
                // locked levels before this win.
                if (island.Levels.Count()-island._numUnlocked > 0) {
                    bShouldAllowTransition = true;
                }
                // The flag below is set only when this win's Update leaves every level of the
                // island unlocked, where some were locked before.
                _game._gameWorld.Update(_currentLevel._index);
                if (bShouldAllowTransition && 
                   island._numUnlocked == island.Levels.Count()) {
                    _bShouldTransitionToNextIsland = true;
                } else {
                    _bShouldTransitionToNextIsland = false;
                }
                EnableListEndLevel();

                _bHideInterface = true;
                SetButtonsVisibility(false);
            }

            // OK reloads the level from scratch (map, inventory, Edit mode). Either answer closes
            // the dialog, unpauses, and gives back the HUD and gameplay.
            if (_questionDialog._bOk ||
                _questionDialog._bCancel) {
                if (_questionDialog._bOk) {
                    DisposeLevel();
                    LoadMap();
                    UpdateInventory(_levelIndex, false);
                    _game._gameMode = GameMode.Edit;
                    // One zero-time manager update runs right after the reload.
                    _game._gameManager.Update(0);
                }
                _questionDialog._bOk = false;
                _questionDialog._bCancel = false;

                _questionDialog.Enable(false);
                _game._bPaused = false;
                SetButtonsVisibility(true);
                _listGameItems._bDisableInput = false;
                _bHideInterface = false;
                _game._gameManager._bDisableGameplay = false;
            }
        }

        /// <summary>
        /// Lens mark state; see the constructor for its settings.
        /// </summary>
        DepthStencilState _markStencil;
        DepthStencilState _writeStencil;
        public DepthStencilState _clearStencil;
        public List<Actor> _actorsToDrawUI;
        bool _bCinematicTransition;
        /// <summary>
        /// Intro wait counter, compared with kCircleTransitionDuration.
        /// </summary>
        float _transitionTime;
        /// <summary>
        /// Set by the win handling when this win finished unlocking the island. SelectNextLevel
        /// reads it and clears it to go to the menu instead of the next level.
        /// </summary>
        public bool _bShouldTransitionToNextIsland;
        /// <summary>
        /// Inventory last built by UpdateInventory from the current level's item counts.
        /// </summary>
        private Inventory _inventory;

        /// <summary>
        /// Draws the screen background for the current environment into an 800x480 target. The
        /// first opaque pass uses _clearStencil to erase the lens mark. Country, Snow and Indus add
        /// a wrapping sky strip and a foreground layer from lower regions of the same texture.
        /// </summary>
        public void DrawBG(GameTime gameTime)
        {
            // Drawn in UI view space, so the background does not move with the camera.
            _game.setUIView();
            _skyOffset += 0.2f; // Wrapping speed
            // The offset wraps with the texture's 1024-pixel width, so it stays bounded as the sky
            // scrolls.
            _skyOffset = MathUtils.GoogleModulo(_skyOffset, 1024f);
            var clearMode = _clearStencil;
            if (_environment == EEnv.Country) {
                // Opaque pass over the whole screen; its stencil zeroing resets the buffer for
                // DrawZoom.
                _spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, SamplerState.LinearClamp,
                    clearMode, RasterizerState.CullNone, null, _game._mViewProjection);
                var drawPos = new Vector2(0, 0);
                var bgCountryTex = _game._resourceManager._textures[(int)ETextures.ENVCountry_BG];
                _spriteBatch.Draw(bgCountryTex, new Rectangle((int)drawPos.X, (int)drawPos.Y, 800, 480), 
                                  new Rectangle(0, 0, 1024, 614), Color.White);
                _spriteBatch.End();

                // LinearWrap lets the source rectangle run past the texture edge as _skyOffset
                // grows, so the strip repeats.
                _spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.LinearWrap,
                    DepthStencilState.None, RasterizerState.CullNone, null, _game._mViewProjection);
                var bgCountrySkyTex = _game._resourceManager._textures[(int)ETextures.ENV4_Sky];
                // The sky strip is 200 px tall at y=150; its source x shifts by _skyOffset.
                _spriteBatch.Draw(bgCountrySkyTex, new Rectangle((int)drawPos.X, (int)drawPos.Y+150, 800, 200), 
                                  new Rectangle((int)+_skyOffset, 0, 1024, 256), Color.White);
                _spriteBatch.End();

                // Alpha-blended foreground from a lower region of the same texture, drawn over the
                // sky.
                _spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.LinearClamp,
                    DepthStencilState.None, RasterizerState.CullNone, null, _game._mViewProjection);
                _spriteBatch.Draw(bgCountryTex, new Rectangle((int)drawPos.X, (int)drawPos.Y, 800, 480), 
                                  new Rectangle(0, 921, 1024, 614), Color.White);
                _spriteBatch.End();
            } else if (_environment == EEnv.Water) {
                // Water has a single opaque layer with an 800x480 source, so there is no sky
                // strip.
                _spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, SamplerState.LinearClamp,
                    clearMode, RasterizerState.CullNone, null, _game._mViewProjection);
                var drawPos = new Vector2(0, 0);
                var bgTex = _game._resourceManager._textures[(int)ETextures.ENVCountry_BG];
                _spriteBatch.Draw(bgTex, new Rectangle((int)drawPos.X, (int)drawPos.Y, 800, 480), 
                                  new Rectangle(0, 0, 800, 480), Color.White);
                _spriteBatch.End();
            } else if (_environment == EEnv.Snow || _environment == EEnv.Indus) {
                var bgTex = _game._resourceManager._textures[(int)ETextures.ENVCountry_BG];
                _spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, SamplerState.LinearClamp,
                    clearMode, RasterizerState.CullNone, null, _game._mViewProjection);
                var drawPos = new Vector2(0, 0);
                _spriteBatch.Draw(bgTex, new Rectangle((int)drawPos.X, (int)drawPos.Y, 800, 480), 
                                  new Rectangle(0, 0, 1024, 614), Color.White);
                _spriteBatch.End();
                // Snow and Indus place the sky strip higher, at y=100, and take their foreground
                // from source y=768.
                _spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.LinearWrap,
                    DepthStencilState.None, RasterizerState.CullNone, null, _game._mViewProjection);
                var bgCountrySkyTex = _game._resourceManager._textures[(int)ETextures.ENV5_Sky];
                _spriteBatch.Draw(bgCountrySkyTex, new Rectangle((int)drawPos.X, (int)drawPos.Y+100, 800, 200), 
                                  new Rectangle((int)+_skyOffset, 0, 1024, 256), Color.White);
                _spriteBatch.End();
                _spriteBatch.Begin(SpriteSortMode.Texture, BlendState.AlphaBlend, SamplerState.LinearClamp,
                    DepthStencilState.None, RasterizerState.CullNone, null, _game._mViewProjection);
                _spriteBatch.Draw(bgTex, new Rectangle(0, 0, 800, 480), 
                                  new Rectangle(0, 768, 1024, 614), Color.White);
                _spriteBatch.End();
            } else {
                var drawPos = new Vector2(0, 0);
                var bgTex = _game._resourceManager._textures[(int)ETextures.ENVCountry_BG];
                // This last branch draws only when the texture is present; otherwise the stencil
                // is not cleared here.
                if (bgTex != null) {
                    _spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Opaque, SamplerState.LinearClamp,
                        clearMode, RasterizerState.CullNone, null, _game._mViewProjection);
                    _spriteBatch.Draw(bgTex, new Rectangle((int)drawPos.X, (int)drawPos.Y, 800, 480), 
                                      new Rectangle(0, 0, 800, 480), Color.White);
                    _spriteBatch.End();
                }
            }
        }

        public override void DrawUI(GameTime gameTime)
        {
            // The frame time comes from the Milliseconds component only, so it stays under one
            // second; time is the game's own clock, which the panel's blend start is read from.
            var deltaTime = gameTime.ElapsedGameTime.Milliseconds*0.001f;
            // Game time is used instead of gameTime so the panel blend matches the _startBlendTime
            // stamps written by SetListItemVisibility.
            var time = _game._absoluteTime;

            _game._renderUtils.SetSamplerState(SamplerState.PointClamp);
            // Game logic for end-of-level and the cinematics runs here, so it moves forward only
            // when DrawUI is called.
            UpdateUI(deltaTime);
            _game.setUIView();
            _game._resourceManager._viewProjection = _game._mViewProjection;
            if (!_bHideInterface) {
                foreach (var actor in _actorsToDrawUI) {
                    actor.DrawUI();
                }
            }
            // Cleared every frame, even when the HUD is hidden, so actors must be added again for
            // each frame.
            _actorsToDrawUI.Clear();
            if (!_bHideInterface && _game._gameManager._bDisplayTutorialElements) {
                _scriptManager.Render();
            }

            if (!_bHideInterface) {

                // Animate inventory panel
                float value = 1.0f;
                // Moves the panel a fraction dt/remaining of the way left, which lands on target
                // when the 0.5-second window ends. For example, 0.1 s in with dt 0.016 gives
                // 0.016/0.4 = 0.04. When remaining is no more than dt, value stays 1 and the panel
                // snaps.
                float elapsedTime = Math.Max((float)(time - _listGameItems._startBlendTime), 0.0f);
                float remainingTime = Math.Max(0.5f - elapsedTime, 0);
                if (remainingTime > deltaTime) {
                    value = MathHelper.Clamp(deltaTime/remainingTime, 0, 1);
                }
                
                _listGameItems._rect._origin = MathUtils.Lerp(_listGameItems._rect._origin, _listGameItems._targetPos, value);
                _listGameItems.Update(deltaTime);
            }
            // The UI root is drawn even when the HUD is hidden.
            _uiRoot.Draw(_game._resourceManager);
            _game._renderUtils.SetSamplerState(SamplerState.LinearWrap);
        }

        /// <summary>
        /// Draws the magnifier above the finger. A circle is stamped into the stencil, every
        /// drawable component is redrawn through _zoomCamera where the stencil is 1, and the lens
        /// frame texture goes on top. Nothing is drawn unless _bZoomEnabled is set.
        /// </summary>
        public void DrawZoom(GameTime gameTime)
        {
            if (!_bZoomEnabled)
                return;

            Vector2 center;
            // The lens panel is 100*1.5 = 150 px square.
            float factor = 1.5f;
            Vector2 zoomSize = new Vector2(100*factor, 100*factor); 
            _game._camera.WorldToScreen(out center, _zoomCenter);
            Vector2 panelPosition = center;
            // The panel's top-left sits 160 px above the finger (150 plus a 10 px gap) and is
            // centred horizontally on it.
            panelPosition.Y -= zoomSize.Y + 10;
            panelPosition.X = center.X - zoomSize.X*0.5f;

            // The lens centre is 75 + 10 = 85 px above the finger.
            center.Y = center.Y - (zoomSize.Y*0.5f + 10);
            // lensRadius is the lens radius in world units, half of 150 px less 1, divided by scale. At
            // scale 1 that is 74.
            float lensRadius = (100*factor*0.5f-1) / _game._camera._scale;

            // The lens centre is mapped back to world space for the stencil circle.
            Vector2 worldCenter;
            _game._camera.ScreenToWorld(out worldCenter, center);
            // Pending draws are flushed before each stencil state change, so earlier geometry is
            // not drawn under the wrong state.
            _game._renderUtils.Flush();
            _game._renderUtils.SetDepthStencilState(_markStencil);
            // The circle is drawn at 97 percent of the lens radius, so the stencil area sits
            // inside the frame.
            _game._renderUtils.DrawSolidCircle(worldCenter, lensRadius*0.97f, Vector2.One, Color.Wheat);
            _game._renderUtils.Flush();
            _game._renderUtils.SetDepthStencilState(_writeStencil);

            // The zoom camera starts from the main camera's settings, which the next lines
            // override.
            _game._camera.Copy(ref _zoomCamera);
            var sciRect = new Rect2(center.X, center.Y, zoomSize.X, zoomSize.Y);
            _zoomCamera._bRenderUI = false;
            _zoomCamera._size = new Vector2(800, 480);
            // Position is the main camera _pos plus half its _size in world units, shifted down by
            // half the panel height, 75/scale.
            var zoomCameraPosition = _game._camera._pos + (_game._camera._size*0.5f)/_game._camera._scale;
            zoomCameraPosition.Y = zoomCameraPosition.Y + (zoomSize.Y*0.5f)/_game._camera._scale;
            _zoomCamera.Teleport(zoomCameraPosition);
            _game.UpdateViewParameters(_zoomCamera, _zoomCamera._viewMatrix);
            // Every DrawableGameComponent draws a second time, and only where the stencil mark is
            // 1.
            foreach (IGameComponent o in _game.Components) {
                var component = ((GameComponent)o);
                if (component is DrawableGameComponent) {
                    ((DrawableGameComponent)(component)).Draw(gameTime);
                }
            }
            _game._renderUtils.Flush();

            // The stencil is turned off before the frame, so the lens texture draws whole, at
            // panelPosition, 2*lensRadius across.
            _game._renderUtils.SetDepthStencilState(DepthStencilState.None);
            _game._renderUtils.SetBlendState(BlendState.AlphaBlend);
            _game._camera.ScreenToWorld(out worldCenter, panelPosition);
            var lensRect = new Rect2(worldCenter.X, worldCenter.Y, 2*lensRadius, 2*lensRadius);
            _game._renderUtils.DrawTextureRect(lensRect, ETextures.Lens, new Rectangle(0, 0, 128, 128), Color.White);
        }

        /// <summary>
        /// DrawBG uses _spriteBatch, so this must run before the first DrawBG call.
        /// </summary>
        public void LoadContent()
        {
            _spriteBatch = new SpriteBatch(_game.GraphicsDevice);
            _simpleColorEffect = new BasicEffect(_game.GraphicsDevice);
            _simpleColorEffect.TextureEnabled = true;
            _simpleColorEffect.Texture = _game._resourceManager._textures[(int)ETextures.HeightShape];
        }

        /// <summary>
        /// Moves on after a win. On the last level it shows the end screen if the island asks for
        /// one. When the island changes, or this win finished unlocking the island, it goes to the
        /// menu. Otherwise it loads the next level directly.
        /// </summary>
        public void SelectNextLevel()
        {
            // An index past the end is wrapped to 0 before the next index is computed.
            if (_levelIndex >= _game._gameWorld._levels.Count()) {
                _levelIndex = 0;
            }
            var currentIsland = _currentLevel._island;
            var currentLevel = _currentLevel;
            var newLevelIndex = _levelIndex+1;

            // There is no level after the last one. When the island's bShowEnd is 0, the method
            // returns without leaving the level.
            if (newLevelIndex >= _game._gameWorld._levels.Count()) {
                if (currentIsland.bShowEnd != 0) {
                    LeaveLevel(false);
                    _game._menuView.Enable();
                    _game._menuView.ShowEnd();
                    return;
                } else {
                    return;
                }
            }

            LeaveLevel(false);
            var newLevel = _game._gameWorld._levels[newLevelIndex];

            // The flag is cleared on use, so it affects only one transition.
            if (_bShouldTransitionToNextIsland || newLevel._island != currentLevel._island) {
                if (_bShouldTransitionToNextIsland) {
                    _bShouldTransitionToNextIsland = false;
                }
                var nextIsland = newLevel._island;
                // The next island has nothing left to unlock. Trial builds open the purchase
                // screen; others run the world transition to it.
                if (nextIsland._numLevelsToUnlock == 0) {
                    // Go to in app menu -> Treasure Island Message
                    if (_game._bIsTrial) {
                        _game._menuView.Enable();
                        _game._menuView._listLevels.Enable(false);
                        _game._menuView._purchase.Enable(true);
                    } else {
                        // Unlock new world
                        _game._menuView.Enable();
                        _game._menuView._listLevels.Enable(true);
                        _game._menuView.SelectWorldTransition(nextIsland);
                    }
                } else {
                    _game._menuView.Enable();
                    // The current island's level list is refreshed before it is shown.
                    _game._menuView._listLevels.UpdateListLevel(currentIsland._index, true);
                    _game._menuView._listLevels.Enable(true);
                }
            } else {
                _levelIndex = newLevelIndex;
                // Same island: the next level loads with the full SelectLevel setup, intro
                // included.
                SelectLevel(_levelIndex, false);
            }
                  
        }

        /// <summary>
        /// Tears the current level down. The selection is cleared first so it does not refer to
        /// disposed actors, then the level is disposed, user actors are deleted and the manager is
        /// reset.
        /// </summary>
        void DisposeLevel()
        {
            UnSelectAll();
            if (_game._level != null) {
                _game._level.Dispose();
                _game._level = null;
            }
            _game._gameManager.DeleteAllUserActor();
            _game._gameManager.Reset();
            // A forced collection and finalizer wait, so the old level's objects are reclaimed
            // before the next load.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Disposes the level, closes the end panel and hides the HUD. backToMenu is passed but not
        /// read here.
        /// </summary>
        void LeaveLevel(bool backToMenu)
        {
            DisposeLevel();
            _listEndLevel.Enable(false);
            _bHideInterface = true;
        }

        /// <summary>
        /// Starts playback of the level toward its saved state. The physics update stops, and the
        /// start time is stamped for MoveToSaveState. UpdateReplayCinematic ends the playback and
        /// restarts the game.
        /// </summary>
        public void StartReplay()
        {
            _game._gameManager.ResetWinState();
            _game._gameManager._bDisableGameplay = true;
            AudioDevice.Play(ESounds.Replay);
            _bCinematicReplay = true;
            _game._level._moveToStateStartTime = _game._absoluteTime;
            Physics.GetInstance()._bDisableUpdate = true;
            _bHideInterface = true;
            SetButtonsVisibility(false);
            _listEndLevel.Enable(false);
        }

        /// <summary>
        /// Builds the path "Content/maps/" + fileName + ".map" for the current level and loads it
        /// into _game._level. An out-of-range index leaves _game._level as it was.
        /// </summary>
        public void LoadMap()
        {
            if (_levelIndex >= _game._gameWorld._levels.Count()) {
                return;
            }
            var levelInfo = _game._gameWorld._levels[_levelIndex];
            string fileName = "Content/maps/"+levelInfo.fileName+".map";
            _game._level = new Level(_game, fileName);
        }

        /// <summary>
        /// Reloads the current map in Edit mode. Unlike DisposeLevel, it does not delete user
        /// actors before resetting the manager. RestoreState is called after the new map is loaded.
        /// </summary>
        public void RestartGame()
        {
            UnSelectAll();
            if (_game._level != null) {
                _game._level.Dispose();
                _game._level = null;
            }
            _game._gameManager.Reset();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            LoadMap();
            _game._gameMode = GameMode.Edit;
            _startButton._bIsToggled = false;
            SetListItemVisibility(true);
            _bHideInterface = false;
            _game._gameManager.RestoreState();

            // A tutorial with actions locks the camera and shows its elements again after the
            // restart.
            if ((_scriptManager._current != null) && (_scriptManager._current._actions.Count > 0)) {
                _game._gameManager._bLockedCamera = true;
                _game._gameManager._bDisplayTutorialElements = true;
            }

            // The physics update is turned back on after StartReplay turned it off.
            Physics.GetInstance()._bDisableUpdate = false;
            AudioDevice.Play(ESounds.Start);
            ResetButtons();
        }

        /// <summary>
        /// In Edit mode, switches to Simulation: a SavedMachine is built from the current manager,
        /// the panel hides, physics runs, and every Actor component gets StartSimulation. In
        /// Simulation mode, starts the replay and puts the mode back to Edit right away; this is
        /// refused while a replay is running.
        /// </summary>
        public void PressStart()
        {
            Vector2 world;
            _game._camera.ScreenToWorld(out world, _game._touchLastLocation);
            AudioDevice.Play(ESounds.StartStop);
            if (_game._gameMode == GameMode.Edit) {
                // The SavedMachine is built before the simulation starts moving anything.
                var savedState = new SavedMachine(_game._gameManager, _currentLevel.id);
                SetListItemVisibility(false);
                _game._gameMode = GameMode.Simulation;                
                Physics.GetInstance()._bDisableUpdate = false;
                _game._gameManager.StartSimulation();

                foreach (IGameComponent o in _game.Components) {
                    var component = (GameComponent)o;
                    // Only components that are Actors are started; other game components are left
                    // alone.
                    if (component is Actor) {
                        var actor = (Actor)component;
                        actor.StartSimulation();
                    }
                }
            } else if (!_bCinematicReplay) {
                StartReplay();
                // The mode returns to Edit at once, while the replay flag keeps gameplay disabled
                // until playback ends.
                _game._gameMode = GameMode.Edit;
                SetListItemVisibility(true);
            }
        }

        /// <summary>
        /// Moves both cinematics forward by one frame. A replay ends when MoveToSaveState returns
        /// false, which restores the HUD and restarts the game. The intro waits
        /// kCircleTransitionDuration, then over 2 seconds moves the camera toward a ball and scales
        /// it along the curve, and finally hands control to the player.
        /// </summary>
        public void UpdateReplayCinematic(float deltaTime)
        {
            // MoveToSaveState is called only while a replay runs, because of the && order.
            if (_bCinematicReplay && !_game._level.MoveToSaveState(_game._absoluteTime, deltaTime)) {
                _bHideInterface = false;
                SetButtonsVisibility(true);
                _game._gameManager._bDisableGameplay = false;
                _bCinematicReplay = false;
                _game._gameManager._bMustReset = true;

                RestartGame();

                Physics.GetInstance()._bDisableUpdate = false;
            }
            if (_bCinematicIntro) {
                float totalElapsedTime = 2.0f;
                float s = 0;
                float remainingTime;
                // The wait phase counts the passed deltaTime into _transitionTime.
                if (_transitionTime < kCircleTransitionDuration) {
                    // Wait a little bit
                    _transitionTime += deltaTime;
                } else {
                    // Elapsed intro time uses _game._deltaTime, while the blend fraction below
                    // uses the deltaTime argument.
                    _cinematicElapsedTime += _game._deltaTime;
                    remainingTime = Math.Max(totalElapsedTime-_cinematicElapsedTime, 0);
                    if (remainingTime > deltaTime) {
                        // Same blend as the panel: each frame closes dt/remaining of the gap. For
                        // example, with 1.5 s left and dt 0.05 the camera moves 1/30 of the way.
                        s = MathHelper.Clamp(deltaTime/remainingTime, 0, 1);
                    } else {
                        s = 1;
                        _bCinematicIntro = false;
                        // At the end the camera lands on the level's view centre, and its scale is
                        // set to 1.
                        _game._camera.Teleport(_game._level._view.Center(), _game._level._viewScale);
                        _game._camera.SetScale(1);
                        // Bind Level with scripts :D
                        if ((_scriptManager._current != null) && (_scriptManager._current._actions.Count > 0)) {
                            // Tutorial text appears only once the intro is over; BuildTutorial
                            // leaves it hidden.
                            _game._gameManager._bDisplayTutorialElements = true;
                        }

                        ResetButtons();
                        SetButtonsVisibility(true);
                        _bHideInterface = false;
                        _game._gameManager._bDisableGameplay = false;
                    }
                }
                int ptIdx;
                // The curve is evaluated at elapsed/2. During the wait, elapsed is 0, so this is
                // the curve's start.
                float targetScale = _curveCinematicScale.Eval(_cinematicElapsedTime/totalElapsedTime, _game._level._viewScale, out ptIdx);
                Vector2 initScreenCenter = _game._camera.ScreenCenter();

                // Find farthest ball :D
                Vector2 ballCenter = Vector2.Zero;
                // The target is a ball's position when the manager counts any balls. If the lookup
                // returns null, the target stays at the zero vector.
                if (_game._gameManager._numBalls > 0) {
                    Ball farthestBall = (Ball)_game._gameManager.FindActorByType(ActorType.Ball);
                    if (farthestBall != null) {
                        ballCenter = farthestBall.GetPosition();
                    }
                } else {
                    ballCenter = _game._level._view.Center();
                }
                // Level index 8 shifts the target 100 units down in world y.
                if (_levelIndex == 8) {
                    ballCenter = ballCenter + new Vector2(0, 100);
                }
                // Lerp from the current screen centre by s, so the camera closes the gap a bit
                // more each frame.
                Vector2 worldChaseCenter = MathUtils.Lerp(initScreenCenter, ballCenter, s);
                _game._camera.Teleport(worldChaseCenter, targetScale);
            }
        }

        /// <summary>
        /// Builds a new Inventory from the item counts of the level at _levelIndex. When
        /// bLoadMachine is true, a SavedMachine reads into it for the current level id. The
        /// inventory panel is then refreshed from it.
        /// </summary>
        public void UpdateInventory(int levelIndex, bool bLoadMachine)
        {
            if (_levelIndex >= _game._gameWorld._levels.Count()) {
                return;
            }
            var level = _game._gameWorld._levels[_levelIndex];
            var inventory = _inventory = new Inventory();
            inventory._numItems[(int)EItemInventory.Bomb] = level.bombs;
            inventory._numItems[(int)EItemInventory.Bar] = level.bars;
            inventory._numItems[(int)EItemInventory.Rope] = level.ropes;
            inventory._numItems[(int)EItemInventory.Balloon] = level.balloons;
            inventory._numItems[(int)EItemInventory.Cog] = level.gears;
            inventory._numItems[(int)EItemInventory.Wheel] = level.wheels;
            if (bLoadMachine) {
                SavedMachine s = new SavedMachine();
                s.Read(_game, inventory, _currentLevel.id);
            }

            _listGameItems.UpdateUsingInventory(inventory, false);
        }

        /// <summary>
        /// Chooses the ball texture for an environment; any environment not listed gets RedPet.
        /// </summary>
        private ETextures GetMokiBase(EEnv env)
        {
            switch (env) {
                case EEnv.Country:
                    return ETextures.RedPet;
                case EEnv.Night:
                    return ETextures.SkullPet;
                case EEnv.Water:
                    return ETextures.YoungPet;
                case EEnv.Snow:
                    return ETextures.PinkPet;
                case EEnv.Indus:
                    return ETextures.YoungPet;
                case EEnv.Spring:
                    return ETextures.RedPet;
                case EEnv.Moshitozor:
                    return ETextures.SPPet;
                case EEnv.Jungle:
                    return ETextures.MonkeyM;
            }
            return ETextures.RedPet;
        }

        /// <summary>
        /// Switches resources, props, ambient effects, music and foreground colour to env. It
        /// returns at once when env is already current, so SelectLevel's second call does nothing.
        /// </summary>
        public void SetEnvironment(EEnv env)
        {
            if (_environment == env) {
                return;
            }
            _environment = env;
            _game._resourceManager.InitEnvironment(env);
            Prop.LoadContent(_game.Content, env);

            InitEnvironmentFx();

            switch (env) {
                case EEnv.Country:
                case EEnv.Spring:
                case EEnv.Water:
                case EEnv.Indus:
                    // Music 0 for Country, Spring, Water and Indus; every other environment uses
                    // music 1.
                    _game._audioDevice.LoadMusic(0);
                    break;
                default:
                    _game._audioDevice.LoadMusic(1);
                    break;
            }

            switch (env) { 
                case EEnv.Night:
                    _fgColor = Color.Black;
                    break;
                case EEnv.Country:
                    _fgColor = new Color(8, 121, 82);
                    break;
                case EEnv.Water:
                    _fgColor = new Color(8, 36, 66);
                    break;
                case EEnv.Snow:
                    _fgColor = new Color(255, 255, 255);
                    break;
                case EEnv.Indus:
                    _fgColor = new Color(50, 0, 20);
                    break;
                case EEnv.Moshitozor:
                    _fgColor = new Color(94, 31, 48);
                    break;
                default:
                    _fgColor = Color.Black;
                    break;
            }
            // The ball texture follows the environment, using GetMokiBase's mapping.
            _game._gameManager._currentBallTexture = (int)GetMokiBase(env);
        }

        /// <summary>
        /// Leaves the level for the menu: updates the world with no current level, saves, refreshes
        /// the level list, skips the intro wait, hides the buttons and disposes the level.
        /// </summary>
        public void Quit()
        {
            _game._gameWorld.Update(Constants.kIndexNone);
            _game.SaveGameData();
            _game.UpdateListLevel(_levelIndex);
            _transitionTime = GameView.kCircleTransitionDuration;
            SetButtonsVisibility(false);
            LeaveLevel(true);
        }

        public void BuildTutorial(int levelIndex)
        {
            // Builds the tutorial script for levels 0, 1 and 8 from ActionDisplayText objects
            // given this group. The action count afterwards decides whether a tutorial runs.
            ActionGroup group = new ActionGroup();
            // Build up a script for the tutorial levels
            if (levelIndex == 0) {
                // Add action to draw a dialog and play text
                ActionDisplayText tlkAction = new ActionDisplayText(_game, group,
                                                                    "10_12",
                                                                    new Rect2(418, 75, 140, 200), 0);
                // The text keys and rectangles are used as given; each action gets the next index
                // argument.
                ActionDisplayText tlkAction2 = new ActionDisplayText(_game, group,
                                                                     "10_13",
                                                                     new Rect2(150, 90, 140, 200), 1);
                ActionDisplayText tlkAction3 = new ActionDisplayText(_game, group,
                                                                     "10_14",
                                                                     new Rect2(280, 350, 140, 200), 2);
            } else if (levelIndex == 1) {
                ActionDisplayText tlkAction = new ActionDisplayText(_game, group,
                                                                    "20_10",
                                                                    new Rect2(108, 59, 140, 200), 0);

                ActionDisplayText tlkAction2 = new ActionDisplayText(_game, group,
                                                                     "20_11",
                                                                     new Rect2(470, 45, 140, 200), 1);
            } else if (levelIndex == 8) {
                ActionDisplayText tlkAction = new ActionDisplayText(_game, group,
                                                                    "80_10",
                                                                    new Rect2(20, 80, 140, 200), 0);
                ActionDisplayText tlkAction2 = new ActionDisplayText(_game, group,
                                                                    "80_11",
                                                                    new Rect2(321, 320, 140, 200), 1);
            }
            // With a tutorial, the camera locks and tutorial elements stay hidden until the intro
            // ends; without one, everything is unlocked and the script is cleared.
            if (group._actions.Count > 0) {
                _game._gameManager._bLockedCamera = true;
                _game._gameManager._bDisplayTutorialElements = false;
                _scriptManager._current = group;
            } else {
                _game._gameManager._bLockedCamera = false;
                _game._gameManager._bDisplayTutorialElements = false;
                _scriptManager._current = null;
            }
        }

        public void SelectLevel(int levelIndex, bool bIsInPIE)
        {
            // Restart game states and events
            _game._gameManager.Reset();

            // The manager is reset before any level data is read.
            _levelIndex = levelIndex;
            // An out-of-range index falls back to level 0.
            if (_levelIndex < 0 || _levelIndex >= _game._gameWorld._levels.Count()) {
                // An out-of-range index falls back to level 0.
                _levelIndex = 0;
            } 

            _currentLevel = _game._gameWorld._levels[_levelIndex];
            if (_currentLevel == null)
                return;
            var island = _currentLevel._island;

            SetEnvironment((EEnv)island.environment);
            // The environment is set before the map loads, so the level uses that environment's
            // resources.
            LoadMap();

            // Build GameScript representing the tutorial for the game
            BuildTutorial(_levelIndex);

            // The camera starts at the level's view centre at 1.1 times its view scale; the intro
            // then takes over.
            var cameraPosition = _game._level._view.Center();
            Vector2 center = new Vector2(cameraPosition.X, cameraPosition.Y);
            _game._camera.Teleport(center, _game._level._viewScale*1.1f);

            // The inventory panel starts hidden and slides in when the buttons return after the
            // intro.
            _listGameItems._rect._origin = 
                        _listGameItems._targetPos = UIListGameItems.panelHidden;
            _listGameItems._bIsEmpty = false;
            _listGameItems._bIsEditor = false;
            _listGameItems._posFirstItem = 1;
            _listGameItems.Enable(true);
            _listGameItems._bDisableInput = false;
            // Inventory
            UpdateInventory(_levelIndex, true);

            // Starts the intro with gameplay disabled and both cinematic clocks at zero.
            _bCinematicIntro = true;
            _game._gameManager._bDisableGameplay = true;
            _cinematicElapsedTime = 0;
            _transitionTime = 0;
            SetButtonsVisibility(false);
            _game._gameMode = GameMode.Edit;
            _bHideInterface = true;
            _bHideInterface = false;
            SetEnvironment((EEnv) island.environment);
            // The water controller is on only in the Water environment.
            Physics.GetInstance()._bUseWaterController = (_environment == EEnv.Water);
            _game._gameManager._bDisableGameplay = true;
        }

        /// <summary>
        /// Ambient emitter for Indus: 100 particles of ash, 10 per second, lasting 10 s. Spawns
        /// pick one of three sprite regions and stay black all their life. UpdateEnvironmentFx
        /// resizes the spawn area every frame.
        /// </summary>
        public ParticleEmitter InitEnvironmentIndusFx()
        {
            ParticleEmitter e = new ParticleEmitter(_game._particleManager, 100);
            e._bAllowSpawning = true;
            e._maxLifeTime = 10.0f;
            e._spawnRate = 10;
            e._emitterGravity = new Vector2(4, 0.5f);
            e._texture = (int) ETextures.ParticleAshes;
            BaseParticle init = e._initParticle;
            init._vel = new Vector2(0, 50);
            init._size = new Vector2(30, 30);
            init._color = new Vector4(0, 0, 0, 1);
            ParticleGenerator generator = e._generator;
            generator._maxVelocityAngleRange = (float)Math.PI/2f;
            generator._maxAngularVelocityRange = (float)Math.PI;
            // UpdateEnvironmentFx overwrites this spawn area every frame with the screen width
            // over scale.
            generator._maxPositionSize = new Vector2(480, 20);
            generator._startingAngle = (float)Math.PI/2f;
            generator._maxRangeAngle = (float)Math.PI/2f;
            generator._numSpriteUVSets = 3;
            generator._uvSets = new Rect2[generator._numSpriteUVSets];
            generator._uvSets[0] = new Rect2(1f/64f, 3f/32f, 0.25f, 0.5f);
            generator._uvSets[1] = new Rect2(0.28125f, 0, 23f/64f, 23f/32f);
            generator._uvSets[2] = new Rect2(0.65625f, 0f, 0.3125f, 0.625f);
            generator._bUseSizeCurveForInitOnly = true;
            // Size goes from 6 to 16 over a particle's life, with _bUseSizeCurveForInitOnly set.
            e._curveSize = new InterpCurveVector2(3);
            InterpCurveVector2 curveSize = e._curveSize;
            curveSize.AppendPoint(0.0f/1.0f, new Vector2(6, 6));
            curveSize.AppendPoint(1.0f/1.0f, new Vector2(16, 16));

            e._curveColor = new InterpCurveVector4(3);
            InterpCurveVector4 curveColor = e._curveColor;
            curveColor.AppendPoint(0.0f/1.0f, new Vector4(0, 0, 0, 1));
            curveColor.AppendPoint(0.95f, new Vector4(0, 0, 0, 1));
            curveColor.AppendPoint(1f, new Vector4(0, 0, 0, 1));

            return e;
        }

        /// <summary>
        /// Ambient emitter for Country: falling leaves from two sprite regions, 5 per second with a
        /// sideways drift. The spawn point above the camera is set in UpdateEnvironmentFx.
        /// </summary>
        ParticleEmitter InitEnvironmentNatureFx()
        {
            ParticleEmitter e = new ParticleEmitter(_game._particleManager, 100);
            e._bAllowSpawning = true;
            e._maxLifeTime = 10.0f;
            e._spawnRate = 5;
            e._emitterGravity = new Vector2(4f, 4.5f);
            e._texture = (int)ETextures.ParticleLeaves_ENV1;
            BaseParticle init = e._initParticle;
            init._vel = new Vector2(20, 30);
            init._size = new Vector2(30, 30);
            ParticleGenerator generator = e._generator;
            generator._maxVelocityAngleRange = (float)Math.PI/4f;
            generator._maxAngularVelocityRange = (float)Math.PI/2f;
            generator._maxPositionSize = new Vector2(480, 20);
            generator._startingAngle = (float)Math.PI/2f;
            generator._maxRangeAngle = (float)Math.PI/2f;
            generator._numSpriteUVSets = 2;
            generator._uvSets = new Rect2[generator._numSpriteUVSets];
            // The two regions sit side by side in the leaf texture, each 0.375 wide and 0.75 tall.
            generator._uvSets[0] = new Rect2(0f, 0f, 0.375f, 0.75f);
            generator._uvSets[1] = new Rect2(0.375f, 0.0f, 0.375f, 0.75f);
            generator._bUseSizeCurveForInitOnly = true;
            e._curveSize = new InterpCurveVector2(3);
            InterpCurveVector2 curveSize = e._curveSize;
            curveSize.AppendPoint(0/1f, new Vector2(15, 15));
            curveSize.AppendPoint(1/1f, new Vector2(20, 20));

            e._curveColor = new InterpCurveVector4(3);
            InterpCurveVector4 curveColor = e._curveColor;
            curveColor.AppendPoint(0/1f, new Vector4(1, 1, 1, 1));
            curveColor.AppendPoint(0.95f, new Vector4(1, 1, 1, 1));
            curveColor.AppendPoint(1f, new Vector4(1, 1, 1, 1));

            return e;
        }

        /// <summary>
        /// Ambient emitter for Moshitozor: 50 dark, rising, oscillating circles at 2.5 per second,
        /// drawn with _blendMode 1.
        /// </summary>
        ParticleEmitter InitEnvironmentMoshitozorFx()
        {
            ParticleEmitter e = new ParticleEmitter(_game._particleManager, 50);
            e._bAllowSpawning = true;
            e._maxLifeTime = 10.0f;
            e._spawnRate = 2.5f;
            e._emitterGravity = new Vector2(0, -0.5f);
            e._texture = (int) ETextures.ParticleCircleOpaque;
            e._blendMode = 1;
            e._motionType = EMotionType.Oscilating;
            e._oscilationAmplitude = 20.0f;
            BaseParticle init = e._initParticle;
            init._vel = new Vector2(0, -80);
            init._size = new Vector2(30, 30); 
            init._color = new Vector4(0, 0, 0, 1);
            ParticleGenerator generator = e._generator;
            generator._maxVelocityAngleRange = 0f;
            generator._maxAngularVelocityRange = 0;
            generator._maxPositionSize = new Vector2(480, 20);
            generator._startingAngle = 0f;
            generator._maxRangeAngle = 0f;
            // Size pulses 20, 40, 20, 50 over the first 60 percent of life, then shrinks to 1 at
            // the end.
            e._curveSize = new InterpCurveVector2(5);
            InterpCurveVector2 curveSize = e._curveSize;
            curveSize.AppendPoint(0/5f, new Vector2(20, 20));
            curveSize.AppendPoint(1/5f, new Vector2(40, 40));
            curveSize.AppendPoint(2/5f, new Vector2(20, 20));
            curveSize.AppendPoint(3/5f, new Vector2(50, 50));
            curveSize.AppendPoint(5/5f, new Vector2(1, 1));

            e._curveColor = new InterpCurveVector4(3);
            InterpCurveVector4 curveColor = e._curveColor;
            float c = 0.1f;
            curveColor.AppendPoint(0/4f, new Vector4(c, c, c, 1));
            curveColor.AppendPoint(0.8f/1f, new Vector4(c, c, c, 1));
            // Alpha fades from 1 to 0 over the last 20 percent of life.
            curveColor.AppendPoint(1f/1f, new Vector4(c, c, c, 0));

            return e;
        }

        /// <summary>
        /// Ambient emitter for Snow: flakes falling at 100 units down, 4 per second, lasting 8 s at
        /// a fixed size of 10.
        /// </summary>
        ParticleEmitter InitEnvironmentSnowFx()
        {
            ParticleEmitter e = new ParticleEmitter(_game._particleManager, 100);
            e._bAllowSpawning = true;
            e._maxLifeTime = 8.0f;
            e._spawnRate = 4;
            e._emitterGravity = new Vector2(2, 0.5f);
            e._texture = (int) ETextures.ParticleSnowFlake;
            BaseParticle init = e._initParticle;
            init._vel = new Vector2(0, 100);
            init._size = new Vector2(30, 30); 
            init._color = new Vector4(0, 0, 0, 1);
            ParticleGenerator generator = e._generator;
            generator._maxVelocityAngleRange = (float)Math.PI/4f;
            generator._maxAngularVelocityRange = (float)Math.PI;
            generator._maxPositionSize = new Vector2(480, 20);
            generator._startingAngle = (float)Math.PI/2f;
            generator._maxRangeAngle = (float)Math.PI/2f;
            e._curveSize = new InterpCurveVector2(3);
            InterpCurveVector2 curveSize = e._curveSize;
            curveSize.AppendPoint(0/1f, new Vector2(10, 10));
            curveSize.AppendPoint(1/1f, new Vector2(10, 10));

            e._curveColor = new InterpCurveVector4(3);
            InterpCurveVector4 curveColor = e._curveColor;
            curveColor.AppendPoint(0/1f, new Vector4(1, 1, 1, 1));
            curveColor.AppendPoint(0.95f, new Vector4(1, 1, 1, 1));
            // Flakes fade out only in the last 5 percent of their life.
            curveColor.AppendPoint(1f, new Vector4(1, 1, 1, 0));
            return e;
        }

        /// <summary>
        /// Ambient emitter for Night: rising oscillating circles with _blendMode 1, 10 per second,
        /// lasting 4 s, shrinking from 10 to 0.
        /// </summary>
        ParticleEmitter InitEnvironmentNightFx()
        {
            ParticleEmitter e = new ParticleEmitter(_game._particleManager, 100);
            e._bAllowSpawning = true;
            e._maxLifeTime = 4.0f;
            e._spawnRate = 10;
            e._emitterGravity = new Vector2(0, -0.5f);
            e._texture = (int) ETextures.ParticleCircleAdditive;
            e._blendMode = 1;
            e._motionType = EMotionType.Oscilating;
            e._oscilationAmplitude = 20.0f;
            BaseParticle init = e._initParticle;
            init._vel = new Vector2(0, -100);
            init._size = new Vector2(30, 30); 
            ParticleGenerator generator = e._generator;
            generator._maxVelocityAngleRange = 0f;
            generator._maxAngularVelocityRange = 0;
            generator._maxPositionSize = new Vector2(480, 20);
            generator._startingAngle = 0f;
            generator._maxRangeAngle = 0f;
            e._curveSize = new InterpCurveVector2(3);
            InterpCurveVector2 curveSize = e._curveSize;
            curveSize.AppendPoint(0/1f, new Vector2(10, 10));
            curveSize.AppendPoint(0.9f/1f, new Vector2(4, 4));
            curveSize.AppendPoint(1/1f, new Vector2(0, 0));

            e._curveColor = new InterpCurveVector4(3);
            InterpCurveVector4 curveColor = e._curveColor;
            curveColor.AppendPoint(0/1f, new Vector4(1, 1, 1, 1));
            curveColor.AppendPoint(0.8f/1f, new Vector4(1, 1, 1, 1));
            curveColor.AppendPoint(1f/1f, new Vector4(1, 1, 1, 0));

            return e;
        }

        /// <summary>
        /// Ambient emitter for Water: 200 rising oscillating bubbles, 10 per second, lasting 6 s,
        /// sized from 20 down to 6, fading in the last 20 percent.
        /// </summary>
        ParticleEmitter InitEnvironmentWaterFx()
        {
            ParticleEmitter e = new ParticleEmitter(_game._particleManager, 200);
            e._bAllowSpawning = true;
            e._maxLifeTime = 6.0f;
            e._spawnRate = 10;
            e._emitterGravity = new Vector2(0, -0.5f);
            e._texture = (int) ETextures.ParticleBulle;
            e._motionType = EMotionType.Oscilating;
            e._oscilationAmplitude = 20.0f;
            BaseParticle init = e._initParticle;
            init._vel = new Vector2(0, -100);
            init._size = new Vector2(30, 30); 
            ParticleGenerator generator = e._generator;
            generator._maxVelocityAngleRange = 0f;
            generator._maxAngularVelocityRange = 0;
            generator._maxPositionSize = new Vector2(480, 20);
            generator._startingAngle = 0f;
            generator._maxRangeAngle = 0f;
            generator._bUseSizeCurveForInitOnly = true;
            e._curveSize = new InterpCurveVector2(3);
            InterpCurveVector2 curveSize = e._curveSize;
            curveSize.AppendPoint(0/1f, new Vector2(20, 20));
            curveSize.AppendPoint(1/1f, new Vector2(6, 6));

            e._curveColor = new InterpCurveVector4(3);
            InterpCurveVector4 curveColor = e._curveColor;
            curveColor.AppendPoint(0/1f, new Vector4(1, 1, 1, 1));
            curveColor.AppendPoint(0.8f/1f, new Vector4(1, 1, 1, 1));
            curveColor.AppendPoint(1f/1f, new Vector4(1, 1, 1, 0));

            return e;
        }

        void InitEnvironmentFx()
        {
            // Release previous fx if possible
            if (_envFx != null) {
                // The old emitter is removed from the particle manager before a new one is built,
                // so environments do not stack.
                _game._particleManager.RemoveEmitter(_envFx);
            }
            if (_environment == EEnv.Country) {
                _envFx = InitEnvironmentNatureFx();
            } else if (_environment == EEnv.Indus) {
                _envFx = InitEnvironmentIndusFx();
            } else if (_environment == EEnv.Night) {
                _envFx = InitEnvironmentNightFx();
            } else if (_environment == EEnv.Snow) {
                _envFx = InitEnvironmentSnowFx();

            } else if (_environment == EEnv.Water) {
                // Water gets bubbles; environments with no branch here, such as Spring, Jungle or
                // Menu, get no emitter.
                _envFx = InitEnvironmentWaterFx();
            } else if (_environment == EEnv.Moshitozor) {
                _envFx = InitEnvironmentMoshitozorFx();
            } else {
                _envFx = null;
            }
            if (_envFx != null) {
                // The emitter is placed at the camera before Warmup(5) runs, so the warmup happens
                // at the current view.
                UpdateEnvironmentFx();
                _envFx.Warmup(5.0f);
            }
        }

        /// <summary>
        /// Each frame, places the emitter relative to the camera, shifts live particles by the
        /// latest scroll, and sizes the spawn area to the screen width in world units.
        /// </summary>
        public void UpdateEnvironmentFx()
        {
            if (_envFx != null && _game._camera != null) {
                var camPos = _game._camera.Pos();
                if (_environment == EEnv.Indus ||
                   _environment == EEnv.Menu ||
                   _environment == EEnv.Country ||
                   _environment == EEnv.Snow) {
                    // Falling effects spawn 30/scale above the camera position, for example 60
                    // units at scale 0.5.
                    _envFx._initParticle._pos = camPos - new Vector2(0, 30)/_game._camera._scale;
                } else {
                    // Rising effects spawn below the bottom of the screen. For example, with
                    // height 480 at scale 2 the offset is (480 + 20)/2 = 250.
                    _envFx._initParticle._pos = camPos + new Vector2(0, (_game.height+20)/_game._camera._scale);
                }
                // Update particle velocity
                var deltaPos = _scrollFxSpeed;
                
                // The screen-space scroll delta is added unscaled to every active particle, so
                // particles move with the scene as the camera scrolls.
                for (int i=0; i<_envFx._activeParticles; i++) {
                    int id = _envFx._particleIndices[i];
                    var particle = _envFx._particles[id];
                    particle._pos += deltaPos*1f;
                }
                // The scroll is used once; without this reset, particles would keep drifting after
                // scrolling stops.
                _scrollFxSpeed = Vector2.Zero;

                // For example, with width 800 at scale 2 the spawn area is 400 x 10 world units.
                _envFx._generator._maxPositionSize = new Vector2(_game.width/_game._camera._scale, 20/_game._camera._scale);
            }
        }

        /// <summary>
        /// Builds a SavedMachine from the game manager, keyed by the current level's _index.
        /// </summary>
        void SaveMachine()
        {
            // Backup machine available :D
            new SavedMachine(_game._gameManager, _currentLevel._index);
        }
    }
}
