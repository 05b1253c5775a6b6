/*
 * Holds per-level progress and audio settings and moves them between the game world and a binary
 * stream. UpdateSaveData copies the world's levels into this snapshot and sums the score, posting
 * it to the leaderboard at most once every five minutes. Write serializes the snapshot and Read
 * fills it again. UpdateWorldData pushes the read values back into the world and recomputes each
 * level's score from time and flowers. Saving runs UpdateSaveData then Write, and restoring runs
 * Read then UpdateWorldData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using iBM_Data;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace iBM_XNA
{
	#region SaveGameData
	public class SaveGameData
	{
        /// <summary>
        /// Write always writes this constant, not _version.
        /// </summary>
        static public int _latestVersion = 5;
        public int _version; 
        public int _score;

        public int levelIndex;
        LevelGameData[] _levels;
        public float _lastLeaderboardWrite;

        public SaveGameData( Game1 game )
        {
            // Starting at -500 lets the first leaderboard check pass: any _absoluteTime above -200
            // is more than 300 seconds later.
            _lastLeaderboardWrite = -500;
            _version = _latestVersion;
            if (null != game._gameWorld._levels)
            {
                _levels = new LevelGameData[game._gameWorld._levels.Length];
                UpdateSaveData(game);
            }
		}

        /// <summary>
        /// Layout: version, levelIndex, music volume, effects volume, level count, then id, time,
        /// flowers and medal for each level, then an achievement count and one int per achievement.
        /// Read expects the same order.
        /// </summary>
        public void Write(Game1 game, Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(_latestVersion);
            writer.Write(levelIndex);
            writer.Write(AudioDevice.VolumeMusic);
            writer.Write(AudioDevice.VolumeSoundEffects);

            writer.Write(_levels.Length);
            foreach( LevelGameData l in _levels )
            {
                writer.Write(l._id);
                writer.Write(l._time);
                writer.Write(l._flowers);
                writer.Write(l._medal);
            }

            if (null != game._trialAchievements)
            {
                writer.Write(game._trialAchievements.Count);
                foreach (EAchievement a in game._trialAchievements)
                {
                    writer.Write((int)a);
                }
            }
            else
            {
                // A null list still writes a count of zero, so the reader always finds a count.
                writer.Write((int)0);
            }

        }

        public void Read(Game1 game, Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            _version = reader.ReadInt32();
            // A newer version stops reading after the version number, and the current fields keep
            // their values.
            if (_version > _latestVersion)
                return;
            levelIndex = reader.ReadInt32();
            AudioDevice.VolumeMusic = reader.ReadSingle();
            AudioDevice.VolumeSoundEffects = reader.ReadSingle();
            int numLevels = reader.ReadInt32();
            // The array only grows, so a shorter saved list fills the front and leaves the later
            // entries as they were.
            if (null == _levels || numLevels > _levels.Length)
                _levels = new LevelGameData[numLevels];
            for (int i = 0; i < numLevels; ++i )
            {
                _levels[i] = new LevelGameData();
                _levels[i]._id = reader.ReadInt32();
                _levels[i]._time = reader.ReadSingle();
                _levels[i]._flowers = reader.ReadSingle();
                _levels[i]._medal = reader.ReadInt32();
            }

            // Version 5 and later store achievements. Older data ends after the levels, so the
            // existing list is kept.
            if (_version > 4)
            {
                game._trialAchievements = new List<EAchievement>();
                int numAchievements = reader.ReadInt32();
                for (int AchievementIndex = 0; AchievementIndex < numAchievements; ++AchievementIndex)
                    game._trialAchievements.Add((EAchievement)reader.ReadInt32());
            }

        }

        /// <summary>
        /// Levels are copied by position, and each level's score is truncated to int before it is
        /// added to the total.
        /// </summary>
        public void UpdateSaveData(Game1 game)
        {
            _score = 0;
            int i = 0;
            foreach( LevelInfo l in game._gameWorld._levels )
            {
                _levels[i] = new LevelGameData();
                _levels[i]._flowers = l._flowers;
                _levels[i]._time = l._time;
                _levels[i]._medal = l._medal;
                _levels[i]._id = l.id;
                // Recompute score for the level
                _score += (int)l._score;
                ++i;
            }

            SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
            // Posts only with a signed-in gamer on PlayerIndex.One, outside trial mode, and when
            // more than 300 seconds have passed since the last post.
            if (null != gamer && !game._bIsTrial && game._absoluteTime - _lastLeaderboardWrite > 5.0f * 60.0f)
            {
            	_lastLeaderboardWrite = game._absoluteTime;
            	LeaderboardIdentity leaderboardIdentity = LeaderboardIdentity.Create(LeaderboardKey.BestScoreLifeTime, 0);
            	LeaderboardEntry entry = gamer.LeaderboardWriter.GetLeaderboard(leaderboardIdentity);
				
				entry.Rating = (long)_score;
			}
        }

        /// <summary>
        /// Matches saved and world levels by position. A level whose saved id differs keeps its
        /// world values and adds nothing to the score, but the position still advances. World
        /// levels past the saved count are left untouched.
        /// </summary>
        public void UpdateWorldData(Game1 game)
        {
            _score = 0;
            int i = 0;
            foreach (LevelInfo l in game._gameWorld._levels)
            {
                if (i < _levels.Length)
                {
                    if (_levels[i]._id == l.id)
                    {
                        l._flowers = _levels[i]._flowers;
                        l._time = _levels[i]._time;
                        // Recompute score for the level
                        l._score = LevelInfo.ComputeLevelScore(_levels[i]._time, _levels[i]._flowers);
                        l._medal = _levels[i]._medal;
                        _score += (int)l._score;
                    }
                    ++i;
                }
            }
            // Update worldInfo
            game._gameWorld.Update(-1);
        }
	}

	#endregion
}
