/*
 * Drives the menu screen. IslandInfo copies an island's data and adds progress fields. MenuView
 * builds one widget tree under a root, with a back button and several panels, sends touches to it,
 * and draws the map behind some panels. Map transitions (IntroWorld, SelectWorldTransition) hide
 * the level list, start a map animation and set _bMapTransition. Update, run from DrawUI, shows
 * the list again once the map arrives and a further second has passed, and a touch ends the
 * transition early.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using iBM_Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace iBM_XNA
{
	#region IslandInfo
	
	/// <summary>
	/// Copies the island's fields and sets _medal to -1. The other progress counters start at their
	/// default values.
	/// </summary>
	public class IslandInfo : IslandData
	{
        public int _index;

        // World Data
		public int _medal;

		public int _numUnlocked;
		public int _score;
        public int _numLevelsToUnlock;
		public bool _unlocked;
        public bool _bShowEnd;

        public string title;
        public string info;

        public bool _bIsShowingBonusIslands;

        public IslandInfo(IslandData island, int index)
        {
            _index = index;
			name = island.name;
			hidden = island.hidden;
            environment = island.environment;
			color = island.color;
			info = island.info;
			Levels = island.Levels;
		    bShowEnd = island.bShowEnd;

			_medal = -1;
		}
	}

	#endregion

	#region MenuView

	public class MenuView : ViewInterface
	{

		private Game1 _game;
		
		public UIWidget _uiRoot;
		public UIListLevel _listLevels;
		public UIListIsland _listIslands;
		public UIOptions _options;
		public UIButton _backButton;
		public Map _map;
		public UIMainMenu _mainMenu;
		public UIAchievements _achievements;
		public UILeaderboards _leaderboards;
		public UICredits _credits;
		public UIPurchase _purchase;
		public bool _bIsShowingEnd;
        public bool _bMapTransition;
        public float _titleTime;

		public MenuView( Game1 game )
		{
			_game = game;

			_map = new Map( game );
			
			_uiRoot = new UIWidget();
            // The root is marked as such before any child widget is added.
            _uiRoot.SetRoot();

			_backButton = new UIButton( new Vector2(4.0f, 4.0f), new Vector2(90.0f, 60.0f) );
			_backButton._bEnabled = true;
			_backButton._bIsToggleable = true;
			_backButton._texture = (int)ETextures.UIBack;
			_backButton._uvs = new Rectangle(0,0,90,60);
			_backButton._selectedUvs = new Rectangle(0,0,90,60);
			// The back button's callback goes through the wrapper, so touching it does the same as
			// calling GoBack.
			_backButton._onSelectCallback = OnBackCallbackWrapper;
			_uiRoot.AddWidget(_backButton);

			_listLevels = new UIListLevel( game, 100 );
			_uiRoot.AddWidget(_listLevels);

            _listIslands = new UIListIsland(game, 10);
			_uiRoot.AddWidget(_listIslands);

			_options = new UIOptions(game);
			_uiRoot.AddWidget(_options);

			_achievements = new UIAchievements(game);
			_uiRoot.AddWidget(_achievements);

			_leaderboards = new UILeaderboards(game, _uiRoot );
			_uiRoot.AddWidget(_leaderboards);

			_credits = new UICredits(game);
			_uiRoot.AddWidget(_credits);

			_purchase = new UIPurchase(game);
			_uiRoot.AddWidget(_purchase);

			_mainMenu = new UIMainMenu(game);
			_uiRoot.AddWidget(_mainMenu);


		}

		/// <summary>
		/// Only the first open panel matched in this order is closed, so one press goes back one
		/// level. The end screen and the level list return to the island list. Credits return to
		/// options. Every other panel returns to the main menu, and options saves game data first.
		/// The click sound plays even when no panel matches.
		/// </summary>
		public void GoBack()
		{
			AudioDevice.Play(ESounds.MenuClick);
			if (_bIsShowingEnd)
			{
				_bIsShowingEnd = false;
				_listIslands.Enable(true);
			}
			else
			if (true == _listLevels._bEnabled)
			{
				_listLevels.Enable(false);
				_listIslands.Enable(true);
			}
			else
			if (true == _listIslands._bEnabled)
			{
                _listIslands.Enable(false);
                _mainMenu.Enable(true);
			}
			else
			if (true == _options._bEnabled)
			{
                _game.SaveGameData();
				_options.Enable(false);
                _mainMenu.Enable(true);
			}
			else
			if (true == _achievements._bEnabled )
			{
				_achievements.Enable(false);
				_mainMenu.Enable(true);
			}
			else
			if (true == _leaderboards._bEnabled)
			{
				_leaderboards.Enable(false);
				_mainMenu.Enable(true);
			}
			else
			if (true == _credits._bEnabled)
			{
				_credits.Enable(false);
				_options.Enable(true);
			}
			else
			if (true == _purchase._bEnabled)
			{
				_purchase.Enable(false);
				_mainMenu.Enable(true);
			}
		}

		void OnBackCallbackWrapper(int index, object userData)
		{
			GoBack();
		}

		public void LoadContent()
		{
		}

        public override void TouchesBegan(Vector2 location)
        {
			// A touch during a transition ends it at once and shows the level list, and that touch
			// is not passed on to the widgets.
			if (_bMapTransition)
			{
				_bMapTransition = false;
				_listLevels.Enable(true);
			}
			else
			{
				_uiRoot.TouchesBegan(location);
			}
        }

        public override void TouchesMoved(Vector2 location)
        {
            _uiRoot.TouchesMoved(location);
        }

        public override void TouchesEnded(Vector2 location)
        {
            _uiRoot.TouchesEnded(location);
        }

		/// <summary>
		/// Once the map's _time reaches _toTime, _titleTime grows by each frame's delta. At 1/60 s
		/// per frame it passes 1.0 after about 60 frames; it is then clamped to 1.0, the transition
		/// ends and the level list is shown. Because DrawUI calls this, the timing follows drawn
		/// frames.
		/// </summary>
		private void Update()
		{
            if (_bMapTransition && _map._time >= _map._toTime)
            {
                _titleTime += _game._deltaTime * 1.0f;
                if ( _titleTime > 1.0f )
                {
                    _titleTime = 1.0f;
                    _bMapTransition = false;
                    _listLevels.Enable(true);
                }
            }
		}


		public override void DrawUI( GameTime gameTime )
		{
			TimeSpan elapsedTime = gameTime.ElapsedGameTime;
			int currentTime = gameTime.ElapsedGameTime.Milliseconds;
			int totalTime = gameTime.TotalGameTime.Milliseconds;

			_game._renderUtils.SetSamplerState(SamplerState.LinearWrap);

			_game.setUIView();

			_game._resourceManager._viewProjection = _game._mViewProjection;

			Update();

			// The end image fills the screen from an 800x480 texel area of its texture. The map is
			// drawn only behind the level list, achievements and leaderboards, or during a
			// transition. The widget tree is drawn last, on top.
			if (_bIsShowingEnd)
			{
				Rectangle uv = new Rectangle(0, 0, 800, 480);
				_game._renderUtils.DrawTextureRect(new Rect2(0.0f, 0.0f, _game.width, _game.height), ETextures.TheEnd, uv, Color.White);
			}
			else if (_listLevels._bEnabled || _achievements._bEnabled || _leaderboards._bEnabled || _bMapTransition )
			{
				_map.Draw( _game._resourceManager );
			}
			_uiRoot.Draw( _game._resourceManager );

			// Puts back the clamp sampler after the wrap sampler set at the start of this method.
			_game._renderUtils.SetSamplerState(SamplerState.LinearClamp);
		}

        public void Enable()
		{
			_game._currentView = _game._menuView;
			_game._resourceManager.InitMainMenu();
		}

        public void IntroWorld()
        {
            _listLevels.Enable(false);
            _map.AnimateIntro();
            _bMapTransition = true;
            _titleTime = 0;
        }

		/// <summary>
		/// The texture is cached before the flag is set, so the next DrawUI can draw it.
		/// </summary>
		public void ShowEnd()
		{
			_game._resourceManager.CacheTexture( ETextures.TheEnd, "ui/TheEnd_wp7" );
			_game.AwardAchievement(EAchievement.COMPLETED_IBLAST_MOKI);
			_bIsShowingEnd = true;
			_listLevels.Enable(false);
		}

		public void SelectWorldTransition( IslandInfo island )
		{
			_listLevels.UpdateListLevel( island._index, true );
			_listLevels.Enable( false );
			// The map position is one less than the island index, so island 1 animates to map
			// position 0.
			_map.AnimateTo( island._index - 1, false );
			_bMapTransition = true;
            _titleTime = 0;
		}


	}

	#endregion
}
