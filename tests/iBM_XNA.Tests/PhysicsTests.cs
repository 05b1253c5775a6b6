using System;
using System.Linq;
using System.Reflection;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Xunit;

namespace iBM_XNA.Tests
{
    [Collection("Game")]
    public class PhysicsTests
    {
        readonly GameFixture _f;

        public PhysicsTests(GameFixture f)
        {
            _f = f;
        }

        // Job 10: started, the first level's ball rolls down its ground, (40, 200) to (760, 380),
        // resting on it without sinking in; it reaches the goal and the level is won.
        [Fact]
        public void BallRollsOnTheGroundIntoTheGoal()
        {
            Game1 g = _f.Game;
            LevelInfo info = g._gameWorld._levels[0];
            var saved = (info._medal, info._time, info._flowers);
            LevelPlay.Open(_f, 0);
            Ball ball = LevelPlay.FirstBall(g);
            LevelPlay.Start(_f);
            Assert.Equal(GameMode.Simulation, g._gameMode);
            for (int i = 0; i < 400 && !g._gameManager._bHasWin; i++)
            {
                _f.Frames(1);
                Vector2 p = ball.GetPosition();
                float distance = (200 + (p.X - 40) * 0.25f - p.Y) / MathF.Sqrt(1.0625f);
                if (!ball._bReachedGoal)
                    Assert.InRange(distance, ball.GetRadius() - 1.5f, ball.GetRadius() + 1.5f);
            }
            Assert.True(g._gameManager._bHasWin);
            Assert.False(g._gameManager._bHasFailed);
            LevelPlay.Leave(_f);
            (info._medal, info._time, info._flowers) = saved;
            g._gameWorld.Update(-1);
        }

        // Job 10: a bomb placed as the toolbar does, right of the ball, blows it left off the
        // ground; the ball falls away and the level fails.
        [Fact]
        public void BombBlowsTheBallAwayAndTheLevelFails()
        {
            Game1 g = _f.Game;
            LevelPlay.Open(_f, 0);
            Ball ball = LevelPlay.FirstBall(g);
            Vector2 start = ball.GetPosition();
            Bomb bomb = new Bomb(g);
            g._gameManager.AddUserActor(bomb);
            bomb.Create(start + new Vector2(25, 10));
            g._level.AddActor(bomb);
            LevelPlay.Start(_f);
            _f.Frames(5);
            Assert.True(ball.GetPosition().X < start.X - 10);
            for (int i = 0; i < 300 && !g._gameManager._bHasFailed; i++)
                _f.Frames(1);
            Assert.True(g._gameManager._bHasFailed);
            Assert.False(g._gameManager._bHasWin);
            LevelPlay.Leave(_f);
        }

        // Job 10: a ball dropped onto a cog placed after it (the cog's fixture comes second in the
        // contact) is squeezed by the hit before it reaches the ground.
        [Fact]
        public void BallDroppedOnACogIsSqueezed()
        {
            Game1 g = _f.Game;
            LevelPlay.Open(_f, 0);
            Ball ball = LevelPlay.FirstBall(g);
            Vector2 rest = ball.GetPosition();
            Wheel cog = new Wheel(g, true);
            g._gameManager.AddUserActor(cog);
            cog.Create(rest - new Vector2(0, 40), 0);
            ball.SetPosition(rest - new Vector2(0, 180));
            ball.UpdateBodyFromObject();
            int impacts = g._gameManager._numImpacts;
            LevelPlay.Start(_f);
            Assert.True(_f.Until(() => g._gameManager._numImpacts > impacts, 60));
            Assert.True(ball.GetPosition().Y < rest.Y - 10);
            LevelPlay.Leave(_f);
        }

