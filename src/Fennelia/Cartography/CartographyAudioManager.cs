/*
 * Turns chunk terrain statistics into ambience and battle audio. The constructor precomputes, for
 * each manifest theme, the sound keys for its terrain types and decorations. Update is the
 * per-frame entry point. In battle mode it publishes the biome and battle-type states once, as
 * soon as the statistics contain type rows. In other modes it runs on a real-time timer: it sums
 * the percentages per sound key, starts the ambience event on the first publish, and pushes every
 * sum as an RTPC value. Dispose clears the sums and stops the ambience event if it is still
 * active.
 */
using System;
using System.Collections.Generic;
using Fennelia.Sound;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;

namespace Fennelia.Cartography
{
    public class CartographyAudioManager : IDisposable
    {
        /// <summary>
        /// Prepended only to theme keys; custom-type effect keys are used exactly as the manifest
        /// gives them.
        /// </summary>
        private const string prefix = "Ambience_";
        
        private readonly ISoundManager _soundManager;
        /// <summary>
        /// Maps each sound key to its summed percentage. It is rebuilt on every collection pass, so
        /// keys shared between themes add together.
        /// </summary>
        private readonly Dictionary<string, float> _soundToPercent = new();
        private readonly float _updateDelay;

        /// <summary>
        /// Starts at zero, so the first non-battle Update publishes immediately.
        /// </summary>
        private float _updateTimer;
        private bool _ambienceStarted;
        private IEventController _ambienceEventController;
        
        private Theme[] _themes;
        private GameMode _gameMode;
        private LevelType _levelType;
        private ICartographyVisualManifest _manifest;
        private bool _battleAudioPublished;
        
        public CartographyAudioManager(ISoundManager soundManager, ICartographyVisualManifest manifest, float updateDelay, GameMode gameMode, LevelType levelType)
        {
            _soundManager = soundManager;
            _updateDelay = updateDelay;
            _gameMode = gameMode;
            _levelType = levelType;
            _manifest = manifest;
            
            // _themes keeps the manifest's theme order, because the index t is also passed to the
            // statistics as the theme index.
            _themes = new Theme[manifest.AllThemes.Length];
            for (int i = 0; i < manifest.AllThemes.Length; i++)
            {
                var theme = manifest.AllThemes[i];
                // Type keys use sound-key indexes 0 to 4, and decoration keys use decoration
                // indexes 1, 2, 3 and 5. CollectSoundData reads the statistics with these same
                // indexes, so both places must change together.
                _themes[i] = new Theme
                {
                    waterKey = prefix + theme.GetSoundKey(0),
                    aridKey = prefix + theme.GetSoundKey(1),
                    dryKey = prefix + theme.GetSoundKey(2),
                    temperateKey = prefix + theme.GetSoundKey(3),
                    wetKey = prefix + theme.GetSoundKey(4),
                    
                    aridTreeKey = prefix + theme.GetDecoration(1).SoundKey,
                    temperateTreeKey = prefix + theme.GetDecoration(2).SoundKey,
                    mountainKey = prefix + theme.GetDecoration(3).SoundKey,
                    lightKey = prefix + theme.GetDecoration(5).SoundKey,
                };
            }
        }

        /// <summary>
        /// Scans every theme against every type row and picks the theme that holds the single
        /// highest type percentage. For example, if theme 0 has 0.4 for type 3 and theme 1 has 0.6
        /// for type 1, theme 1 wins. The comparison is strict, so a tie keeps the earlier theme.
        /// </summary>
        private void PublishBattleAudio(ChunkStatistics statistics)
        {
            float highestPercent = -1;
            int themeIndex = -1;
            
            for (int themes = 0; themes < _themes.Length; themes++)
            {
                for (int types = 0; types < statistics.TypeCounts.GetLength(0); types++)
                {
                    var typePercent = statistics.GetTypePercent(themes, types);
                    
                    if (typePercent > highestPercent)
                    {
                        highestPercent = typePercent;
                        themeIndex = themes;
                    }
                }
            }

            // The flag is set before the sound calls, so the battle states are published at most
            // once per instance.
            _battleAudioPublished = true;

            var theme = _manifest.GetTheme(themeIndex);
            // The state value is built from the winning theme's Name, so a theme named Forest
            // gives "BattleBiomeForest".
            _soundManager.SetState("BattleBiomeState", $"BattleBiome{theme.Name}");
            
            // This default applies to every level type not matched by the cases below.
            var battleType = "BattleTypeBattle";
            switch (_levelType)
            {
                case LevelType.BattleTownSiege:
                    battleType = "BattleTypeTownSiege";
                    break;
                case LevelType.BattleTownSiege_Walls:
                    battleType = "BattleTypeTownSiegeWalls";
                    break;
                case LevelType.BattleSmallSettlementSiege:
                case LevelType.BattleLargeSettlementSiege:
                    battleType = "BattleTypeSettlementSiege";
                    break;
            }
            
            _soundManager.SetState("BattleTypeState", battleType);
            
            // The battle ambience event is posted after both states are set.
            _soundManager.PostEvent("Ambience_StartBattleAmbience");
        }

