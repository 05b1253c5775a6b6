/*
 * Drives the menu screens of the one shared Game1 through GameFixture. Each test starts from the
 * main menu with ToMainMenu, clicks widgets at their rectangles or presses Escape, steps frames,
 * then checks which screens are enabled or what the game saved, fetched or asked the marketplace
 * for. The tests share the game, its saves and the Guide's test switches through the non-parallel
 * "Game" collection. So any test that changes trial mode, the real pointer or the message box
 * choice puts it back in a finally block, leaving the next test a known state.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace iBM_XNA.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture _f;
        readonly Game1 _g;
        readonly MenuView _m;

        /// <summary>
        /// xUnit hands every test class in the "Game" collection the same GameFixture instance, so
        /// these fields point at the one running game.
        /// </summary>
        public MenuTests(GameFixture f)
        {
            _f = f;
            _g = f.Game;
            _m = f.Game._menuView;
        }

        // Job 3: each main-menu button opens its screen.
        [Fact]
        public void MainMenuButtonsOpenTheirScreens()
        {
            // The order follows the main-menu item indexes: item 0 opens the island list, 1 the
            // leaderboards, 2 the achievements and 3 the options, as the other tests here also
            // click them.
            UIWidget[] screens = { _m._listIslands, _m._leaderboards, _m._achievements, _m._options };
            for (int i = 0; i < screens.Length; i++)
            {
                // Called on every pass because the previous click left the main menu disabled and
                // another screen open.
                _f.ToMainMenu();
                _f.Click(_m._mainMenu._items[i]);
                Assert.True(screens[i]._bEnabled);
                Assert.False(_m._mainMenu._bEnabled);
            }
        }

        // Job 3 through the desktop's mouse: a real pointer press and release reach Game1.Update, which opens Options.
        [Fact]
        public void MouseClickOpensAScreen()
        {
            _f.ToMainMenu();
            // xdotool moves the desktop's real pointer, so its position is kept here for the
            // finally block to put back.
            Point start = Mouse.GetState().Position;
            Point c = _m._mainMenu._items[3]._rect.Center().ToPoint();
            try
            {
                // Pointer pumps up to 60 frames until Mouse.GetState shows the change. Press and
                // release go in separate calls, so Update sees a pressed frame before the released
                // one.
                Assert.True(_f.Pointer($"mousemove {c.X} {c.Y} mousedown 1", () => Mouse.GetState().LeftButton == ButtonState.Pressed));
                Assert.True(_f.Pointer("mouseup 1", () => Mouse.GetState().LeftButton == ButtonState.Released));
                Assert.True(_m._options._bEnabled);
            }
            finally
            {
                Mouse.SetPosition(start.X, start.Y);
                // Checks that SetPosition took effect, so later tests start with the pointer where
                // it was.
                Assert.Equal(start, Mouse.GetState().Position);
            }
        }

        // Job 4: the centred island card opens the world-map intro then its level list; the trial shows one card.
        [Fact]
        public void CentredIslandOpensItsLevels()
        {
            _f.ToMainMenu();
            _f.Click(_m._mainMenu._items[0]);
            // Gives the island list frames to settle before its cards' enabled states are read.
            _f.Frames(20);
            Assert.True(_m._listIslands._items[0]._bEnabled);
            Assert.False(_m._listIslands._items[1]._bEnabled);
            _f.Click(_m._listIslands._focusedItem);
            Assert.True(_m._bMapTransition);
            Assert.True(_f.Until(() => _m._listLevels._bEnabled));
            Assert.False(_m._listIslands._bEnabled);
            // Only enabled children are counted. The expected number is the level count of
            // _islands[1], the island the focused card opens here.
            Assert.Equal(_g._gameWorld._islands[1].Levels.Length, _m._listLevels._widgetChildrenList.FindAll(w => w._bEnabled).Count);
            // The third island's list shows the map with the islands passed on the way to it.
            _m._listLevels.UpdateListLevel(3, true);
            // Map keeps its island positions in a private field, so they are read by reflection.
            Assert.Equal(2, ((List<Vector2>)typeof(Map).GetField("_islands", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_m._map)).Count);
        }

        // Job 4: in the full version a locked card stays on the island list and says how many levels it needs.
        [Fact]
        public void LockedIslandStaysClosed()
        {
            // Both the Guide's trial switch and the game's own flag are turned off, and the
            // finally block sets both back to trial.
            Guide.SetTrialModeForTest(false);
            _g._bIsTrial = false;
            try
            {
                _f.ToMainMenu();
                _f.Click(_m._mainMenu._items[0]);
                _f.Frames(20);
                UIListIslandItem second = _m._listIslands._items[1];
                Assert.True(second._bEnabled);
                // Clicking 10 px inside the card's left edge only moves the focus to it; the
                // assert below checks that nothing else happened.
                _f.Click(second._rect._origin.X + 10, second._rect.Center().Y);
                Assert.Same(second, _m._listIslands._focusedItem);
                // Lets the list finish moving the card to the centre before it is clicked again.
                _f.Frames(30);
                _f.Click(second);
                Assert.True(second._numLevelsToUnlock > 0);
                Assert.True(_m._listIslands._bEnabled);
                Assert.False(_m._listLevels._bEnabled);
                Assert.False(_m._bMapTransition);
            }
            finally
            {
                Guide.SetTrialModeForTest(true);
                _g._bIsTrial = true;
                _m._listIslands._focusedItem = null; // the trial's list focuses its one card again
                _f.ToMainMenu();
            }
        }

        // Job 18: sliders set the volumes, Sound On/Off toggles, Credits opens and Back returns; leaving saves the volumes.
        [Fact]
        public void OptionsSetAndSaveVolumes()
        {
            _f.ToMainMenu();
            _f.Click(_m._mainMenu._items[3]);
            UIWidget music = _m._options._widgetChildrenList[0];
            UIWidget fx = _m._options._widgetChildrenList[1];
            // A click a quarter of the way along the music slider should set 0.25; the effects
            // click three quarters along should set 0.75.
            _f.Click(music._rect._origin.X + music._rect._size.X * 0.25f, music._rect.Center().Y);
            _f.Click(fx._rect._origin.X + fx._rect._size.X * 0.75f, fx._rect.Center().Y);
            Assert.Equal(0.25f, AudioDevice.VolumeMusic, 2);
            Assert.Equal(0.75f, AudioDevice.VolumeSoundEffects, 2);
            bool sound = AudioDevice.IsEnable();
            // Toggled twice so the sound setting ends as it started for the later tests.
            _f.Click(_m._options._items[(int)EOptions.SoundSwitch]);
            Assert.NotEqual(sound, AudioDevice.IsEnable());
            _f.Click(_m._options._items[(int)EOptions.SoundSwitch]);
            Assert.Equal(sound, AudioDevice.IsEnable());
            _f.Click(_m._options._items[(int)EOptions.Credits]);
            Assert.True(_m._credits._bEnabled);
            // The first Escape closes Credits back to Options; the second leaves Options for the
            // main menu, which writes the save checked below.
            _f.Back();
            Assert.True(_m._options._bEnabled);
            _f.Back();
            Assert.True(_m._mainMenu._bEnabled);
            // The save begins with two Int32 values, skipped here, then the music and effects
            // volumes as singles. FileMode.Open throws if no save was written.
            using (Stream s = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("savegame.bin", FileMode.Open, FileAccess.Read))
            {
                BinaryReader r = new BinaryReader(s);
                r.ReadInt32();
                r.ReadInt32();
                Assert.Equal(0.25f, r.ReadSingle(), 2);
                Assert.Equal(0.75f, r.ReadSingle(), 2);
            }
        }

        // Job 19: the gamer signs in and the achievements list with its header is fetched.
        [Fact]
        public void AchievementsShowTheSignedInGamer()
        {
            _f.ToMainMenu();
            _f.Click(_m._mainMenu._items[2]);
            Assert.True(_m._achievements._bEnabled);
            // Until steps up to 300 frames while sign-in and the achievement fetch are still
            // pending.
            Assert.True(_f.Until(() => _g.gameState != Game1.GameState.WaitingForSignIn && _g.gameState != Game1.GameState.WaitingForAchievements));
            Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
            Assert.Equal(Gamer.SignedInGamers[PlayerIndex.One].Gamertag, _m._achievements._header.nameText);
            Assert.Equal("0 of 0 G", _m._achievements._header.scoreText);
            Assert.Contains(_m._achievements._header, _m._achievements._items);
        }

        // Job 20: the full version writes the score, and the leaderboard screen reads it back.
        [Fact]
        public void LeaderboardReadsTheWrittenScore()
        {
            Guide.SetTrialModeForTest(false);
            _g._bIsTrial = false;
            try
            {
                _f.ToMainMenu();
                // Writes the score first, so the leaderboard has an entry to read back.
                _g.SaveGameData();
                _f.Click(_m._mainMenu._items[1]);
                Assert.True(_f.Until(() => _g.gameState == Game1.GameState.ViewingBestScoreLeaderboard));
                Assert.Equal(2, _m._leaderboards._leaderboardItems.Count);
            }
            finally
            {
                Guide.SetTrialModeForTest(true);
                _g._bIsTrial = true;
                _f.ToMainMenu();
            }
        }

        // Job 21: Purchase Full Game and Escape's purchase screen ask the marketplace; a trial achievement offers the full version; the game stays a trial.
        [Fact]
        public void TrialAsksTheMarketplace()
        {
            _f.ToMainMenu();
            // A baseline, so the counts below hold whatever earlier tests asked for.
            int asked = Guide.MarketplaceRequestCount;
            _f.Click(_m._mainMenu._items[4]);
            Assert.Equal(asked + 1, Guide.MarketplaceRequestCount);
            // Escape on the main menu opens the purchase screen with _bExit set.
            _f.Back();
            Assert.True(_m._purchase._bEnabled && _m._purchase._bExit);
            _f.Click(_m._purchase._items[1]);
            Assert.Equal(asked + 2, Guide.MarketplaceRequestCount);
            // Preselects choice 0 for the message box the trial achievement raises. It is reset to
            // null afterwards so later boxes wait for input again.
            Guide.SetMessageBoxChoiceForTest(0);
            try
            {
                _g.AwardAchievement(EAchievement.REACHED_SPEED_OF_SOUND);
                // The request only comes once the message box is answered during later frames,
                // hence the wait.
                Assert.True(_f.Until(() => Guide.MarketplaceRequestCount == asked + 3, 60));
            }
            finally
            {
                Guide.SetMessageBoxChoiceForTest(null);
            }
            Assert.Contains(EAchievement.REACHED_SPEED_OF_SOUND, _g._trialAchievements);
            _f.ToMainMenu();
        }

        // Job 22: Escape goes back one screen in the menus.
        [Fact]
        public void BackGoesOneScreenBack()
        {
            _f.ToMainMenu();
            _f.Click(_m._mainMenu._items[0]);
            _f.Frames(20);
            _f.Click(_m._listIslands._focusedItem);
            Assert.True(_f.Until(() => _m._listLevels._bEnabled));
            // Each Escape closes the current screen and re-enables the one before it.
            _f.Back();
            Assert.True(_m._listIslands._bEnabled && !_m._listLevels._bEnabled);
            _f.Back();
            Assert.True(_m._mainMenu._bEnabled && !_m._listIslands._bEnabled);
            _f.Click(_m._mainMenu._items[2]);
            _f.Back();
            Assert.True(_m._mainMenu._bEnabled && !_m._achievements._bEnabled);
            // Backing out of the menus never leaves the menu view.
            Assert.Same(_m, _g._currentView);
        }
    }
}
