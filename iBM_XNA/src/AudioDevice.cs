/*
 * Loads sound effects and background music through the game's content manager and plays them on
 * request. The constructor sizes a static sound table by ESounds.Max and turns audio on.
 * LoadContent then fills its slots by enum value, and the static Play looks up a slot, doing
 * nothing when audio is disabled or the slot is empty. Both volumes are static and shared: the
 * music setter passes its value to MediaPlayer only while the game has control of it, and each
 * Sound applies the effects volume at the moment it plays. LoadMusic switches songs only when the
 * requested index differs from the last song it started.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;

namespace iBM_XNA
{
    #region AudioDevice 
    public class AudioDevice
    {
        /// <summary>
        /// Each Sound keeps the one instance made at load time, so every Play reuses that instance
        /// rather than creating a new one.
        /// </summary>
        public class Sound
        {
            SoundEffect _soundEffect;
            SoundEffectInstance _soundEffectInstance;
            System.IO.Stream _soundfile;

            public Sound(Game1 game, string fileName)
            {
                // The asset path is "sounds/" plus the given name, so "tic" loads "sounds/tic".
                _soundEffect = game.Content.Load<SoundEffect>("sounds/" + fileName);
                _soundEffectInstance = _soundEffect.CreateInstance();
            }

            public void Play()
            {
                // Volume is applied before Play, so the sound starts at the current effects volume.
                _soundEffectInstance.Volume = AudioDevice.VolumeSoundEffects;
                _soundEffectInstance.Play();

            }
        }

        Song _myBackgroundMusic;

        /// <summary>
        /// This static table is indexed by casting an ESounds value to int. The constructor creates
        /// it, so an AudioDevice must be constructed before the static Play is called.
        /// </summary>
        public static Sound[] _sounds;

        /// <summary>
        /// -1 means no song has started yet, so the first LoadMusic call loads whichever index it
        /// is given.
        /// </summary>
        int _musicIndex;

        static private bool _bIsEnabled;
        static float _volumeMusic;
        /// <summary>
        /// Values at or below zero are stored as 0.01, so setting 0 or -0.5 gives 0.01. The stored
        /// value is kept even when MediaPlayer is not updated.
        /// </summary>
        public static float VolumeMusic { get { return _volumeMusic; } set { if (value <= 0) value = 0.01f; _volumeMusic = value; if (MediaPlayer.GameHasControl) MediaPlayer.Volume = value; } }
        public static float VolumeSoundEffects { get; set; }

        Game1 _game;

        public AudioDevice(Game1 game)
        {
            _game = game;
            // Sized by ESounds.Max, so every enum value below Max has a slot, and any slot
            // LoadContent does not fill stays null.
            _sounds = new Sound[(int)ESounds.Max];
            _bIsEnabled = true;
            _musicIndex = -1;
            AudioDevice.VolumeMusic = 1.0f;
            AudioDevice.VolumeSoundEffects = 1.0f;
        }

        /// <summary>
        /// Must run after the constructor, because it writes into the table the constructor
        /// allocates. Asset names need not match the enum names; Replay, for example, loads
        /// "backward".
        /// </summary>
        public void LoadContent()
        {
            // edit
            _sounds[(int)ESounds.EditGeneric] = new Sound(_game, "edit_generic");
            _sounds[(int)ESounds.EditAttach] = new Sound(_game, "edit_attach");

            _sounds[(int)ESounds.MenuClick] = new Sound(_game, "menu_clic");
            _sounds[(int)ESounds.MenuScroll] = new Sound(_game, "menu_scroll");

            _sounds[(int)ESounds.EditBalloon1] = new Sound(_game, "edit_balloon");
            _sounds[(int)ESounds.EditBomb] = new Sound(_game, "edit_bomb");
            _sounds[(int)ESounds.EditWheel] = new Sound(_game, "edit_wheel");
            _sounds[(int)ESounds.Erase] = new Sound(_game, "erase");
            _sounds[(int)ESounds.StartStop] = new Sound(_game, "start_stop");

            _sounds[(int)ESounds.Bonus] = new Sound(_game, "bonus");
            _sounds[(int)ESounds.Bonus_1] = new Sound(_game, "bonus_1");
            _sounds[(int)ESounds.Bonus_2] = new Sound(_game, "bonus_2");
            _sounds[(int)ESounds.Bonus_3] = new Sound(_game, "bonus_3");
            _sounds[(int)ESounds.Replay] = new Sound(_game, "backward");
            _sounds[(int)ESounds.Stamp] = new Sound(_game, "stamp");
            _sounds[(int)ESounds.Tic] = new Sound(_game, "tic");
            _sounds[(int)ESounds.BombOn] = new Sound(_game, "bomb_on");
            _sounds[(int)ESounds.BalloonPop] = new Sound(_game, "balloon_pop");
            _sounds[(int)ESounds.Spiral] = new Sound(_game, "spiral");

            _sounds[(int)ESounds.Relief] = new Sound(_game, "a_relief");
            _sounds[(int)ESounds.Hit1] = new Sound(_game, "a_hit_1");
            _sounds[(int)ESounds.Hit2] = new Sound(_game, "a_hit_2");
            _sounds[(int)ESounds.Hit3] = new Sound(_game, "a_hit_3");
            _sounds[(int)ESounds.Hit4] = new Sound(_game, "a_hit_4");
            _sounds[(int)ESounds.Hit5] = new Sound(_game, "a_hit_5");
            _sounds[(int)ESounds.Fly1] = new Sound(_game, "a_scream_1");
            _sounds[(int)ESounds.Fly2] = new Sound(_game, "a_scream_2");
            _sounds[(int)ESounds.Fly3] = new Sound(_game, "a_scream_3");
            _sounds[(int)ESounds.Fly4] = new Sound(_game, "a_scream_4");
            _sounds[(int)ESounds.Fly5] = new Sound(_game, "a_scream_5");
            _sounds[(int)ESounds.Surprised1] = new Sound(_game, "a_surprise_1");
            _sounds[(int)ESounds.Surprised2] = new Sound(_game, "a_surprise_2");
            _sounds[(int)ESounds.Surprised3] = new Sound(_game, "a_surprise_3");
            _sounds[(int)ESounds.Surprised4] = new Sound(_game, "a_surprise_4");
            _sounds[(int)ESounds.Balloon1] = new Sound(_game, "a_balloon_1");
            _sounds[(int)ESounds.Balloon2] = new Sound(_game, "a_balloon_2");
            _sounds[(int)ESounds.Balloon3] = new Sound(_game, "a_balloon_3");
            _sounds[(int)ESounds.BombExplosion] = new Sound(_game, "bomb_explosion");
        }

        /// <summary>
        /// Index 0 picks the in-game track, and any other value, negatives included, picks the
        /// water track. Asking again for the index already playing does nothing, so the song is not
        /// restarted. Any exception from loading or playing is swallowed, and _musicIndex then
        /// stays as it was.
        /// </summary>
        public void LoadMusic(int musicIndex)
        {
            try
            {
                // When the game does not have control of the MediaPlayer, nothing loads and the
                // recorded index is left unchanged.
                if (!MediaPlayer.GameHasControl) return;
                if (_musicIndex != musicIndex)
                {
                    if (musicIndex == 0)
                    {
                        _myBackgroundMusic = _game.Content.Load<Song>("musics/bgm_ingame");
                    }
                    else
                    {
                        _myBackgroundMusic = _game.Content.Load<Song>("musics/bgm_water");
                    }

                    // Repeat is set before Play so that the track loops from its first play.
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Play(_myBackgroundMusic);
                    // Recorded only once the song plays, so a failed load or play is tried again.
                    _musicIndex = musicIndex;
                }
            }
            catch (Exception) { 
            }
        }

        static public bool IsEnable()
        {
            return _bIsEnabled;
        }

        static public void Enable(bool bEnable)
        {
            _bIsEnabled = bEnable;
        }

        /// <summary>
        /// The enabled check comes before the lookup, so disabled audio never reads the table.
        /// </summary>
        static public void Play(ESounds soundIndex)
        {
            if (!_bIsEnabled)
                return;

            Sound sound = _sounds[(int)soundIndex];
            if (null != sound)
                sound.Play();
        }
    }

    #endregion


}
