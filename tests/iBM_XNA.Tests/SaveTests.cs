/*
 * Checks that what the game saves is read back correctly, using the one game instance shared by
 * the "Game" test collection. Each test opens a level and sets some state, then triggers a save by
 * leaving the level or by calling the private OnExiting handler. It then either overwrites that
 * state and calls the private LoadGameData through reflection, or reads the saved file directly.
 * Each test ends at the main menu.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace iBM_XNA.Tests
{
    [Collection("Game")]
    public class SaveTests
    {
        readonly GameFixture _f;
        readonly Game1 _g;

        public SaveTests(GameFixture f)
        {
            _f = f;
            _g = f.Game;
        }

        /// <summary>
        /// Opens savegame.bin in the app's isolated storage and returns its second Int32, which the
        /// exit test checks against the level index.
        /// </summary>
        static int SavedLevelIndex()
        {
            using (Stream s = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("savegame.bin", FileMode.Open, FileAccess.Read))
            {
                BinaryReader r = new BinaryReader(s);
                r.ReadInt32();
                return r.ReadInt32();
            }
        }

        // Job 2: what a save from a level wrote, the start-up read restores: level, volumes, medals and the machine.
        [Fact]
        public void ResumeRestoresLevelAndMachine()
        {
            _f.OpenLevel(3);
            // The child at index 4 is clicked once; after reloading, the level should hold exactly
            // one user actor, a Balloon.
            UIListGameItem balloons = (UIListGameItem)_g._gameView._listGameItems._widgetChildrenList[4];
            _f.Click(balloons);
            int left = balloons._numItems;
            AudioDevice.VolumeMusic = 0.4f;
            _g._gameWorld._levels[0]._medal = 1;
            _f.ToMainMenu(); // leaving the level saves from it (GameView.Quit calls SaveGameData)

            // These overwrite the saved values, so the assertions below pass only if LoadGameData
            // restores them.
            AudioDevice.VolumeMusic = 1;
            _g._gameWorld._levels[0]._medal = -1;
            _g._gameView._levelIndex = -1;
            typeof(Game1).GetMethod("LoadGameData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_g, null);
            Assert.Equal(3, _g._gameView._levelIndex);
            Assert.Equal(0.4f, AudioDevice.VolumeMusic, 3);
            Assert.Equal(1, _g._gameWorld._levels[0]._medal);
            // Reselecting the loaded level rebuilds the level's user actors from the loaded data.
            _g._gameView.SelectLevel(_g._gameView._levelIndex, false);
            _g._currentView = _g._gameView;
            Assert.Single(_g._gameManager._userActors);
            Assert.IsType<Balloon>(_g._gameManager._userActors[0]);
            Assert.Equal(left, balloons._numItems);

            // Resets the medal before leaving, because leaving saves again and the game is shared
            // with the collection's other tests.
            _g._gameWorld._levels[0]._medal = -1;
            _g._gameWorld.Update(-1);
            _f.ToMainMenu();
        }

        // Job 23: closing the program saves, with the level index when leaving from a level.
        [Fact]
        public void ExitSavesTheLevel()
        {
            MethodInfo exiting = typeof(Game1).GetMethod("OnExiting", BindingFlags.NonPublic | BindingFlags.Instance);
            _f.OpenLevel(3);
            exiting.Invoke(_g, new object[] { _g, new ExitingEventArgs() });
            Assert.Equal(3, SavedLevelIndex());
            _f.ToMainMenu();
            exiting.Invoke(_g, new object[] { _g, new ExitingEventArgs() });
            // After leaving to the main menu, the level index is saved as -1.
            Assert.Equal(-1, SavedLevelIndex());
        }
    }
}
