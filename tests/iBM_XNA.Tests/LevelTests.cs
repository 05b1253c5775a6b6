using Microsoft.Xna.Framework;
using Xunit;

namespace iBM_XNA.Tests
{
    [Collection("Game")]
    public class LevelTests
    {
        readonly GameFixture _f;
        readonly Game1 _g;
        readonly GameView _v;

        public LevelTests(GameFixture f)
        {
            _f = f;
            _g = f.Game;
            _v = f.Game._gameView;
        }

        UIListGameItem Slot(int inventoryIndex)
        {
            return (UIListGameItem)_v._listGameItems._widgetChildrenList[inventoryIndex];
        }

        Vector2 Screen(Actor a)
        {
            Vector2 s;
            _g._camera.WorldToScreen(out s, a.GetPosition());
            return s;
        }

        // Job 5: the centred level card fades into the level, which loads and runs its intro camera.
        [Fact]
        public void LevelCardOpensTheLevel()
        {
            _f.ToMainMenu();
            MenuView m = _g._menuView;
            _f.Click(m._mainMenu._items[0]);
            _f.Frames(20);
            _f.Click(m._listIslands._focusedItem);
            if (m._bMapTransition)
                _f.Click(400, 240);
            Assert.True(m._listLevels._bEnabled);
            // The list's score line stays on one line of its 200 px box.
            Assert.Equal(1, _g._resourceManager._fontMediumNoOutline.CountNumberOfLines(new Rect2(0, 0, 200, 100), "3/3 - Score 9999", Font.Alignment.Left));
            _f.Frames(20);
            UIListLevelItem card = m._listLevels._focusedItem;
            _f.Click(card);
            Assert.True(_g._bCinematicTransitionOut);
            Assert.True(_f.Until(() => _g._currentView == _v, 60));
            Assert.Equal(card._level._index, _v._levelIndex);
            Assert.NotNull(_g._level);
            Assert.True(_v._bCinematicIntro && _g._gameManager._bDisableGameplay);
            Assert.True(_f.Until(() => !_v._bCinematicIntro));
            Assert.False(_g._gameManager._bDisableGameplay);
            Assert.True(_v._startButton._bEnabled);
        }

        // Job 6: levels 0 and 1 show hint boxes; a sign opens its dialog and each click shows the next line.
        [Fact]
        public void HintsAndSignDialog()
        {
            for (int i = 0; i < 2; i++)
            {
                _f.OpenLevel(i);
                Assert.NotEmpty(_v._scriptManager._current._actions);
                Assert.True(_g._gameManager._bDisplayTutorialElements);
            }
            _f.OpenLevel(2);
            Sign sign = (Sign)_g._gameManager._tickableActors.Find(a => a._actorType == (ushort)ActorType.Sign);
            Vector2 p = Screen(sign);
            _f.Click(p.X, p.Y);
            Assert.True(_v._textDialog._bEnabled);
            Assert.True(sign._bHasBeenRead);
            _f.Click(p.X, p.Y);
            Assert.Equal(2, _v._textDialog._currentLine);
            Assert.True(_v._textDialog._bEnabled);
            _f.Click(p.X, p.Y);
            Assert.False(_v._textDialog._bEnabled);
            Assert.False(_v._bHideInterface);
        }

        // Job 7: clicking an inventory slot places its item in the level and the count drops by one.
        [Fact]
        public void PlaceItemsFromInventory()
        {
            _f.OpenLevel(3);
            foreach (int slot in new[] { 0, 2, 3, 4, 6, 7 })
            {
                int count = Slot(slot)._numItems;
                int placed = _g._gameManager._userActors.Count;
                Assert.True(count > 0);
                _f.Click(Slot(slot));
                Assert.Equal(count - 1, Slot(slot)._numItems);
                Assert.Equal(placed + 1, _g._gameManager._userActors.Count);
            }
            Assert.NotNull(_g._resourceManager._textures[(int)ETextures.Cog]); // what Wheel.Draw draws for a cog
        }