        // Job 10 in a water level: the water lifts a piece by its submerged area, a circle cut by
        // the surface as its segment gives it, a wholly submerged polygon of density 0 by its area.
        [Fact]
        public void WaterMeasuresTheSubmergedArea()
        {
            MethodInfo submerged = typeof(BuoyancyController).GetMethod("ComputeSubmergedArea", BindingFlags.NonPublic | BindingFlags.Instance,
                new[] { typeof(Fixture), typeof(Vector2), typeof(float), typeof(Box2D.XNA.Transform), typeof(Vector2).MakeByRefType() });
            World world = Physics.GetInstance()._world;
            Body body = world.CreateBody(new BodyDef());
            try
            {
                FixtureDef circle = new FixtureDef();
                circle.shape = new CircleShape { _radius = 1 };
                FixtureDef box = new FixtureDef();
                PolygonShape square = new PolygonShape();
                square.Set(new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) }, 4);
                box.shape = square;
                box.density = 0;
                Box2D.XNA.Transform xf;
                body.GetTransform(out xf);
                // The surface at y = 0.5 leaves the cap above it dry.
                object[] args = { body.CreateFixture(circle), Vector2.UnitY, 0.5f, xf, null };
                Assert.Equal(MathF.PI - (MathF.Acos(0.5f) - 0.5f * MathF.Sqrt(0.75f)), (float)submerged.Invoke(Physics.GetInstance()._waterController, args), 3);
                args = new object[] { body.CreateFixture(box), Vector2.UnitY, 5f, xf, null };
                Assert.Equal(4, (float)submerged.Invoke(Physics.GetInstance()._waterController, args), 3);
            }
            finally
            {
                world.DestroyBody(body);
            }
        }

        // Job 10: the level's bar keeps its end on the pin the map gives it; a bar attached to it
        // through the game's fixture query keeps its end there too and swings; a wheel turns and
        // rolls; a cog stays on its pivot and forgets it when its body goes.
        [Fact]
        public void JointsHoldAndTheWheelTurns()
        {
            Game1 g = _f.Game;
            LevelPlay.Open(_f, 1);
            Bar pinned = g._level._actors.OfType<Bar>().Single();
            Bar bar = new Bar(g, true);
            g._gameManager.AddUserActor(bar);
            bar.Create(new Vector2(520, 150), new Vector2(600, 150), null, null, 6f);
            g._level.AddActor(bar);
            g._gameManager.FindAttachment(bar, new Vector2(520, 150), new Vector2(600, 150));
            Assert.Same(pinned, bar._firstActor);
            Assert.Null(bar._lastActor);
            Wheel wheel = new Wheel(g, false);
            g._gameManager.AddUserActor(wheel);
            wheel.Create(new Vector2(300, 230), 0);
            Wheel cog = new Wheel(g, true);
            g._gameManager.AddUserActor(cog);
            cog.Create(new Vector2(400, 120), 0);

            LevelPlay.Start(_f);
            float lowest = 0;
            for (int i = 0; i < 40; i++)
            {
                _f.Frames(1);
                lowest = Math.Max(lowest, bar.GetPosition().Y);
            }
            Assert.True(Vector2.Distance(pinned._joints[0].GetAnchorA() * 20, new Vector2(520, 60)) < 2);
            Assert.True(Vector2.Distance(pinned._joints[0].GetAnchorB() * 20, new Vector2(520, 60)) < 2);
            Assert.True(Vector2.Distance(bar._joints[0].GetAnchorA(), bar._joints[0].GetAnchorB()) * 20 < 2);
            Assert.True(lowest > 170);
            Assert.InRange(wheel._physicsComponent._body.GetAngularVelocity(), 2.9f, 3.1f);
            Assert.True(wheel.GetPosition().X > 320);
            Assert.True(Vector2.Distance(cog.GetPosition(), new Vector2(400, 120)) < 2);

            // Job 9: destroying a body tells the pieces jointed to it (Physics.DestructionListener).
            cog.DestroyBody();
            pinned.DestroyBody();
            Assert.Null(cog._joint);
            Assert.Null(bar._joints[0]);
            LevelPlay.Leave(_f);
        }
    }
}
