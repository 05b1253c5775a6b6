/*
 * Tests in the shared "Game" collection drive the fixture's single Game1 to check its data. They
 * cover loading every level, a hand-written map with an unknown actor, the byte reader, shape
 * bounds, interpolation curves, the world's progress rules, and the content and string keys the
 * game reads. Tests that change shared state put it back before they end.
 * WorldUpdateAppliesTheRules saves each level's progress and restores it in a finally block.
 * EveryLevelLoadsItsActors leaves the last level it opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using iBM_Data;
using Microsoft.Xna.Framework;
using Xunit;

namespace iBM_XNA.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, so these tests never touch the shared
    /// Game1 at the same time as the other Game collection tests.
    /// </summary>
    [Collection("Game")]
    public class DataTests
    {
        /// <summary>
        /// The fixture is shared with the other test classes, so any level, view or progress left
        /// changed here is seen by later tests.
        /// </summary>
        readonly GameFixture _f;

        // The game's string table, through its Strings class.
        static readonly System.Resources.ResourceManager Strings = (System.Resources.ResourceManager)typeof(Game1).Assembly.GetType("iBM_XNA.Strings").GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        public DataTests(GameFixture f)
        {
            _f = f;
        }

        // Job 5: every level of the world opens through GameView.SelectLevel and builds its actors; signs find their text.
        [Fact]
        public void EveryLevelLoadsItsActors()
        {
            Game1 g = _f.Game;
            HashSet<Type> kinds = new HashSet<Type>();
            foreach (LevelInfo info in g._gameWorld._levels)
            {
                // A level is open only from the second pass on, or when an earlier test left one
                // open; it is left before the next is selected.
                if (g._level != null)
                    LevelPlay.Leave(_f);
                // The game view is made current before SelectLevel, so the level opens from the
                // same view the player would use.
                g._currentView = g._gameView;
                g._gameView.SelectLevel(info._index, false);
                List<Actor> actors = g._level._actors;
                Assert.Contains(actors, a => a is StaticShape);
                Assert.Contains(actors, a => a is Ball);
                Assert.Contains(actors, a => a is Goal);
                kinds.UnionWith(actors.Select(a => a.GetType()));
                // A sign's text is read from "<level id>_1" on.
                if (actors.Any(a => a is Sign))
                    Assert.NotNull(Strings.GetString(info.id + "_1"));
            }
            // The loop leaves each level only before opening the next one, so the last level
            // opened is left here.
            LevelPlay.Leave(_f);
            // The check is over the union of all levels' actor types, so each of these six kinds
            // must turn up in at least one level, not in every level.
            Assert.Superset(new HashSet<Type> { typeof(Brick), typeof(Disc), typeof(Bonus), typeof(Prop), typeof(Sign), typeof(Bar) }, kinds);
        }

        // Job 5: a map actor of a type with no creator stops the load, keeping the actors read before it.
        [Fact]
        public void UnknownActorStopsTheLoad()
        {
            string name = "unknown_actor_test.map";
            // The map is built under AppContext.BaseDirectory and passed to Level by file name
            // alone.
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(AppContext.BaseDirectory, name))))
            {
                w.Write(12u); w.Write(0);                       // version, empty title
                for (int i = 0; i < 7; i++) w.Write(1);         // inventory
                w.Write((byte)1); w.Write(0f); w.Write(0f); w.Write(800f); w.Write(480f); w.Write((short)0);
                w.Write(2);                                      // two actors: a static disc, then type 9
                w.Write((ushort)2); w.Write((ushort)2); w.Write((ushort)0);
                w.Write((Half)0); w.Write((Half)300); w.Write((Half)200); w.Write((Half)20); w.Write((byte)0);
                w.Write((ushort)9);
                w.Write(0);                                      // what the joints reader sees next
            }
            Level level = new Level(_f.Game, name);
            // The file is deleted straight after the Level is built and before any assert runs, so
            // a failing assert leaves no map behind.
            File.Delete(Path.Combine(AppContext.BaseDirectory, name));
            // Assert.Single returns the one actor, and IsType then requires it to be exactly a
            // Disc: only the actor read before type 9 was kept.
            Assert.IsType<Disc>(Assert.Single(level._actors));
            level.Dispose();
        }

        // Job 5: raw byte blocks come through the map reader in order, and Seek reaches its offset.
        [Fact]
        public void MapReaderReadsRawBlocksInOrder()
        {
            // The five bytes are used up in order: two 2-byte blocks, then one single byte, which
            // leaves nothing behind.
            Archive ar = new MemoryReader(new BinaryReader(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 })));
            byte[] block = new byte[2];
            ar.Serialize(block, 2);
            Assert.Equal(new byte[] { 1, 2 }, block);
            ar.Serialize(block, 2);
            Assert.Equal(new byte[] { 3, 4 }, block);
            byte last = 0;
            ar.Serialize(ref last);
            Assert.Equal(5, last);
            ar.Seek(1);
            // The cast shows the reader is a MemoryArchive, and its _offset field shows where Seek
            // moved the read position.
            Assert.Equal(1, ((MemoryArchive)ar)._offset);
        }

        // Job 5: a level shape's bounds hold every vertex, whichever vertex comes first.
        [Fact]
        public void ShapeBoundsHoldEveryVertex()
        {
            StaticShapeRenderData shape = new StaticShapeRenderData();
            // The first vertex is neither the smallest nor the largest on either axis, so the
            // bounds cannot simply start from it.
            shape.Create(new StaticShapeDef { _vertexCount = 3, _vertices = new[] { new Vector2(300, 200), new Vector2(100, 150), new Vector2(50, 100) } });
            // Origin is the smallest x and y: x from 300, 100 and 50 gives 50, and y from 200, 150
            // and 100 gives 100.
            Assert.Equal(new Vector2(50, 100), shape._bounds._origin);
            // Size is the largest minus the smallest on each axis: 300 - 50 = 250 and 200 - 100 =
            // 100.
            Assert.Equal(new Vector2(250, 100), shape._bounds._size);
        }

        // The curves the particles and lists are built from: linear keys blend on a colour curve,
        // CurveAuto keys on a float curve, and AddPoint inserts a key into a part-filled curve.
        [Fact]
        public void CurvesBlendBetweenTheirKeys()
        {
            int index;
            InterpCurveVector4 color = new InterpCurveVector4(3);
            color.AppendPoint(0, Vector4.Zero);
            color.AppendPoint(0.5f, Vector4.One);
            color.AppendPoint(1, Vector4.Zero);
            // 0.25 lies halfway between the keys at 0 and 0.5, so each channel blends 0 and 1 to
            // 0.5; at 0.75 it falls halfway back from 1 to 0.
            Assert.Equal(new Vector4(0.5f), color.Eval(0.25f, Vector4.One, out index));
            Assert.Equal(new Vector4(0.5f), color.Eval(0.75f, Vector4.One, out index));
            InterpCurveFloat pos = new InterpCurveFloat(3);
            pos.AppendPoint(0, 0, EInterpCurveMode.CurveAuto);
            pos.AppendPoint(1, 10, EInterpCurveMode.CurveAuto);
            // With keys 0 and 10 at times 0 and 1, the curve at the middle time gives 5.
            Assert.Equal(5, pos.Eval(0.5f, -1, out index));
            pos.AddPoint(0.5f, 20);
            // The inserted key of 20 at 0.5 now splits the curve: 0.25 expects 10 (between 0 and
            // 20) and 0.75 expects 15 (between 20 and 10).
            Assert.Equal(10, pos.Eval(0.25f, -1, out index));
            Assert.Equal(15, pos.Eval(0.75f, -1, out index));
        }

        // Job 12: GameWorld.Update's unlock rule, level score with the flowers bonus, island medal.
        [Fact]
        public void WorldUpdateAppliesTheRules()
        {
            GameWorld w = _f.Game._gameWorld;
            // Each level's medal, time and flowers are copied as tuples, so the finally block can
            // write them back whatever the asserts do.
            var saved = w._levels.Select(l => (l._medal, l._time, l._flowers)).ToArray();
            try
            {
                // A medal of -1 marks a level as not won, so every island starts with no progress.
                foreach (LevelInfo l in w._levels)
                    l._medal = -1;
                w.Update(-1);
                AssertUnlockRule(w);
                LevelInfo[] first = w._islands[1].Levels.Cast<LevelInfo>().ToArray();
                int before = w._islands[2]._numLevelsToUnlock;
                // Island 2 must start with a positive count, or the drop checked below could not
                // be seen.
                Assert.True(before > 0);

                (first[0]._medal, first[0]._time, first[0]._flowers) = (2, 0.5f, 1f);      // 100 + 100 + 100 bonus
                (first[1]._medal, first[1]._time, first[1]._flowers) = (1, 0.25f, 0.5f);   // 50 + 50
                w.Update(-1);
                AssertUnlockRule(w);
                Assert.Equal(before - 1, w._islands[2]._numLevelsToUnlock);
                // Island 1's score is the sum of its two won levels: 300 for the first and 100 for
                // the second.
                Assert.Equal(400, w._islands[1]._score);
                // An island's medal stays -1 while some of its levels are not yet won.
                Assert.Equal(-1, w._islands[1]._medal);

                foreach (LevelInfo l in first.Skip(2))
                    (l._medal, l._time, l._flowers) = (2, 0f, 0.9995f);                    // 99 + 100 bonus each
                w.Update(-1);
                // Each level after the first two adds 199 on top of the 400.
                Assert.Equal(400 + 199 * (first.Length - 2), w._islands[1]._score);
                Assert.Equal(1, w._islands[1]._medal);
                // Once every level of island 1 is won, its term in the unlock sum is zero, so
                // island 2 needs nothing more.
                Assert.Equal(0, w._islands[2]._numLevelsToUnlock);
            }
            finally
            {
                for (int i = 0; i < saved.Length; i++)
                    (w._levels[i]._medal, w._levels[i]._time, w._levels[i]._flowers) = saved[i];
                // Update is run again so that island scores, medals and unlock counts are rebuilt
                // from the restored level values.
                w.Update(-1);
            }
        }

        // Island N+1 needs the sum of max(levels - won - 2, 0) over islands 1..N; islands 0 and 1 are open.
        static void AssertUnlockRule(GameWorld w)
        {
            Assert.Equal(0, w._islands[0]._numLevelsToUnlock);
            Assert.Equal(0, w._islands[1]._numLevelsToUnlock);
            int need = 0;
            // n stops one short of the last island, because each island's total is checked on the
            // island after it.
            for (int n = 1; n + 1 < w._islands.Length; n++)
            {
                IslandInfo island = w._islands[n];
                // For example, an island of 5 levels with 1 won adds max(5 - 1 - 2, 0) = 2 to the
                // running need.
                need += Math.Max(island.Levels.Length - island.Levels.Count(l => ((LevelInfo)l)._medal >= 0) - 2, 0);
                Assert.Equal(need, w._islands[n + 1]._numLevelsToUnlock);
            }
        }

        // Job 1: the content the code loads: the world, the five props files, and every string key it reads.
        [Fact]
        public void ContentAndStringsLoad()
        {
            Game1 g = _f.Game;
            Assert.NotEmpty(g.Content.Load<WorldData>("World").Islands);
            foreach (string props in new[] { "PropsCountry", "PropsWater", "PropsNight", "PropsSnow", "PropsMokitozor" })
                Assert.NotEmpty(g.Content.Load<PropData[]>(props));

            List<string> keys = new List<string>
            {
                "Achievements", "Buy Full Version", "Continue", "Credits", "Effects Volume", "EraseAllItems?", "Failed",
                "Game Paused", "Leaderboard", "LevelCleared", "Music Volume", "NeedXLevelToUnlock", "Next", "No Thanks",
                "Options", "Play", "Purchase Full Game", "PurchaseLine1", "PurchaseLine2", "PurchaseLine3", "PurchaseLine4",
                "PurchaseLine5", "PurchaseLine6", "PurchaseTitle1", "PurchaseTitle2", "PurchaseTitle3", "Quit", "Rate",
                "Replay", "Reset", "Restart level?", "Resume", "Score", "Sound Off", "Sound On", "Time", "Trial Achievement",
                "{0} of {1} G", "Overall Score",
                // Game1.AwardAchievement's names
                "Reached Formula 1 Speed", "Reached Speed of Sound", "Reached Speed of Light",
                "Mokiland Finished all Levels", "Blowingland Finished all Levels", "Waterland Finished all Levels",
                "Mountainland Finished all Levels", "Induland Finished all Levels", "Mokitozor Finished all Levels",
                "Waterland Boss Victory", "Mountainland Boss Victory", "Mokitozor Boss Victory",
                "Mokiland Got all Gold Medals", "Blowingland Got all Gold Medals", "Waterland Got all Gold Medals",
                "Mountainland Got all Gold Medals", "Induland Got all Gold Medals", "Mokitozor Got all Gold Medals",
                // GameView.BuildTutorial
                "10_12", "10_13", "10_14", "20_10", "20_11", "80_10", "80_11",
            };
            // Every island's info text is a string key too, so the keys are read from the loaded
            // world rather than listed here.
            keys.AddRange(g._gameWorld._islands.Select(i => i.info));
            // Assert.All checks every key and reports each one that has no string, not only the
            // first.
            Assert.All(keys, k => Assert.NotNull(Strings.GetString(k)));
        }
    }
}