        // Job 8 and 9: a placed balloon drags with the finger, a bomb's fuse ring turns its time; a double-click deletes and the count rises.
        [Fact]
        public void AdjustAndDeleteItems()
        {
            _f.OpenLevel(3);
            _f.Click(Slot(4));
            Actor balloon = _g._gameManager._userActors[0];
            Vector2 p = Screen(balloon);
            Vector2 before = balloon.GetPosition();
            _f.Frames(10);
            _v.TouchesBegan(p);
            _v.TouchesMoved(p + new Vector2(75, 0));
            _v.TouchesMoved(p + new Vector2(150, 0));
            _v.TouchesEnded(p + new Vector2(150, 0));
            Assert.Equal(before.X + 150 / _g._camera._scale, balloon.GetPosition().X, 0);

            _f.Click(Slot(0));
            Bomb bomb = (Bomb)_g._gameManager._userActors.Find(a => a is Bomb);
            p = Screen(bomb);
            float life = bomb._life;
            _f.Frames(10);
            _v.TouchesBegan(p + new Vector2(36, 0));
            _v.TouchesMoved(p + new Vector2(25, 25));
            _v.TouchesMoved(p + new Vector2(0, 36));
            _v.TouchesEnded(p + new Vector2(0, 36));
            Assert.True(bomb._life > life);

            int count = Slot(4)._numItems;
            p = Screen(balloon);
            _f.Frames(10);
            _v.TouchesBegan(p);
            _v.TouchesEnded(p);
            _f.Frames(2);
            _v.TouchesBegan(p);
            _v.TouchesEnded(p);
            Assert.DoesNotContain(balloon, _g._gameManager._userActors);
            Assert.Equal(count + 1, Slot(4)._numItems);
        }

        // Job 10 and 11: Start runs the simulation; Start again replays back and rebuilds the user's machine.
        [Fact]
        public void StartStopRebuildsTheMachine()
        {
            _f.OpenLevel(3);
            _f.Click(Slot(4));
            Vector2 placed = _g._gameManager._userActors[0].GetPosition();
            _f.Click(_v._startButton);
            Assert.Equal(GameMode.Simulation, _g._gameMode);
            _f.Frames(20);
            Assert.True(_g._gameManager._userActors[0].GetPosition().Y < placed.Y - 5); // the balloon rises
            _f.Click(_v._startButton);
            Assert.True(_v._bCinematicReplay);
            Assert.NotNull(AudioDevice._sounds[(int)ESounds.Replay]); // the sound the replay plays
            Assert.True(_f.Until(() => !_v._bCinematicReplay));
            Assert.Equal(GameMode.Edit, _g._gameMode);
            Assert.Single(_g._gameManager._userActors);
            Assert.Equal(placed, _g._gameManager._userActors[0].GetPosition());
        }

        // Job 15: the in-level menu's Reset (confirmed) removes the placed items; Quit returns to the level list.
        [Fact]
        public void InLevelMenuResetAndQuit()
        {
            _f.OpenLevel(3);
            int count = Slot(4)._numItems;
            _f.Click(Slot(4));
            _f.Click(_v._menuButton);
            Assert.True(_v._toolbarGame._bEnabled);
            _f.Click(_v._toolbarGame._items[7]);
            Assert.True(_v._questionDialog._bEnabled);
            _f.Frames(2);
            _f.Click(_v._questionDialog._widgetChildrenList[1]);
            _f.Frames(2);
            Assert.Empty(_g._gameManager._userActors);
            Assert.Equal(count, Slot(4)._numItems);
            Assert.False(_g._bPaused);
            _f.Click(_v._menuButton);
            _f.Click(_v._toolbarGame._items[9]);
            Assert.True(_f.Until(() => _g._currentView == _g._menuView, 60));
            Assert.True(_g._menuView._listLevels._bEnabled);
        }

        // Job 16 and 22: Escape in a level toggles the pause menu; Resume closes it; Quit goes to the level list.
        [Fact]
        public void EscapePausesTheLevel()
        {
            _f.OpenLevel(3);
            _f.Back();
            Assert.True(_v._pauseMenu._bEnabled && _g._bPaused);
            _f.Back();
            Assert.False(_v._pauseMenu._bEnabled || _g._bPaused);
            _f.Back();
            _f.Click(_v._pauseMenu._items[0]);
            Assert.False(_v._pauseMenu._bEnabled || _g._bPaused);
            _f.Back();
            _f.Click(_v._pauseMenu._items[1]);
            Assert.True(_f.Until(() => _g._currentView == _g._menuView, 60));
            Assert.True(_g._menuView._listLevels._bEnabled);
        }

        // Job 17: dragging empty space pans the camera.
        [Fact]
        public void DragPansTheCamera()
        {
            _f.OpenLevel(3);
            Vector2 before = _g._camera._pos;
            _v.TouchesBegan(new Vector2(300, 100));
            _v.TouchesMoved(new Vector2(340, 120));
            _v.TouchesMoved(new Vector2(380, 140));
            _v.TouchesEnded(new Vector2(380, 140));
            Vector2 moved = before - _g._camera._pos;
            Assert.Equal(80 / _g._camera._scale, moved.X, 3);
            Assert.Equal(40 / _g._camera._scale, moved.Y, 3);
        }
    }
}