        public void Update(ChunkStatistics statistics)
        {
            if (_gameMode == GameMode.Battle)
            {
                // Waits until the statistics have at least one type row, so the winning theme is
                // picked from real counts.
                if (!_battleAudioPublished && statistics.TypeCounts.GetLength(0) > 0)
                    PublishBattleAudio(statistics);
            }
            else
            {
                // Uses unscaled time, so a changed time scale does not stretch the interval. The
                // timer resets to the full delay and does not carry over any overshoot; with a
                // delay of 0.5, publishing happens at least 0.5 s of real time apart.
                _updateTimer -= Time.unscaledDeltaTime;

                if (_updateTimer <= 0)
                {
                    _updateTimer = _updateDelay;
                    CollectSoundData(statistics);
                    PublishSoundData();
                }
            }
        }

        // Goes through the world and collects sound data
        private void CollectSoundData(ChunkStatistics statistics)
        {
            // Clearing here stops the previous pass's values from adding into this pass.
            _soundToPercent.Clear();
            for (int t = 0; t < _themes.Length; t++)
            {
                var theme = _themes[t]; 
                TryAddSound(theme.waterKey, statistics.GetTypePercent(t, 0));
                TryAddSound(theme.aridKey, statistics.GetTypePercent(t, 1));
                TryAddSound(theme.dryKey, statistics.GetTypePercent(t, 2));
                TryAddSound(theme.temperateKey, statistics.GetTypePercent(t, 3));
                TryAddSound(theme.wetKey, statistics.GetTypePercent(t, 4));

                TryAddSound(theme.aridTreeKey, statistics.GetDecorationPercent(t, 1));
                TryAddSound(theme.temperateTreeKey, statistics.GetDecorationPercent(t, 2));
                TryAddSound(theme.mountainKey, statistics.GetDecorationPercent(t, 3));
                TryAddSound(theme.lightKey, statistics.GetDecorationPercent(t, 5));
            }

            // Custom types are indexed by their position in the manifest array.
            for (int c = 0; c < _manifest.CustomTypes.Length; c++)
            {
                var customType = _manifest.CustomTypes[c];
                TryAddSound(customType.SpecialEffectKey, statistics.GetCustomTypePercent(c));
            }
        }

        private void TryAddSound(string key, float volume)
        {
            // Theme keys always carry the prefix and so are never empty; this check filters custom
            // types whose effect key is null or empty.
            if (string.IsNullOrEmpty(key))
                return;

            // Sums duplicates. Two themes that share a key with 0.2 and 0.3 produce 0.5.
            if (_soundToPercent.ContainsKey(key))
                _soundToPercent[key] += volume;
            else
                _soundToPercent.Add(key, volume);
        }

        // Sends the collected data to the sound manager
        private void PublishSoundData()
        {
            // The ambience event is posted only once, and its controller is kept so that Dispose
            // can stop it.
            if (!_ambienceStarted)
            {
                _ambienceStarted = true;
                _ambienceEventController = _soundManager.PostEvent("Ambience_StartAmbience");
            }
            
            // Every collected key is sent on each pass, including keys whose sum is zero.
            foreach (var kvp in _soundToPercent)
            {
                SetAudioRtpc(kvp.Key, kvp.Value);
            }
        }

        private void SetAudioRtpc(string key, float volume)
        {
            _soundManager.SetRTCPValue(key, volume);
        }
        
        public void Dispose()
        {
            _soundToPercent.Clear();
            
            // Stop is called only on a controller that is still active, and the reference is
            // dropped afterwards.
            if (_ambienceEventController != null && _ambienceEventController.IsActive)
            {
                _ambienceEventController.Stop();
                _ambienceEventController = null;
            }
        }
        
        // Needed so I don't have to copy paste the above for every new biome tnat gets added.
        private struct Theme
        {
            /// <summary>
            /// Holds prefixed keys: five terrain-type keys by type index, then four decoration
            /// keys.
            /// </summary>
            public string waterKey;
            public string aridKey;
            public string dryKey;
            public string temperateKey;
            public string wetKey;
            public string aridTreeKey;
            public string temperateTreeKey;
            public string mountainKey;
            public string lightKey;
        }

    }
}
