/*
 * Maps a numeric faction index to one of six serialized sprite sets and returns either the whole
 * set or one sprite found by name. The asset is loaded from Resources on the first use of Instance
 * and cached in a static field. Both lookups convert the index with GetFactionTypeFromIndex and
 * pick the matching set. They wrap a result the asset already references in a precompleted Async,
 * so no loading happens at call time. Faction types with no matching case fall back to the neutral
 * set after logging a warning.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    
    [CreateAssetMenu(fileName = "FactionUIMapping", menuName = "FactionUIMapping")]
    public class FactionUIMapping : ScriptableObject
    {
        /// <summary>
        /// The fallback set for every faction type that has no case of its own.
        /// </summary>
        [SerializeField] private VisualFactionUISprites _neutralUISprites;
        [SerializeField] private VisualFactionUISprites _arleonUiSprites;
        [SerializeField] private VisualFactionUISprites _lothUiSprites;
        [SerializeField] private VisualFactionUISprites _baryaUiSprites;
        [SerializeField] private VisualFactionUISprites _ranaUiSprites;
        [SerializeField] private VisualFactionUISprites _vanirUiSprites;

        private static FactionUIMapping _instance;
        public static FactionUIMapping Instance
        {
            get
            {
                // If the asset is missing, Resources.Load returns null, so _instance stays null
                // and each later access tries to load it again.
                if (_instance == null)
                {
                    _instance = Resources.Load<FactionUIMapping>("Factions/FactionUIMapping");
                }
                return _instance;
            }
        }

        public Async<List<Sprite>> GetAllFactionSprites(int factionIndex)
        {
            var faction = factionIndex.GetFactionTypeFromIndex();
            switch (faction)
            {
                case FactionTypes.Neutral:
                    // The list given to MakePrecompleted is the asset's own serialized list.
                    return Async<List<Sprite>>.MakePrecompleted(_neutralUISprites.Sprites);
                case FactionTypes.Arleon:
                    return Async<List<Sprite>>.MakePrecompleted(_arleonUiSprites.Sprites);
                case FactionTypes.Loth:
                    return Async<List<Sprite>>.MakePrecompleted(_lothUiSprites.Sprites);
                case FactionTypes.Barya:
                    return Async<List<Sprite>>.MakePrecompleted(_baryaUiSprites.Sprites);
                case FactionTypes.Rana:
                    return Async<List<Sprite>>.MakePrecompleted(_ranaUiSprites.Sprites);
                case FactionTypes.Vanir:
                    return Async<List<Sprite>>.MakePrecompleted(_vanirUiSprites.Sprites);
                // RebelNeutral and RebelForest have no case here. They reach this branch and log a
                // warning before they get neutral sprites, unlike in GetFactionSprite.
                default:
                    Debug.LogWarning($"Could not find faction UI for Faction{faction}. Returning neutral ui sprites.");
                    return Async<List<Sprite>>.MakePrecompleted(_neutralUISprites.Sprites);
            }
        }

        public Async<Sprite> GetFactionSprite(int factionIndex, string name)
        {
            var faction = factionIndex.GetFactionTypeFromIndex();
            switch (faction)
            {
                case FactionTypes.Neutral:
                // These rebel types share the neutral set without a warning.
                case FactionTypes.RebelNeutral:
                case FactionTypes.RebelForest:
                    return Async<Sprite>.MakePrecompleted(_neutralUISprites.GetSprite(name));
                case FactionTypes.Arleon:
                    return Async<Sprite>.MakePrecompleted(_arleonUiSprites.GetSprite(name));
                case FactionTypes.Loth:
                    return Async<Sprite>.MakePrecompleted(_lothUiSprites.GetSprite(name));
                case FactionTypes.Barya:
                    return Async<Sprite>.MakePrecompleted(_baryaUiSprites.GetSprite(name));
                case FactionTypes.Rana:
                    return Async<Sprite>.MakePrecompleted(_ranaUiSprites.GetSprite(name));
                case FactionTypes.Vanir:
                    return Async<Sprite>.MakePrecompleted(_vanirUiSprites.GetSprite(name));
                default:
                    Debug.LogWarning($"Could not find faction UI for Faction{faction}. Returning neutral ui sprites.");
                    return Async<Sprite>.MakePrecompleted(_neutralUISprites.GetSprite(name));
            }
        }
    }

    [Serializable]
    public struct VisualFactionUISprites
    {
        [SerializeField] private List<Sprite> _sprites;
        public List<Sprite> Sprites => _sprites;

        public Sprite GetSprite(string name)
        {
            // Searches the list in order and returns the first sprite whose name matches exactly,
            // using ordinal, case-sensitive comparison.
            for (var i = 0; i < _sprites.Count; i++)
            {
                var sprite = _sprites[i];
                if (sprite == null)
                {
                    // Null slots are skipped, but a warning is logged on every lookup that passes
                    // them.
                    Debug.LogWarning("There is an empty entry in FactionUIMapping");
                    continue;
                }

                if (sprite.name == name)
                {
                    return sprite;
                }
            }

            // No match gives a null sprite, which the callers still wrap as a completed result.
            return null;
        }
    }
}
