/*
 * Runs the game: the constructor builds every subsystem, and Initialize and LoadContent then set
 * up rendering, gamer services and a background thread that loads the bulk of the content. Until
 * that thread sets _contentLoadProgress to 1000 and _loadingScreenStep reaches 2, Update only
 * handles input and Draw only shows the splash, intro and spinner screens. After that, each frame
 * sends touch and mouse input to _currentView (the menu or the game view), handles the Back key,
 * and advances particles, physics and the game manager. Draw renders the world and the view's UI,
 * and runs the circular transition between views. Gamer-services callbacks on other threads
 * rebuild the achievement list under achievementsLockObject, and progress is saved to and restored
 * from isolated storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Threading;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml;
using Microsoft.Phone.Info;

namespace iBM_XNA
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        public RenderUtils _renderUtils;
        public SpriteBatch _spriteBatch;
        /// <summary>
        /// Counts the Update calls that get past the loading check and reach the end of the try
        /// block.
        /// </summary>
        public float _currentFrame;
        /// <summary>
        /// Seconds accumulated since content finished loading; in this file it advances exactly
        /// like _absoluteTime.
        /// </summary>
        public float _time;

		public float _absoluteTime;
        /// <summary>
        /// Elapsed seconds of the last Update, read by Draw to advance _transitionTime.
        /// </summary>
        public float _deltaTime;
        private BasicEffect simpleColorEffect;
        private SpriteFont spriteFont;

        // Old keyboard /gamepad states used for some debug stuff
        private KeyboardState oldState;
        private GamePadState oldGamePad;

        /// <summary>
        /// These defaults are overwritten with the 800x480 back buffer size in the constructor.
        /// </summary>
        public float width = 640f;
        public float height = 480f;

        private float settingsHz = 30f;
        private float viewZoom = 1f;
        private Vector2 viewCenter = new Vector2(0f, 20f);

        /// <summary>
        /// Receives all touch and mouse events and draws the UI; it is either _menuView or
        /// _gameView.
        /// </summary>
        public ViewInterface _currentView;
        public GameView _gameView;
        public MenuView _menuView;
		public GameManager _gameManager;
		public GameWorld _gameWorld;
        public ParticleManager _particleManager;
		private MouseState currentMouseState;
		private MouseState lastMouseState;

        /// <summary>
        /// The mouse position from the previous ManageMouse call.
        /// </summary>
        private int _lastMouseX,_lastMouseY;
		
		// Achievements
		public int _lastAchievementSubmitted = -1;

        // Modes
        public GameMode _gameMode;
        /// <summary>
        /// While true, Update skips particles, physics, game components and the game manager, but
        /// still processes input and the Back key.
        /// </summary>
        public bool _bPaused;
        /// <summary>
        /// Set only when LoadContent sees a fresh Launch startup.
        /// </summary>
        public bool _bWasActivated;
        /// <summary>
        /// Seconds spent in the current loading-screen step; it is reset whenever the step changes
        /// and drives the intro fade and the spinner angle.
        /// </summary>
        private float _loadingTime=0;
        /// <summary>
        /// Frames drawn during loading step 1; the intro sound plays when this is 0, and its parity
        /// picks between two flickering sprite rows.
        /// </summary>
        private int _frame=0;
        /// <summary>
        /// 0 is the splash, 1 the animated intro and 2 or more the spinner; Draw keeps showing the
        /// loading screen until this is at least 2, even after content is loaded.
        /// </summary>
        public int _loadingScreenStep = 0;
        public bool _bIsPurchasing = false;
		public bool _bIsFullVersion;
		/// <summary>
		/// Read once from Guide.IsTrialMode in the constructor; while true, awarded achievements
		/// are queued instead of submitted.
		/// </summary>
		public bool _bIsTrial;
		/// <summary>
		/// Set once the achievement list arrives, so Update knows it can submit the queued trial
		/// achievements.
		/// </summary>
		public  bool _bShouldUnlockAchievements;
        public Camera2D _camera;
        /// <summary>
        /// Distance between the two fingers when the two-finger gesture started; the current
        /// distance divided by it gives the zoom ratio applied to _prevCameraScale.
        /// </summary>
        public float _initialFingerDistance = 0;
        public float _prevCameraScale;
		/// <summary>
		/// Set whenever a two-finger gesture starts or all touches end; together with a distance
		/// change above 30 pixels it lets a pinch begin.
		/// </summary>
		public bool _bUnknown2FingersMode;
        /// <summary>
        /// Once set, every further two-finger move zooms until the fingers lift, even if the
        /// distance returns near the baseline.
        /// </summary>
        public bool _bInPinch;
        public bool _bIn2FingersScroll;
        /// <summary>
        /// Number of touches this code believes are down; TouchesBegan sets it to 1, TouchesMoved
        /// raises it to 2 and TouchesEnded lowers it.
        /// </summary>
        public int _numTouchesPressed;
        /// <summary>
        /// Position of the first finger on the previous two-finger scroll frame, used to compute
        /// the scroll delta.
        /// </summary>
        public Vector2 _touchLastLocation;
        public Matrix _mViewProjection;
		
		public Level _level;
		public ResourceManager _resourceManager;
		public SaveGameData _gameData;
		public AudioDevice _audioDevice;
		/// <summary>
		/// During an outgoing transition this counts down to below 0; during the incoming
		/// transition it counts up from 0 to 0.5, and it sizes the circle in RenderEmptyCircle.
		/// </summary>
		public float _transitionTime;
        public bool _bCinematicTransitionIn;
        public bool _bCinematicTransitionOut;
        public bool _bCinematicTransitionToGame;
		public bool _bCinematicTransitionToListLevel;

        // XBOX LOAD STATUS
        public int _contentLoadProgress;
		/// <summary>
		/// Seconds left on the current splash or intro step; a mouse click while it is positive
		/// zeroes it.
		/// </summary>
		public float _splashScreenTime = 0;
		
		// GAMER SERVICES
		
		public enum GameState
		{
			/// <summary>
			/// The shown code moves through WaitingForSignIn, WaitingForAchievements and Idle as
			/// achievements load, and sets UpdateNeeded when a title update is required.
			/// </summary>
			Error,
			WaitingForSignIn,
			WaitingForAchievements,
			WaitingForBestScoreLeaderboard,
			ViewingBestScoreLeaderboard,
			Idle,
			UpdateNeeded
		}
		
		/// <summary>
		/// Set when a title update is required; Update shows the update dialog once no Guide window
		/// is visible and then clears it.
		/// </summary>
		private	bool _displayTitleUpdateMessage = false;
		/// <summary>
		/// Kept so HandleGameUpdateRequired can disable gamer services.
		/// </summary>
		private	GamerServicesComponent _gamerServiceInstance = null;
		public 		GameState gameState = GameState.WaitingForSignIn;
		/// <summary>
		/// Guards achievements and the score totals, which are written on the async callback thread
		/// and read by AwardAchievement on the game thread.
		/// </summary>
		public object achievementsLockObject = new object();
		public object leaderboardsLockObject = new object();
		/// <summary>
		/// The latest collection returned by EndGetAchievements; null until the first fetch
		/// completes, so no award can be submitted before then.
		/// </summary>
		AchievementCollection achievements = null;
		/// <summary>
		/// Achievements earned in trial mode, kept without duplicates and submitted by Update once
		/// the game is no longer a trial.
		/// </summary>
		public List<EAchievement> _trialAchievements;

		
		/// <summary>
		/// Sum of GamerScore over all achievements, recomputed on each fetch.
		/// </summary>
		int maxGamerScore = 0;
		int earnedGamerScore = 0;
		
		/// <summary>
		/// When true, pressing Back throws GameUpdateRequiredException in Update, which runs the
		/// title-update path without a real update.
		/// </summary>
		bool _bSimulateUpdate = false;
		
        /// <summary>
        /// Builds the subsystems and sets display and timing options. Content is not loaded here;
        /// that happens in LoadContent and on the worker thread.
        /// </summary>
        public Game1 ()
		{
            _bSimulateUpdate = false;
			Content.RootDirectory = "Content";
            graphics = new GraphicsDeviceManager(this);
			// 333333 ticks of 100 ns is about 33.33 ms, so with IsFixedTimeStep the game updates
			// 30 times per second.
			TargetElapsedTime = TimeSpan.FromTicks(333333);
			IsFixedTimeStep = true;

            // The chained assignment sets the back buffer size and copies the same 800x480 into
            // width and height, which the camera and circle rendering use.
            width = graphics.PreferredBackBufferWidth = 800;
            height = graphics.PreferredBackBufferHeight = 480;
			
            graphics.IsFullScreen = true;
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft|DisplayOrientation.LandscapeRight;
			
            _gameMode = GameMode.Edit;
			
			_bIsTrial = Guide.IsTrialMode;
			
            _bPaused = false;
            _bWasActivated = false;
            _loadingScreenStep = 0;
			
			_splashScreenTime = 0;
		
            // Each subsystem receives the game instance; their content is loaded later by
            // LoadLotsOfContent on the worker thread.
            _resourceManager = new ResourceManager(this);
            _audioDevice = new AudioDevice(this);
            _particleManager = new ParticleManager(this);
			_gameManager = new GameManager(this);
			_gameWorld = new GameWorld(this);
            _gameView = new GameView(this);
            _menuView = new MenuView(this);
            // The menu is the starting view; LoadLotsOfContent switches to the game view when the
            // save file names a level.
            _currentView = _menuView;
            // Added as a game component so it is updated whenever base.Update runs; the Guide
            // calls and sign-in events in this class use it.
            Components.Add(_gamerServiceInstance = new GamerServicesComponent(this));
		}
		
        /// <summary>
        /// Only the first non-null sign-in that arrives while waiting for sign-in starts an
        /// achievement fetch; once gameState has moved on, later sign-ins are ignored here.
        /// </summary>
        protected void GamerSignedInCallback(object sender, SignedInEventArgs args)
        {
            SignedInGamer gamer = args.Gamer;
            if (gamer != null)
            {
                if ( gameState == GameState.WaitingForSignIn )
                {
                    gameState = GameState.WaitingForAchievements;

                    // The gamer is passed as the async state so GetAchievementsCallback can call
                    // EndGetAchievements on it.
                    gamer.BeginGetAchievements(GetAchievementsCallback, gamer);
                }
            }
        }

        /// <summary>
        /// Completes the asynchronous fetch on a callback thread and rebuilds the menu's
        /// achievement list and header. It runs again after every award, because
        /// AwardAchievementCallback starts a new fetch.
        /// </summary>
        protected void  GetAchievementsCallback(IAsyncResult result)
        {
            SignedInGamer gamer = result.AsyncState as SignedInGamer;
            if (gamer == null)
                return;
			
			// Holding the lock keeps AwardAchievement from searching the collection while it is
			// replaced and the totals are recomputed.
			lock(achievementsLockObject)
            {
                // The totals are reset because this callback runs again after every award.
                maxGamerScore = 0;
                earnedGamerScore = 0;
				
				_menuView._achievements.BeginAddingAchievements();
				
                // Find all of the achievements for this player
                achievements = gamer.EndGetAchievements(result);
				
                // For example, three achievements worth 10, 20 and 30 with only the 20 earned give
                // maxGamerScore 60 and earnedGamerScore 20, which the header shows through the
                // "{0} of {1} G" resource string.
                for (int i = 0; i < achievements.Count; ++i)
                {
                    Achievement a = achievements[i];

                    maxGamerScore += a.GamerScore;
                    if ( a.IsEarned )
                        earnedGamerScore += a.GamerScore;

 					_menuView._achievements.AddAchievement(a); // IGNORE ACHIEVEMENT.ISENABLED
					
                }
				
				// The header shows the gamertag and the earned-of-total score.
				AchievementListItem header = _menuView._achievements._header;
                header.nameText = gamer.Gamertag;
                header.scoreText = String.Format( Strings.ResourceManager.GetString("{0} of {1} G"), earnedGamerScore, maxGamerScore );
				
				
                _menuView._achievements.AllAchievementsAdded();
				
				// Lets the next Update submit achievements that were queued in trial mode.
				_bShouldUnlockAchievements = true;
				
                gameState = GameState.Idle;
            }
        }
		
		/// <summary>
		/// Finishes an award and immediately fetches the achievements again, so the IsEarned flags
		/// and the header totals reflect it.
		/// </summary>
		protected void  AwardAchievementCallback( IAsyncResult result)
		{
			
			SignedInGamer gamer = result.AsyncState as SignedInGamer;
			if (gamer != null)
			{
				gamer.EndAwardAchievement(result);
			 	gamer.BeginGetAchievements(GetAchievementsCallback, gamer);

			}
		}

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
		
        protected override void Initialize ()
        {
			// Subscribing before base.Initialize means a sign-in raised once gamer services start
			// is not missed.
			SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(GamerSignedInCallback);
			
			SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
										
			
            // These need the GraphicsDevice, which exists by Initialize; creating them before
            // base.Initialize, which calls LoadContent, means they exist before the first
            // loading-screen draw.
            _renderUtils = new RenderUtils(GraphicsDevice, _resourceManager);
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            simpleColorEffect = new BasicEffect(GraphicsDevice);
            simpleColorEffect.VertexColorEnabled = true;

            base.Initialize();
        }

        /// <summary>
        /// Runs on a thread-pool thread while the game thread keeps drawing the loading screen. Its
        /// final step sets _contentLoadProgress to 1000; until then Update returns early and Draw
        /// shows only the loading screen.
        /// </summary>
        void LoadLotsOfContent (object state)
        {
            // Resource strings are looked up in the device's current culture from here on.
            Strings.Culture = System.Globalization.CultureInfo.CurrentCulture;
            _resourceManager.EnsureContent();
            _gameView.LoadContent();
			Prop.LoadContent(Content);
			
            _menuView.LoadContent();
            _audioDevice.LoadContent();
            _gameWorld.LoadContent(Content);
			
			// LoadGameData copies the saved level index into _gameView._levelIndex, which the
			// branch below uses to resume a level or open the main menu.
			LoadGameData();
			
			// A saved level resumes play directly in the game view; kIndexNone opens the main
			// menu.
			if ( _gameView._levelIndex!=Constants.kIndexNone )
            {
				_gameView.SelectLevel(_gameView._levelIndex,false);
            	_currentView = _gameView;
            }
            else
            {
				_resourceManager.InitMainMenu();
                _menuView._mainMenu.Enable(true);
                _menuView.Enable();
			}
			
			if ( Microsoft.Devices.Environment.DeviceType != Microsoft.Devices.DeviceType.Emulator )
			{
			}
			
			_audioDevice.LoadMusic(0);
			
			// This must stay last: Update and Draw start using the loaded content as soon as this
			// reaches 1000.
			_contentLoadProgress = 1000;
        }

        /// <summary>
        /// Every touch position goes through this method; it currently returns the coordinates
        /// unchanged.
        /// </summary>
        Vector2 ScreenToView (Vector2 location)
        {
            return new Vector2(location.X, location.Y);
        }

        /// <summary>
        /// Zooms by scale relative to _prevCameraScale while keeping the world point under center
        /// fixed on screen. For example, with a previous scale of 1 and fingers moving from 100 to
        /// 150 pixels apart, scale is 1.5; the result is clamped to 0.2 to 3.
        /// </summary>
        void ChangeZoomScale (float scale, Vector2 center)
        {
            Vector2 p1, p2;

            Camera2D c2d = _camera;
            // p1 is the world point under the pinch center before the scale changes; after the
            // change, the camera is shifted by the difference from the new world point p2, which
            // pins p1 under the fingers.
            c2d.ScreenToWorld(out p1, center);
            c2d._scale = (_prevCameraScale * scale);
			
			// Clamped so the world can be shown between one fifth and three times its size.
			if (c2d._scale < 0.2f)
                c2d._scale = 0.2f;
            if (c2d._scale > 3)
                c2d._scale = 3;
			
			// the new center
            c2d.ScreenToWorld(out p2, center);

            // offset pos by deltas
            c2d._pos -= (p2 - p1);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent ()
        {
			// The camera covers the 800x480 back buffer.
			_camera = new Camera2D();
            _camera._size = new Vector2(width, height);
			
            // A fresh Launch skips directly to loading step 2 (the spinner); any other startup
            // mode shows the splash (step 0) for 5 seconds and then the animated intro.
            if ( Microsoft.Phone.Shell.PhoneApplicationService.Current.StartupMode == Microsoft.Phone.Shell.StartupMode.Launch )
            {
                _bWasActivated = true;
                _loadingScreenStep = 2;

                _resourceManager.CacheTexture(ETextures.Splash,"ui/Purchase");
		        _resourceManager.CacheTexture(ETextures.TelnedexElements,"images/Telnedex_Elements");
			
            }
            else
            {
                _resourceManager.InitLoadingSplashScreen();
                
				_resourceManager.CacheTexture(ETextures.Splash,"ui/splash");
                // The intro sound and the textures it needs are loaded here on the game thread, so
                // the splash and intro can draw before the worker thread finishes.
                AudioDevice._sounds[(int)ESounds.Telnedex] = new AudioDevice.Sound(this, "telnedex");
                _resourceManager.CacheTexture(ETextures.TelnedexElements,"images/Telnedex_Elements");
				_resourceManager.CacheTexture(ETextures.UIPaperBG,"ui/UI_Paper_wp7");
                
				_loadingScreenStep = 0;
                _splashScreenTime = 5.0f;
            }
			if (true)
            {
                // The rest of the content loads on a worker thread, so Update and Draw keep
                // running and show the loading screen meanwhile.
                ThreadPool.QueueUserWorkItem(new WaitCallback(LoadLotsOfContent)); // asynchronous
            }
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent ()
        {
        }

        private void TouchesBegan (TouchCollection touchCollection)
        {
            // During the splash and the intro, any new touch skips to the next step and is not
            // passed to a view.
            if ( _loadingScreenStep == 0 || _loadingScreenStep==1)
            {
                _loadingScreenStep++;
                _loadingTime = 0;
                return;
            }

			// One touch goes to the current view. Two touches record the baseline for a pinch or
			// scroll, and more touches are ignored.
			switch (touchCollection.Count)
            {
            	case 1:
				{
	                var touch = touchCollection[0];
	                Vector2 location = ScreenToView(touch.Position);
	                _currentView.TouchesBegan(location);
                    _numTouchesPressed = 1;
	                break;
				}
				case 2:
				{
					var location1 = touchCollection[0];
			        var location2 = touchCollection[1];

			        Vector2 p1 = ScreenToView(location1.Position);
			        Vector2 p2 = ScreenToView(location2.Position);
			        // The baseline distance and the current camera scale are what ChangeZoomScale
			        // later multiplies.
			        _initialFingerDistance = (p2 - p1).Length();
			        _prevCameraScale = _camera._scale;

			        _bUnknown2FingersMode = true;
					break;
				}
				default:
				{
					break;
				}
			}
			
        }

        /// <summary>
        /// With one finger the position goes to the view. With two fingers the first move records a
        /// baseline if needed, and later moves either zoom or scroll the camera.
        /// </summary>
        private void TouchesMoved (TouchCollection touchCollection)
        {
            switch (touchCollection.Count)
            {
            	case 1:
				{
					var touch = touchCollection[0];
					Vector2 p = ScreenToView(touch.Position);
                    // After a two-finger gesture drops to one finger, the gesture flags are
                    // cleared and the last location reset, so a later two-finger scroll does not
                    // jump.
                    if( (_bInPinch||_bIn2FingersScroll) )
                    {
                        _touchLastLocation = p;
                        _bInPinch = false;
                        _bIn2FingersScroll = false;
                    }
					_currentView.TouchesMoved(p);
					break;
				}
				case 2:
				{
                    // ManageTouches dispatches only the first touch state it finds, so a second
                    // finger may arrive as a Moved frame rather than through TouchesBegan; this
                    // records the baseline for that case.
                    if( _numTouchesPressed == 1 )
                    {
                        var location1 = touchCollection[0];
                        var location2 = touchCollection[1];

                        Vector2 p1 = ScreenToView(location1.Position);
                        Vector2 p2 = ScreenToView(location2.Position);
                        _initialFingerDistance = (p2 - p1).Length();
                        _prevCameraScale = _camera._scale;
                        _bUnknown2FingersMode = true;
                        _numTouchesPressed++;
                    }
                    else
                    {
                        var location1 = touchCollection[0];
                        var location2 = touchCollection[1];

                        Vector2 p1 = ScreenToView(location1.Position);
                        Vector2 p2 = ScreenToView(location2.Position);
                        float dist = (p2 - p1).Length();
                        Vector2 center = (p1 + p2) * 0.5f;
                        Vector2 offset;
                        
                        // Camera gestures need gameplay enabled and the camera unlocked, fingers
                        // at least 2 pixels apart and a baseline over 1 pixel, which keeps the
                        // zoom ratio from dividing by almost zero.
                        if ( !_gameManager._bDisableGameplay && !_gameManager._bLockedCamera && dist >= 2 && _initialFingerDistance > 1)
                        {
                            // && binds tighter than ||, so a pinch starts when the distance has
                            // changed by more than 30 pixels and then continues regardless of the
                            // change. For example, a baseline of 100 and a current distance of 140
                            // zoom by 1.4.
                            if (_bUnknown2FingersMode && Math.Abs(dist - _initialFingerDistance) > 30 || _bInPinch)
                            {
                                ChangeZoomScale(dist / _initialFingerDistance, center);
                                _bInPinch = true;
                                _bIn2FingersScroll = false;
                            }
                            else if (Math.Abs(dist - _initialFingerDistance) < 30)
                            {
                                _bInPinch = false;

                                if (!_bIn2FingersScroll)
                                    _bIn2FingersScroll = true;
                                else
                                {
                                    offset = p1 - _touchLastLocation;
                                    // The delta is divided by the scale so panning follows the
                                    // finger: moving 10 pixels right at scale 2 scrolls the camera
                                    // 5 world units left.
                                    _camera.Scroll(-offset / _camera._scale);
                                }
                                _touchLastLocation = p1;
                            }
                        }
                    }
					break;
				}
			}
        }

        /// <summary>
        /// Lowers the touch count. When it reaches zero, all gesture state is reset; while touches
        /// remain in the game view and an object is selected, the release is not forwarded.
        /// Otherwise the first touch's position goes to the view's TouchesEnded.
        /// </summary>
        private void TouchesEnded (TouchCollection touchCollection)
        {
            _numTouchesPressed--;
            if ( _numTouchesPressed == 0 )
            {
                _bInPinch = false;
                _bIn2FingersScroll = false;
                _bUnknown2FingersMode = true;
                _numTouchesPressed = 0;
            }
            else
            {
                if (_currentView == _gameView && _gameView.HasObjectSelected())
                {
                    _bInPinch = false;
                    _bIn2FingersScroll = false;
                    _bUnknown2FingersMode = true;
                    return;
                }
            }
				
			var touch = touchCollection[0];
            Vector2 p = ScreenToView(touch.Position);
            _currentView.TouchesEnded(p);
        }

        /// <summary>
        /// Handles the first touch whose state is Pressed, Moved or Released; the break means at
        /// most one handler runs per frame, so the order of touches in the collection decides which
        /// one.
        /// </summary>
        private void ManageTouches ()
        {
            TouchCollection touchCollection = TouchPanel.GetState();
            if (touchCollection.Count > 0)
            {
                foreach (TouchLocation touch in touchCollection)
                {
                    Vector2 p = ScreenToView(touch.Position);
					
                    if (touch.State == TouchLocationState.Pressed)
                    {
                        TouchesBegan(touchCollection);
                        break;
                    }
                    else if (touch.State == TouchLocationState.Moved)
                    {
                        TouchesMoved(touchCollection);
                        break;
                    }
                    else if (touch.State == TouchLocationState.Released)
                    {
                        TouchesEnded(touchCollection);
                        break;
                    }
					
                }
            }
        }
		
		/// <summary>
		/// Turns mouse state into the view's touch calls: a press edge calls TouchesBegan, a held
		/// button calls TouchesMoved, and a released button calls TouchesEnded.
		/// </summary>
		private void ManageMouse()
		{
			// The previous state must be saved before reading the new one, so a press is detected
			// only on the frame the button goes down.
			lastMouseState = currentMouseState;
			
            _lastMouseX = currentMouseState.X;
		    _lastMouseY = currentMouseState.Y;
			
			currentMouseState = Mouse.GetState();
			Vector2 Location = new Vector2(currentMouseState.X,currentMouseState.Y);
			
			if( currentMouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton != ButtonState.Pressed )
			{
				// A click during the splash ends its timer instead of reaching the view.
				if ( _splashScreenTime > 0 )
				{
					_splashScreenTime = 0;
					return;
				}

				_currentView.TouchesBegan(Location);
			}
			else if( currentMouseState.LeftButton == ButtonState.Released)
			{
				_currentView.TouchesEnded(Location);
			}
			else if( currentMouseState.LeftButton == ButtonState.Pressed)
			{
				_currentView.TouchesMoved(Location);
			}
		}

		/// <summary>
		/// Runs when the title-update dialog closes. The buttons are "No" then "Yes", so index 1
		/// means yes and a null choice means the dialog was dismissed.
		/// </summary>
		protected void UpdateDialogGetMBResult(IAsyncResult userResult)
        {
            // Don't forget the EndShowMessageBox sets key you selected, if any.
            int? choice = Guide.EndShowMessageBox(userResult);
            while(Guide.IsVisible) // Needed so not run twice for keyboard and so press button to select does not happen too soon
            {
                Thread.Sleep(50);
            }
			
			if ( choice!=null && choice.Value > 0 )
            {
				// OK to buy
				
				if ( _bIsTrial )
				{
					PurchaseTheFullGame();

				}
				else
				{	
					// Check for update
					var marketplaceDetailTask = new Microsoft.Phone.Tasks.MarketplaceDetailTask { ContentType = Microsoft.Phone.Tasks.MarketplaceContentType.Applications }; 
					marketplaceDetailTask.Show();
				}
			}

        }
		
		/// <summary>
		/// Opens the marketplace for player one and records that a purchase is in progress.
		/// </summary>
		public void PurchaseTheFullGame()
		{
            Guide.ShowMarketplace(PlayerIndex.One);
            _bIsPurchasing = true;
		}
		
		/// <summary>
		/// Stops the gamer-services component and flags the update dialog, which Update shows once
		/// no Guide window is visible.
		/// </summary>
		private void HandleGameUpdateRequired(GameUpdateRequiredException e)
        {
			if ( _gamerServiceInstance != null )
				_gamerServiceInstance.Enabled = false;
			
            _displayTitleUpdateMessage = true;
            gameState = GameState.UpdateNeeded;
		}
		
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
			// Input is handled first, then the loading check, timing, the Back key, queued
			// achievements and simulation. Exceptions are caught so one bad frame does not stop
			// the loop.
			try
			{
	            KeyboardState newState = Keyboard.GetState();
	            GamePadState newGamePad = GamePad.GetState(PlayerIndex.One);

	            // Input runs before the loading check, so touches and clicks can skip splash steps
	            // while content is still loading.
	            ManageTouches();
	            ManageMouse();

	            if (_contentLoadProgress < 1000)
	                return;

	            // Only the Milliseconds part of the elapsed time is used, converted to seconds: a
	            // 33.33 ms frame gives 0.033.
	            float time = gameTime.ElapsedGameTime.Milliseconds * 0.001f;

	            _time += time;
				_absoluteTime += time;

	            _deltaTime = time;
	        
	            if (_bSimulateUpdate)
	            {
	                GamePadState pad = GamePad.GetState(PlayerIndex.One);
	                if (pad.Buttons.Back == ButtonState.Pressed)
	                    throw new GameUpdateRequiredException();
	            }
	            // The gamepad Back button counts while held, and Escape only on the frame it goes
	            // down.
	            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || (newState.IsKeyDown(Keys.Escape) && !oldState.IsKeyDown(Keys.Escape)))
	            {
	                // On the menu: with the purchase screen open Back exits; on the main menu a
	                // trial opens the purchase screen and a full version exits; any other menu
	                // goes back one level.
	                if (_currentView == _menuView)
	                {
	                    if (_menuView._purchase._bEnabled)
	                    {
	                        Exit();
	                    }
	                    else
	                    {
	                        if (_menuView._mainMenu._bEnabled)
	                        {
	                            if ( _bIsTrial )
								{
		                            _menuView._mainMenu.Enable(false);
		                            _menuView._purchase.EnableOnExit(true);	
								}
								else
								{
									Exit();
								}
	                        }
	                        else
	                        {
	                            _menuView.GoBack();
	                        }
	                    }
	                }
	                else
	                {
	                    // In the game view, Back toggles the pause menu and plays a click.
	                    AudioDevice.Play(ESounds.MenuClick);
	                    if (!_gameView._pauseMenu._bEnabled)
	                    {
	                        _gameView._pauseMenu.Enable(true);

	                    }
	                    else
	                    {
	                        _gameView._pauseMenu.Enable(false);
	                    }
	                }
	            }

				// Trial achievements are submitted only once the achievement list is known and the
				// game is no longer a trial; the list is then emptied so each is sent once.
				if (_bShouldUnlockAchievements && _trialAchievements != null && _trialAchievements.Count != 0 && !_bIsTrial )
				{
					foreach (EAchievement achievement in _trialAchievements)
					{
						AwardAchievement(achievement);
					}
					_trialAchievements.Clear();
					_bShouldUnlockAchievements = false;
				}
				
	            if (!_bPaused)
	            {
	                _particleManager.Update(time);
	                if (_gameMode == GameMode.Simulation)
	                {
	                    // Physics steps only in Simulation mode; in Edit mode the world is not
	                    // simulated.
	                    Physics.GetInstance().Update();
	                }

	                // base.Update also updates the gamer-services component, so it is skipped
	                // while paused as well.
	                base.Update(gameTime);
	                _gameManager.Update(time);
	            }

	            // The previous input states are saved for edge detection on the next frame.
	            oldState = newState;
	            oldGamePad = newGamePad;

	            _currentFrame++;
			}
            catch (GameUpdateRequiredException e)
            {
                HandleGameUpdateRequired(e);
            }
	        catch (Exception)
	        {
	        }

            // Runs outside the try block so it also follows a caught GameUpdateRequiredException;
            // default button 1 is "Yes".
            if (_displayTitleUpdateMessage && !Guide.IsVisible)
            {
                _displayTitleUpdateMessage = false;
				List<string> list = new List<string>();
				list.Add("No");
				list.Add("Yes");
				
	            Guide.BeginShowMessageBox(
	                "Title Update Available",
					"An update is available! This update is required to connect to Xbox LIVE. Update now?",
	                list, 1, MessageBoxIcon.Alert,
	                new AsyncCallback(UpdateDialogGetMBResult),
	                null);
            }
        }
		
		/// <summary>
		/// True only on the frame the left button goes down with the cursor inside rect.
		/// </summary>
		bool LeftMouseIsPressed( Rectangle rect )
		{
			
			return( currentMouseState.LeftButton == ButtonState.Pressed && lastMouseState.LeftButton != ButtonState.Pressed && rect.Contains(currentMouseState.X, currentMouseState.Y) );
		}


        /// <summary>
        /// Rebuilds the view matrix from the camera and gives it to the shared effects.
        /// </summary>
        public void setUIView()
        {
            _camera.UpdateViewMatrix(out _mViewProjection);

            UpdateViewParameters(_camera, _mViewProjection);
        }

        /// <summary>
        /// Both render effects get the camera's projection and the given view matrix; Draw passes
        /// the camera's own view matrix so world drawing uses camera space.
        /// </summary>
        public void UpdateViewParameters(Camera2D camera, Matrix viewMatrix)
        {
            _mViewProjection = viewMatrix;

            _renderUtils._simpleColorEffect.Projection = camera._projectionMatrix;
            _renderUtils._simpleColorEffect.View = viewMatrix;
            _renderUtils._textureEffect.Projection = camera._projectionMatrix;
            _renderUtils._textureEffect.View = viewMatrix;
        }


        /// <summary>
        /// Draws the loading screen step that _loadingScreenStep selects; steps 0 and 1 advance
        /// themselves when _splashScreenTime runs out.
        /// </summary>
        public void DrawLoadingScreen(float dTime)
        {
            setUIView();

            _loadingTime += dTime;
            if (_loadingScreenStep == 0)
            {
                // Step 0 counts the splash down from its start value (5 seconds on a non-Launch
                // start); when it drops below 0, step 1 gets 3 seconds.
                _resourceManager.InitLoadingSplashScreen();
                _splashScreenTime  -= dTime;
                if (_splashScreenTime< 0)
                {
                    _splashScreenTime  = 3.0f;
                    _loadingScreenStep++;
                    _loadingTime = 0;
                }

                setUIView();

                // The splash texture is drawn opaque over the full 800x480 screen.
                Texture2D texture = _resourceManager._textures[(int)ETextures.Splash];
                _spriteBatch.Begin(SpriteSortMode.Texture,
                                   BlendState.Opaque,
                                   SamplerState.LinearClamp,
                                   DepthStencilState.None,
                                   RasterizerState.CullNone,
                                   null,
                                   _mViewProjection);

                _spriteBatch.Draw(texture, new Rectangle(0, 0,  800, 480),
                                  new Rectangle(0, 0,  800, 480),
                                  Color.White);
                _spriteBatch.End();

	        }
	        else if (_loadingScreenStep == 1)
	        {
		        // Step 1 moves on to step 2 when its 3 seconds run out.
		        _splashScreenTime-= dTime;
	                if (_splashScreenTime< 0)
	                {
	                    _splashScreenTime  = 0;
	                    _loadingTime = 0;
	                    _loadingScreenStep++;
	                }

		        // Step 1 draws nothing until the worker thread has loaded both background
		        // textures; the early return also skips the final Flush.
		        Texture2D texture = _resourceManager._textures[(int)ETextures.BG2];

                if ( texture == null )
		            return;

                texture = _resourceManager._textures[(int)ETextures.UIPaperBG];

                if ( texture == null )
                    return;
	            float time = _loadingTime;
                if ( _frame==0 )
                {
                    // The intro sound plays on the first frame this step actually draws.
                    AudioDevice.Play(ESounds.Telnedex);
                }
	            _frame+= 1;

		        _renderUtils.SetBlendState(BlendState.Opaque);

		        _renderUtils.DrawTextureOrientedRect(new Rect2(0,0,width,height), Vector2.Zero, 0, Vector2.One, ETextures.UIPaperBG, new Rectangle(0,0,800,480));
		        _renderUtils.SetBlendState(BlendState.AlphaBlend);
				
				
		        Vector2 center = new Vector2(150f,120f);
		        Color tintColor = Color.White;
		        // The logo fades in over 0.3 seconds: at 0.15 s alpha is 0.5, giving A = 127.
		        float alpha = (time/0.3f);
		        tintColor.A = (byte)(MathHelper.Clamp(alpha, 0, 1)*255);

		        Rect2 src = new Rect2(0f,0,232f,216f);
                _renderUtils.DrawTextureOrientedRect(new Rect2(10,5,232f,216f), center, 0, Vector2.One, ETextures.TelnedexElements, src.GetRectangle(), tintColor);

		        // After 0.2 s a second element appears 50 pixels to the right. Until 1 s it
		        // alternates between two source rows on even and odd frames and shakes by 0 to 2
		        // pixels, since Random.Next(0,3) excludes 3; after that it stays still.
		        if ( time > 0.2f )
		        {
		            center.X += 50;
		            if ( time < 1)
		            {
		                float timeAlpha = time/0.3f;
		                timeAlpha = MathHelper.Clamp(timeAlpha,0,1);

		                Color col= new Color(1,1,1,timeAlpha);
		                Vector2 offset = new Vector2( new Random().Next(0,3),new Random().Next(0,3) );
		                if ( _frame%2==0 )
		                {
			                Rect2 src2 = new Rect2(0f,216f,385f,78f);
                            _renderUtils.DrawTextureOrientedRect(new Rect2(0, 121, 385f, 78f), center + offset, 0, Vector2.One, ETextures.TelnedexElements, src2.GetRectangle(), col);
						}
						else
						{
				            Rect2 src2 = new Rect2(0f,296f,385f,78f);
                            _renderUtils.DrawTextureOrientedRect(new Rect2(0, 121, 385f, 78f), center + offset, 0, Vector2.One, ETextures.TelnedexElements, src2.GetRectangle(), col);
						}
		            }
		            else
		            {
		                Rect2 src2 = new Rect2(0f,216f,385f,78f);
                        _renderUtils.DrawTextureOrientedRect(new Rect2(0, 121, 385f, 78f), center, 0, Vector2.One, ETextures.TelnedexElements, src2.GetRectangle());
		            }
		        }
	        }
	        else
	        {
		        // Spinning
                Texture2D texture = _resourceManager._textures[(int)ETextures.BlastMokiLoading];
                // The loading background is drawn only once the worker thread has loaded it.
                if ( texture != null )
                {
                    _spriteBatch.Begin(SpriteSortMode.Texture,
                                       BlendState.Opaque,
                                       SamplerState.LinearClamp,
                                       DepthStencilState.None,
                                       RasterizerState.CullNone,
                                       null,
                                       _mViewProjection);

                    _spriteBatch.Draw(texture, new Rectangle(0, 0,  800, 480),
                                      new Rectangle(0, 0,  800, 480),
                                      Color.White);
                    _spriteBatch.End();
                }
                // With the addition at the top of this method, _loadingTime grows by twice dTime
                // per frame in this step; it is the spinner's angle argument.
                _loadingTime += dTime;

                if ( _loadingTime > 0 )
                {
                    Rect2 src2 = new Rect2(232f,0,40f,40f);
                    // The 40x40 spinner is centered on its origin and placed 24 pixels in from the
                    // bottom-right corner.
                    _renderUtils.DrawTextureOrientedRect(new Rect2(-20f, -20f, 40f, 40f), new Vector2(800 - 24, 480 - 24), _loadingTime, Vector2.One, ETextures.TelnedexElements, src2.GetRectangle());
                }
	        }
            _renderUtils.Flush();
        }
		
        /// <summary>
        /// Shows the device's total memory and the app's current and peak usage in kilobytes; for
        /// example, 268435456 bytes displays as 262144.
        /// </summary>
        public void DisplayMemory()
        {
	        object amount;	
			DeviceExtendedProperties.TryGetValue("DeviceTotalMemory", out amount);
			long totalMemory = (long)amount;
			
			DeviceExtendedProperties.TryGetValue("ApplicationCurrentMemoryUsage", out amount);
			long currentMemory = (long)amount;
			
			DeviceExtendedProperties.TryGetValue("ApplicationPeakMemoryUsage", out amount);
			long peakMemory = (long)amount;
			
			Rect2 rect = new Rect2(0,0,480,30);
			string str = String.Format("{0} {1} {2}", totalMemory/1024, currentMemory/1024, peakMemory/1024);
			_resourceManager._fontDefaultText.Render(rect, str, Font.Alignment.Center, Color.White, Font.Alignment.Top);
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
			try
			{
	            // Uses the same milliseconds-to-seconds conversion as Update to advance the
	            // camera.
	            float dTime = gameTime.ElapsedGameTime.Milliseconds * 0.001f;
	            _camera.Update(dTime);

	           // Only the depth buffer is cleared; every path below covers the whole screen with a
	           // background.
	           GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 0, 0);
			
		        // The loading screen stays up until content is loaded and the splash and intro
		        // steps have finished.
		        bool loading = _contentLoadProgress < 1000;
                if ( _contentLoadProgress >=1000 && _loadingScreenStep < 2 )
			{
		            loading  = true;
	            }
				
		        if ( loading  )
		        {
		            DrawLoadingScreen( dTime);
		            return;
		        }
	            // Splash resources are released once normal drawing begins.
	            _resourceManager.ReleaseLoadingSplashScreen();
				
	            // Draw the game
	            if (_currentView == _gameView)
	            {
	                // Game view order: background, then world components drawn through base.Draw
	                // in camera space, then particles, then the optional zoom view, then a flush.
	                _gameView.DrawBG(gameTime);

                    UpdateViewParameters(_camera, _camera._viewMatrix);

                    base.Draw(gameTime);
                    _particleManager.Render();
                    if ( _gameView._bZoomEnabled )
                    {
                        _gameView.DrawZoom(gameTime);
                        // The camera view is applied again after the zoom view so the following
                        // draws are in camera space.
                        UpdateViewParameters(_camera, _camera._viewMatrix);
                    }
                    _renderUtils.SetBlendState(BlendState.AlphaBlend);
                    _renderUtils.Flush();
	            }

	            // The current view's UI is drawn over the world in both views.
	            _currentView.DrawUI(gameTime);

                 // An outgoing transition counts down. When it drops below 0 the game view becomes
                 // current and loads the selected, focused or first level, returns to the level
                 // list, or advances to the next level; an incoming transition then runs from 0 to
                 // 0.5 seconds.
                 if (_bCinematicTransitionIn || _bCinematicTransitionOut)
                 {
                     if (_bCinematicTransitionOut)
                     {
                         _transitionTime -= _deltaTime;
                         if (_transitionTime < 0)
                         {
                             _currentView = _gameView;
                             if (_bCinematicTransitionToGame)
                             {
                                 _bCinematicTransitionToGame = false;
                                 if (_menuView._listLevels._selectedItem != null)
                                 {
                                     _gameView.SelectLevel(((UIListLevelItem)(_menuView._listLevels._selectedItem))._level._index, false);
                                 }
                                 else if (_menuView._listLevels._focusedItem != null)
                                 {
                                     _gameView.SelectLevel(_menuView._listLevels._focusedItem._level._index, false);
                                 }
                                 else
                                 {
                                     _gameView.SelectLevel(0, false);
                                 }
                             }
                             else if (_bCinematicTransitionToListLevel)
                             {
                                 _bCinematicTransitionToListLevel = false;
                                 _gameView.Quit();
                                 _menuView._listLevels.Enable(true);
                                 _menuView.Enable();
                             }
                             else
                             {
                                 _gameView.SelectNextLevel();
                             }

                             _bCinematicTransitionOut = false;
                             _bCinematicTransitionIn = true;
                             _transitionTime = 0;
                         }
                     }
                     else if (_bCinematicTransitionIn)
                     {
                         _transitionTime += _deltaTime;
                         if (_transitionTime > 0.5f)
                         {
                             _bCinematicTransitionIn = false;
                         }
                     }

                     // The same time value sizes the circle in both directions.
                     RenderEmptyCircle(_transitionTime);
                 }
                 _renderUtils.Flush();
		    }
            catch (GameUpdateRequiredException e)
            {
                HandleGameUpdateRequired(e);
            }
	        catch (Exception)
	        {
	        }
        }

        /// <summary>
        /// Draws a black circle whose scale is 2 × (0.5 − t), clamped to 0 to 1. For example, t =
        /// 0.1 gives scale 0.8, and t of 0.45 or more draws nothing. The radius is width × 300 /
        /// 480, which is 500 for the 800-pixel width.
        /// </summary>
        public void RenderEmptyCircle(float size)
        {
            size = 0.5f - size;
            if (size > 0.05f)
            {
                size = MathHelper.Clamp(2*size, 0, 1);
                float radius = width*300/480;

                Rect2 rect = new Rect2(-radius, -radius, 2 * radius, 2 * radius);
                Rectangle src = new Rectangle(0,0, 256, 256);
                Vector2 center = new Vector2(width*0.5f, height*0.5f);

                _renderUtils.DrawTextureOrientedRect(rect, center, 0, new Vector2(size, size), ETextures.Circle, src, Color.Black);
                _renderUtils.SetBlendState(BlendState.AlphaBlend);
            }
        }

        private void Pause()
        {
        }

        private void SingleStep()
        {
        }		
		
		
		// SAVE PROGRAM DATA
		public void SaveGameData()
		{
			// The first save builds the data from the game's state; later saves refresh the
			// existing object.
			if ( _gameData == null )
				_gameData = new SaveGameData(this);
			else
				_gameData.UpdateSaveData(this);
			
			// In the game view the current level index is stored. A SavedMachine is also
			// constructed for the current level id; the instance is not kept here, so whatever it
			// records happens during its construction.
			if ( _currentView == _gameView )
			{
				_gameData.levelIndex = _gameView._levelIndex;

                if (_gameView._currentLevel != null)
				    new SavedMachine(_gameManager, _gameView._currentLevel.id);
			}
			else
			{
				// kIndexNone makes the next start open the main menu instead of resuming a level.
				_gameData.levelIndex = Constants.kIndexNone;
			}
            try
            {
                // The data is serialized into memory first and then written to savegame.bin, which
                // FileMode.Create replaces. Only Length bytes are written because the buffer from
                // GetBuffer can be longer than the data.
                MemoryStream memStream = new MemoryStream();
                _gameData.Write(this, memStream);
                IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();

                using IsolatedStorageFileStream fileStream = storage.OpenFile("savegame.bin", FileMode.Create);

                if (fileStream != null)
                {
                    fileStream.Write(memStream.GetBuffer(), 0, (int)memStream.Length);
                    fileStream.Close();
                    memStream.Close();
                }
            }
            catch (IsolatedStorageException e)
            {
            }
            catch (Exception e)
            {

            }
		}
	
	
		/// <summary>
		/// Finds the island that contains the level and refreshes that island's entries in the
		/// level list.
		/// </summary>
		public void UpdateListLevel(int levelIndex)
		{
			LevelInfo levelInfo = _gameWorld._levels[levelIndex];
			
			_menuView._listLevels.UpdateListLevel(levelInfo._island._index,true);
		}
	
		/// <summary>
		/// Reads savegame.bin into _gameData, applies it to the world and sets the level to resume.
		/// If opening or reading throws, the exception is caught and _gameView._levelIndex keeps
		/// its earlier value.
		/// </summary>
		private void LoadGameData()
		{
            try
            {
				if ( _gameData == null )
					_gameData = new SaveGameData(this);

                IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
				using IsolatedStorageFileStream fileStream = storage.OpenFile("savegame.bin", FileMode.Open, FileAccess.Read);
				
				// An empty file is not parsed, so the level index comes from a freshly constructed
				// SaveGameData.
				if ( fileStream.Length  > 0 )
				{
					_gameData.Read(this, fileStream);
					_gameData.UpdateWorldData(this);
					
					// The level list is refreshed for the saved level before the game decides
					// whether to resume it.
					if ( _gameData.levelIndex != Constants.kIndexNone )
						UpdateListLevel(_gameData.levelIndex);
					
				}
                fileStream.Close();
                
				_gameView._levelIndex = _gameData.levelIndex;
            }
            catch (IsolatedStorageException)
            {
				
            }

            catch (XmlException err)
            {
                String info = String.Format("Error: {0}", err.Message);
            }
			
            catch (Exception err)
            {
                String info = String.Format("Error: {0}", err.Message);
            }
		}
		
        /// <summary>
        /// Walks the body's joint list and draws a 20x20 marker at each joint's second anchor,
        /// converted from physics to world units; joints whose second body belongs to a Bonus actor
        /// are skipped.
        /// </summary>
        public void DrawJoints(PhysicsComponent component)
        {
            for (Box2D.XNA.JointEdge je = component._body.GetJointList(); je != null; je = je.Next)
            {
                Box2D.XNA.Joint j = je.Joint;

				Vector2 position = Physics.phy2WorldScale * j.GetAnchorB();
				
				// The second body's user data is cast to Actor, so every jointed body must carry
				// an Actor.
				Actor actor = ((Actor)j.GetBodyB().GetUserData());
                
				if (actor._actorType != (ushort)ActorType.Bonus)
                {
                    float radius = 10f;
                    Rect2 rect = new Rect2(-radius, -radius, 2 * radius, 2 * radius);
                    _renderUtils.DrawTextureOrientedRect( rect, position, 0, new Vector2(1, 1), ETextures.JointLarge, new Rectangle(0, 0, 32, 32));
                }
            }
        }

        /// <summary>
        /// Chooses a column of the medal sheet from medal: 0 and below use x 0, 1 uses x 70, and 2
        /// or more use x 140. Without a rect, the medal is drawn at its default size centered on
        /// center.
        /// </summary>
        public void RenderMedal(int medal, Rect2 rect, Vector2 center, float angle, Vector2 scale)
        {
            float width = GameConstants.kMedal_Width;
            float height = GameConstants.kMedal_Height;
			
            Rectangle srcRect;
			if (medal >= 2)
			     srcRect = new Rectangle(140, 0, (int)width, (int)height); // medal = 3 not supported ... so showing a Gold
			else if (medal == 1)
			     srcRect = new Rectangle(70, 0, (int)width, (int)height);
			else
			     srcRect = new Rectangle(0, 0, (int)width, (int)height);

            Rect2 defaultRect = new Rect2(-width * 0.5f, -height * 0.5f, width, height);
            if (rect != null)
                defaultRect = rect;

            _renderUtils.DrawTextureOrientedRect(defaultRect, center, angle, scale, ETextures.Medals, srcRect);
        }

        // Called when this game gets back foreground capacity
        protected override void OnActivated(object sender, EventArgs args)
        {
            base.OnActivated(sender, args);
        }

        // Called when this game loses foreground capacity (meaning something modal has focus)
        protected override void OnDeactivated(object sender, EventArgs args)
        {
            base.OnDeactivated(sender, args);
		}
        // Called when this game exit after pressing the back button
        protected override void OnExiting(Object sender, ExitingEventArgs args)
        {
			// Progress is saved before the base class finishes exiting.
			SaveGameData();
            base.OnExiting(sender, args);
        }
		
		/// <summary>
		/// Runs when the trial achievement prompt closes; button 0 is "Buy Full Version", so only
		/// that choice starts a purchase.
		/// </summary>
		protected void UpdateDialogGetAchievementResult(IAsyncResult userResult)
	    {
	        // Don't forget the EndShowMessageBox sets key you selected, if any.
			int? choice = Guide.EndShowMessageBox(userResult);
			while(Guide.IsVisible) // Needed so not run twice for keyboard and so press button to select does not happen too soon
			{
				Thread.Sleep(50);
			}
			
			if ( choice!=null && choice.Value == 0 )
			{
				PurchaseTheFullGame();
			}
			
	    }
		
		/// <summary>
		/// Uses the enum value as an index into names, so the enum order must match this 19-entry
		/// array. Trial games queue the achievement and offer a purchase; full games submit it
		/// unless it matches the last one submitted.
		/// </summary>
		public void AwardAchievement(EAchievement achievement)
		{
			string[] names = { "Reached Formula 1 Speed",
				"Reached Speed of Sound",
				"Reached Speed of Light",
				"Mokiland Finished all Levels",
				"Blowingland Finished all Levels",
				"Waterland Finished all Levels",
				"Mountainland Finished all Levels",
				"Induland Finished all Levels",
				"Mokitozor Finished all Levels",
				"Waterland Boss Victory",
				"Mountainland Boss Victory",
				"Mokitozor Boss Victory",
				"Mokiland Got all Gold Medals",
				"Blowingland Got all Gold Medals",
				"Waterland Got all Gold Medals",
				"Mountainland Got all Gold Medals",
				"Induland Got all Gold Medals",
				"Mokitozor Got all Gold Medals",
				"Completed iBlast Moki"
			};
			
			
			if ( _bIsTrial )
			{
				if ( _trialAchievements == null )
					_trialAchievements = new List<EAchievement>();
				
				// Each achievement is queued at most once; a repeat returns without prompting
				// again.
				foreach(EAchievement achievementStored in _trialAchievements)
				{
					if ( achievementStored == achievement )
						return;
				}
				
				_trialAchievements.Add(achievement);
				
				// The prompt text is the localized "Trial Achievement" format filled with the
				// achievement's localized name.
				string message = String.Format( Strings.ResourceManager.GetString("Trial Achievement"),Strings.ResourceManager.GetString(names[(int)achievement]));
				
                // The purchase prompt is skipped if another Guide window is open, but the
                // achievement stays queued.
                if (!Guide.IsVisible)
                {
                    // Clearing this keeps a pending title-update dialog from opening while the
                    // purchase prompt is shown.
                    _displayTitleUpdateMessage = false;
					List<string> list = new List<string>();
					list.Add(Strings.ResourceManager.GetString("Buy Full Version"));
					list.Add(Strings.ResourceManager.GetString("No Thanks"));
					
		            Guide.BeginShowMessageBox(
		                Strings.ResourceManager.GetString("Buy Full Version"),
						message,
		                list, 1, MessageBoxIcon.None,
		                new AsyncCallback(UpdateDialogGetAchievementResult),
		                null);
                }
				return;
			}
			
			// Only a repeat of the immediately previous achievement is filtered here; earlier ones
			// pass through to the key lookup, which skips earned ones.
			if ( _lastAchievementSubmitted == (int)achievement )
				return;
			
			_lastAchievementSubmitted = (int)achievement;
			AwardAchievement(names[(int)achievement]);
		}

		
		/// <summary>
		/// Submits an achievement by its key. Nothing happens without a signed-in player one or
		/// before the first fetch; an achievement already marked earned is not sent again.
		/// </summary>
		protected void AwardAchievement( string achievementKey )
		{
			// get the gamer
            SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
            if (gamer == null)
                return;

            // update our achivement info.
            lock (achievementsLockObject)
            {
                if (achievements != null)
                {
                    foreach (Achievement a in achievements)
                    {
                        // Keys are compared exactly, so the key must match the text used in the
                        // names array.
                        if ( a.Key == achievementKey )
                        {
                            if (a.IsEarned == false)
                            {
                                // award it
                                gamer.BeginAwardAchievement( achievementKey, AwardAchievementCallback, gamer);
                            }
                            break;
                        }
                    }
                }
            }
		}
    }
}
