using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;

namespace iBM_XNA.Tests
{
    // Opening, starting and leaving a level the way the game does it, for the data and physics tests.
    static class LevelPlay
    {
        // As Game1 opens the level it resumes: the game view, SelectLevel, then frames until the
        // intro camera hands over. The level's saved machine is dropped first so it opens as the map.
        public static void Open(GameFixture f, int index)
        {
            Game1 g = f.Game;
            if (g._level != null)
                Leave(f);
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication();
            string machine = string.Format("level_{0}.bin", g._gameWorld._levels[index].id);
            if (storage.FileExists(machine))
                storage.DeleteFile(machine);
            if (g._gameView._pauseMenu._bEnabled)
                g._gameView._pauseMenu.Enable(false);
            g._currentView = g._gameView;
            g._gameView.SelectLevel(index, false);
            for (int i = 0; i < 300 && g._gameManager._bDisableGameplay; i++)
                f.Frames(1);
        }

        // The Start/Stop button, clicked at its own rectangle.
        public static void Start(GameFixture f)
        {
            Rect2 r = f.Game._gameView._startButton._rect;
            f.Click(r._origin.X + r._size.X / 2, r._origin.Y + r._size.Y / 2);
        }

        // As the fade to the level list does: quit the level, back to the menu's level list.
        public static void Leave(GameFixture f)
        {
            Game1 g = f.Game;
            g._gameView.Quit();
            g._menuView._listLevels.Enable(true);
            g._menuView.Enable();
            f.Frames(1);
        }

        public static Ball FirstBall(Game1 g)
        {
            return (Ball)g._gameManager.FindActorByType(ActorType.Ball);
        }
    }
}
