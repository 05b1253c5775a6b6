using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using iBM_Data;


namespace iBM_XNA
{
    /// <summary>
    /// Contains a representation of the game world + mediates content loading and updating.
    /// </summary>
    public class GameWorld
    {
        public Game1            _game;
        public WorldData        _worldData;         ///< This is loaded from disk.
        public LevelInfo[]      _levels;            ///< Flat allocated array of all non-empty levels.
        public IslandInfo[]     _islands;           ///< Flat allocated array of all non-empty islands.

        public GameWorld(Game1 game)
        {
            _game = game;
        }

        public void LoadContent(ContentManager content)
        {
            // Load WorldData
            _worldData = content.Load<WorldData>("World");
            
            // Create a flat tree representation of the gameworld/data
            _islands = new IslandInfo[_worldData.Islands.Count()];
            int islandIndex = 0;
            foreach (IslandData id in _worldData.Islands)
            {
                _islands[islandIndex] = new IslandInfo(id, islandIndex);
                islandIndex++;
            }


            // Count non-empty levels
            int numLevels = 0;
            // Counted first so _levels can be sized exactly. This test must match the one used
            // when filling it.
            foreach (IslandData id in _worldData.Islands)
                foreach (LevelData ld in id.Levels)
                    if (ld.fileName.Length > 0)
                        numLevels++;


            // Allocate levels
            _levels = new LevelInfo[numLevels];

            // Load levels.
            int iLevel = 0;
            islandIndex = 0;
            foreach (IslandData id in _worldData.Islands)  
            {
                int levelsPerIsland = 0;
                foreach (LevelData ld in id.Levels)
                {
                    if (ld.fileName.Length > 0)
                    {
                        LevelInfo level = new LevelInfo(ld);
                        level._island = _islands[islandIndex];
                        // Must equal the level's position in _levels, because Update takes that
                        // position.
                        level._index = iLevel;
                        _levels[iLevel++] = level;
                        // Each island's Levels array needs a slot for each of its non-empty
                        // levels, filled in order.
                        _islands[islandIndex].Levels[levelsPerIsland++] = level;
                    }
                }
                islandIndex++;
            }

            // Update states
            Update(Constants.kIndexNone);
        }

        public void Update(int levelFinishedIndex)
        {
            LevelInfo levelFinished = null;
            IslandInfo islandFinished = null;

            // kIndexNone means no level was finished, so no achievements are given.
            if (levelFinishedIndex != Constants.kIndexNone)
            {
                levelFinished = _levels[levelFinishedIndex];
                islandFinished = levelFinished._island;
            }

            // Totals are rebuilt on every call, so clear them first.
            foreach (IslandInfo island in _islands)
            {
                island._numUnlocked = 0;
                island._score = 0;
            }

            // Calc num unlocked per island
            float score = 0.0f;
            {
                // Accumulate score
                int iLevel = 0;
                foreach (LevelInfo level in _levels)
                {
                    IslandInfo island = level._island;

                    // Level unlocked?
                    if (level._medal >= 0)
                    {
                        int thisscore = LevelInfo.ComputeLevelScore(level._time, level._flowers);
                        iLevel++;
                        island._numUnlocked++;
                        score += thisscore;
                        island._score += thisscore;
                    }
                }

                // Supress the N-1 levels that can get you a star
                int supresslevels = 2;

                // Compute accumulated surplus, and assign open levels to islands.
                int accumlevelsunlocked = 0;
                int starsUnlocked = 0;
                int iIsland = 0;
                foreach (IslandInfo island in _islands)
                {
                    // Star fruit!
                    {
                        // Levels an island still has locked, beyond the two it may leave locked,
                        // add to the next island's requirement. An island with 10 levels and 5
                        // unlocked adds 10 - 5 - 2 = 3.
                        int leveladdition = island.Levels.Length - island._numUnlocked;
                        accumlevelsunlocked += Math.Max(leveladdition - supresslevels, 0);

                        // Special hack to make first world work.
                        if (iIsland == 0)
                        {
                            // The first island is always open and passes nothing on, so the count
                            // restarts at the second island.
                            island._numLevelsToUnlock = 0;
                            accumlevelsunlocked = 0;
                        }

                        // The total carries over all earlier islands, so each island's requirement
                        // includes every shortfall before it. Already unlocked islands and the
                        // first two are reset to 0 below.
                        if (iIsland + 1 < _islands.Length)
                        {
                            IslandInfo next = _islands[iIsland + 1];
                            if (accumlevelsunlocked <= 0)
                                next._numLevelsToUnlock = 0;
                            else
                                next._numLevelsToUnlock = accumlevelsunlocked;
                        }

                        // Make sure we dont lock again.
                        if (island._unlocked || iIsland <= 1)
                            island._numLevelsToUnlock = 0;
                    }

                    // Unlocked levels?
                    if (island._numLevelsToUnlock == 0)
                    {
                        // Compute lowest medal of all the island's levels.
                        int medal = 10;
                        // Starts at 10 so the minimum is the lowest real medal. A negative medal
                        // means locked, and any locked level blocks the achievements below.
                        foreach (LevelData ld in island.Levels)
                        {
                            // Valid because LoadContent fills every island's Levels with LevelInfo
                            // objects.
                            LevelInfo level = (LevelInfo)ld;
                            medal = Math.Min(medal, level._medal);
                        }

                        // If the level that was just finished is the boss level, then award achievement.
                        if (levelFinished != null)
                        {
                            if (levelFinished.id == 4120)
                                _game.AwardAchievement(EAchievement.WATERLAND_BOSS_VICTORY);
                            else if (levelFinished.id == 1110)
                                _game.AwardAchievement(EAchievement.MOUNTAINLAND_BOSS_VICTORY);
                            else if (levelFinished.id == 3100)
                                _game.AwardAchievement(EAchievement.MOKITOZOR_BOSS_VICTORY);
                        }

                        // Submit to island
                        island._medal = medal;

                        // Clamp locked levels to bronze.
                        medal = Math.Min(medal, 2);

                        // Give achievs.
                        if (medal >= 0 && islandFinished == island && iIsland > 0)
                        {
                            // After clamping, this holds only when every level has a medal of at
                            // least 2. Finishing a level on island 2 awards value 4, plus 13 when
                            // that holds.
                            if (medal == 2)
                                _game.AwardAchievement((EAchievement)((int)EAchievement.MOKILAND_GOT_ALL_GOLD_MEDALS + iIsland - 1));

                            _game.AwardAchievement((EAchievement)((int)EAchievement.MOKILAND_FINISHED_ALL_LEVELS + iIsland - 1));
                        }
                    }

                    iIsland++;
                }
            }
        }
    }
}
