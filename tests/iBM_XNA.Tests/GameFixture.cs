using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace iBM_XNA.Tests
{
    // One Game1 for the whole run, stepped frame by frame: MonoGame cannot dispose a game and
    // start another in the same process.
    public class GameFixture
    {
        public readonly Game1 Game;
        // What the start showed once the loader finished, before any test drove the game.
        public readonly ViewInterface StartView;
        public readonly bool StartMainMenuEnabled;

        public GameFixture()
        {
            // The run keeps its saves in a data folder of its own, away from the player's.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("iBM_XNA.Tests").FullName);
            Game = new Game1();
            for (int i = 0; i < 3000 && Game._contentLoadProgress < 1000; i++)
                Frames(1);
            Frames(2);
            StartView = Game._currentView;
            StartMainMenuEnabled = Game._menuView._mainMenu._bEnabled;
        }

        static readonly MethodInfo RunQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);

        // A frame as the platform's loop runs it: the game's tick, then the work that other
        // threads (the content loader) queued for this one.
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Game.RunOneFrame();
                RunQueued.Invoke(null, null);
            }
        }

        static readonly MethodInfo PumpEvents = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.SdlGamePlatform").GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);

        // The real pointer driven by xdotool, then frames with the platform's events read first, as its loop
        // reads them, until the game can see the change.
        public bool Pointer(string xdotool, Func<bool> seen)
        {
            Process.Start("xdotool", xdotool).WaitForExit();
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            for (int i = 0; i < 60 && !seen(); i++)
            {
                PumpEvents.Invoke(platform, null);
                Frames(1);
            }
            return seen();
        }

        // A click as Game1 hands a touch to the current view: press, a frame, release, a frame.
        // In a level, clicks come further apart than the double-tap delay, as a player's do.
        public void Click(float x, float y)
        {
            Vector2 p = new Vector2(x, y);
            if (Game._currentView == Game._gameView)
                Frames(10);
            Game._currentView.TouchesBegan(p);
            Frames(1);
            Game._currentView.TouchesEnded(p);
            Frames(1);
        }

        // Back to the main menu from wherever another test left the game.
        public void ToMainMenu()
        {
            Game._bCinematicTransitionOut = Game._bCinematicTransitionIn = Game._bCinematicTransitionToGame = Game._bCinematicTransitionToListLevel = false;
            if (Game._currentView == Game._gameView)
            {
                Game._gameView._pauseMenu.Enable(false);
                Game._gameView._questionDialog.Enable(false);
                Game._gameView.Quit();
                Game._menuView.Enable();
            }
            MenuView m = Game._menuView;
            m._bIsShowingEnd = m._bMapTransition = false;
            foreach (UIWidget w in new UIWidget[] { m._listLevels, m._listIslands, m._options, m._achievements, m._leaderboards, m._credits, m._purchase })
                w.Enable(false);
            m._mainMenu.Enable(true);
            Frames(12);
        }

        // A level opened as the level list's fade opens it, stepped past its intro camera.
        public void OpenLevel(int index)
        {
            ToMainMenu();
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
            string machine = string.Format("level_{0}.bin", Game._gameWorld._levels[index].id);
            if (storage.FileExists(machine))
                storage.DeleteFile(machine);
            Game._gameView.SelectLevel(index, false);
            Game._currentView = Game._gameView;
            Until(() => !Game._gameView._bCinematicIntro);
            UIListGameItems items = Game._gameView._listGameItems;
            Until(() => (items._rect._origin - items._targetPos).Length() < 1);
        }

        // Steps until the condition holds (or a limit passes), as a player waits.
        public bool Until(System.Func<bool> done, int limit = 300)
        {
            for (int i = 0; i < limit && !done(); i++)
                Frames(1);
            return done();
        }

        public void Click(UIWidget w)
        {
            Vector2 c = w._rect.Center();
            Click(c.X, c.Y);
        }

        // Escape held for one frame, as the desktop's Back button.
        public void Back()
        {
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Add(Keys.Escape);
            Frames(1);
            keys.Remove(Keys.Escape);
            Frames(1);
        }
    }

    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
