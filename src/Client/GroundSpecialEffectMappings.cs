/*
 * Asset mapping ground type keys to adventure and battle special effect types. Both lookups scan
 * the mapping list in order and use the first entry whose GroundTypes contains the key, so a key
 * listed in two entries resolves to the earlier one. A key that matches no entry logs a warning
 * and returns the fallback for that kind of effect, which is None by default.
 */
using SongsOfConquest;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Client
{
    [CreateAssetMenu(fileName = "AdventureGroundSpecialEffectMappings", menuName = "Commanders/Effects/AdventureGroundSpecialEffectMappings")]
    public class GroundSpecialEffectMappings : ScriptableObject, IGroundSpecialEffectMappings
    {
        [SerializeField] private List<Mapping> _mappings = new List<Mapping>();

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name _fallbackEffect when
        /// existing assets are loaded.
        /// </summary>
        [FormerlySerializedAs("_fallbackEffect")]
        [SerializeField] private AdventureSpecialEffectType _adventureFallbackEffect = AdventureSpecialEffectType.None;
        [SerializeField] private BattleSpecialEffectType _battleFallbackEffect = BattleSpecialEffectType.None;

        public AdventureSpecialEffectType GetAdventureEffect(string groundKey)
        {
            var mapping = _mappings.FirstOrDefault(x => {
                // List Contains compares strings exactly and case-sensitively, so "Grass" does not
                // match "grass".
                return x.GroundTypes.Contains(groundKey);
            });

            if (mapping != null) {
                return mapping.AdventureEffect;
            }

            Debug.LogWarning("Could not find a special effect for ground type:" + groundKey + ". Using fallback effect.");
            return _adventureFallbackEffect;
        }

        public BattleSpecialEffectType GetBattleEffect(string groundKey)
        {
            var mapping = _mappings.FirstOrDefault(x => {
                return x.GroundTypes.Contains(groundKey);
            });

            if (mapping != null) {
                return mapping.BattleEffect;
            }

            Debug.LogWarning("Could not find a special effect for ground type:" + groundKey + ". Using fallback effect.");
            return _battleFallbackEffect;
        }

        /// <summary>
        /// Each entry sets both effects for all of its ground types, and a new entry defaults to
        /// Normal rather than None.
        /// </summary>
        [System.Serializable]
        public class Mapping
        {
            /// <summary>
            /// Keeps adventure effect values saved under the old name Effect.
            /// </summary>
            [FormerlySerializedAs("Effect")]
            public AdventureSpecialEffectType AdventureEffect = AdventureSpecialEffectType.Normal;
            public BattleSpecialEffectType BattleEffect = BattleSpecialEffectType.Normal;
            public List<string> GroundTypes = new List<string>();
        }
    }
}
