using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace iBM_XNA.Tests
{
    [Collection("Game")]
    public class EndTests : IDisposable
    {
        readonly GameFixture _f;
        readonly Game1 _g;
        readonly GameView _v;

        public EndTests(GameFixture f)
        {
            _f = f;
            _g = f.Game;
            _v = f.Game._gameView;
        }

        // Progress won here is forgotten so other tests find the world as it starts.
        public void Dispose()
        {
            _f.ToMainMenu();
            foreach (LevelInfo l in _g._gameWorld._levels)
                l._medal = -1;
            _g._gameWorld.Update(-1);
        }

        // Starts the machine and lets the balls reach (or fall past) the level, as a working (or failing) machine does;
        // a run that collects the bonuses passes a ball over each first. The clock stops at the goal; a run can give its time then.
        void Run(int level, bool reachGoal, bool collectBonuses = false, float time = -1)
        {
            _f.OpenLevel(level);
            _f.Click(_v._startButton);
            Vector2 bottom = new Vector2(0, _g._level._bounds._origin.Y + _g._level._bounds._size.Y + 600);
            List<Actor> balls = _g._gameManager._tickableActors.FindAll(a => a is Ball);
            if (collectBonuses)
                foreach (Actor bonus in _g._gameManager._tickableActors.FindAll(a => a is Bonus))
                {
                    balls[0].SetPosition(bonus.GetPosition());
                    _f.Frames(1);
                }
            foreach (Actor a in balls)
                a.SetPosition(reachGoal ? _g._gameManager._goal.GetPosition() : bottom);
            if (time >= 0)
            {
                Assert.True(_f.Until(() => _g._gameManager._bIsPlayingWinCinematic));
                _g._gameManager._simulationTime = time;
            }
            Assert.True(_f.Until(() => _v._listEndLevel._bEnabled));
            Assert.True(_f.Until(() => !_v._listEndLevel._bDisableInput)); // the buttons answer once the intro is over
        }

        // Job 12: all balls in the goal give the end screen with score and medal, and progress is recomputed.
        // The medal has a point for every bonus collected and one for a time within 10% of bestTime.
        [Fact]
        public void WinShowsScoreAndMedal()
        {
            LevelInfo level = _g._gameWorld._levels[3];
            int unlocked = level._island._numUnlocked;
            Run(3, true, true, level.bestTime * 1.09f);
            Assert.Equal(_g._gameManager._numBonus, _g._gameManager._numBonusCollected);
            Assert.False(_v._listEndLevel._bHasFailed);
            Assert.True(_v._listEndLevel._items[1]._bEnabled);
            Assert.True(_v._listEndLevel._score > 0);
            Assert.Equal(2, _v._listEndLevel._medal);
            Assert.Equal(2, level._medal);
            Assert.Equal(unlocked + 1, level._island._numUnlocked);

            Run(3, true, false, level.bestTime * 1.11f);
            Assert.Equal(0, _v._listEndLevel._medal);
        }

        // Job 13: a ball falling away gives the end screen marked Failed, with Replay and no Next.
        [Fact]
        public void FallShowsFailed()
        {
            Run(3, false);
            Assert.True(_v._listEndLevel._bHasFailed);
            Assert.True(_v._listEndLevel._items[0]._bEnabled);
            Assert.False(_v._listEndLevel._items[1]._bEnabled);
        }

        // Job 14: the end screen's Replay replays and rebuilds, Next opens the next level, Quit returns to the level list.
        [Fact]
        public void EndScreenButtons()
        {
            Run(3, true);
            _f.Click(_v._listEndLevel._items[0]);
            Assert.True(_v._bCinematicReplay && !_v._listEndLevel._bEnabled);
            Assert.True(_f.Until(() => !_v._bCinematicReplay));
            Assert.Equal(GameMode.Edit, _g._gameMode);

            Run(3, true);
            _f.Click(_v._listEndLevel._items[1]);
            Assert.True(_f.Until(() => _v._levelIndex == 4 && !_g._bCinematicTransitionIn, 60));
            Assert.Same(_v, _g._currentView);

            Run(3, true);
            _f.Click(_v._listEndLevel._items[3]);
            Assert.True(_f.Until(() => _g._currentView == _g._menuView, 60));
            Assert.True(_g._menuView._listLevels._bEnabled);
        }

        // Job 21: in the trial, Next past the first island opens the purchase screen.
        [Fact]
        public void TrialNextPastFirstIslandOffersPurchase()
        {
            Run(2, true);
            _f.Click(_v._listEndLevel._items[1]);
            Assert.True(_f.Until(() => _g._menuView._purchase._bEnabled, 60));
            Assert.Same(_g._menuView, _g._currentView);
        }

        // Job 24: Next after the last level of the island that shows the end gives the end picture and the last achievement.
        [Fact]
        public void LastLevelShowsTheEnd()
        {
            Run(_g._gameWorld._levels.Length - 1, true);
            _f.Click(_v._listEndLevel._items[1]);
            Assert.True(_f.Until(() => _g._menuView._bIsShowingEnd, 60));
            Assert.Same(_g._menuView, _g._currentView);
            Assert.Contains(Enum.GetValues<EAchievement>()[^1], _g._trialAchievements);
        }
    }
}
