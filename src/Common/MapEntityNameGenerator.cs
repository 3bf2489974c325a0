/*
 * Hands out localized names for towns and settlements from per-faction pools. Each pool is loaded
 * from the localization handler, shuffled and then used up one name at a time. GetNameOf builds a
 * pool key from the entity's faction and category, fills or refills that key's queue, and dequeues
 * from it. Entities with no pool, and empty pools, get the entity's own NameKey.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Entities.Adventure;
using Random = UnityEngine.Random;

namespace SongsOfConquest.Common
{
    public class MapEntityNameGenerator : IMapEntityNameGenerator, IDisposable
    {
        private readonly ILocalizationHandler _localizationHandler;
        /// <summary>
        /// Maps a pool key such as "Blank/TownName" to the names not yet handed out.
        /// </summary>
        private Dictionary<string, Queue<string>> _names = new ();

        public MapEntityNameGenerator(ILocalizationHandler localizationHandler)
        {
            _localizationHandler = localizationHandler;
        }

        private string GetKey(IMapEntity entity)
        {
            // Returns null for any category other than Town, and for settlement types other than
            // Small and Large, which sends GetNameOf to the default name.
            return entity.Category switch
            {
                MapEntityCategory.Town => "TownName",
                MapEntityCategory.Settlement => entity.GetComponent<ISettlementComponent>().Type switch
                {
                    SettlementType.Small => "SmallSettlementName",
                    SettlementType.Large => "LargeSettlementName",

                    _ => null,
                },

                _ => null,
            };
        }

        private string GetDefaultName(IMapEntity entity)
        {
            return entity.NameKey;
        }

        public string GetNameOf(IMapEntity entity)
        {
            var faction = FactionTypes.Blank;
            if (entity.TryGetComponent<IFactionComponent>(out var factionComponent))
            {
                faction = factionComponent.Faction.GetAsType();
            }

            var key = GetKey(entity);

            if (string.IsNullOrEmpty(key))
            {
                return GetDefaultName(entity);
            }

            key = $"{faction}/{key}";

            if (!_names.ContainsKey(key))
            {
                _names.Add(key, ListNamesForFaction(key));
            }

            // Once a pool runs dry it is reloaded and reshuffled, so names repeat after all of
            // them have been used.
            if (_names[key].Count == 0)
            {
                _names[key] = ListNamesForFaction(key);
            }

            var queue = _names[key];

            // When the localization holds no names for the key, the refilled queue is still empty.
            // Every call then lists again and returns NameKey.
            return queue.Count > 0 ? queue.Dequeue() : GetDefaultName(entity);
        }

        private Queue<string> ListNamesForFaction(string key)
        {
            var result = new List<string>();
            
            // Reads key/1, key/2 and so on until the first missing index, so a name after a gap in
            // the numbering is never read.
            for (var i = 1; ; ++i)
            {
                var compiledKey = $"{key}/{i}";
                if (!_localizationHandler.HasKey(compiledKey))
                {
                    break;
                }

                result.Add(_localizationHandler.GetText(compiledKey));
            }

            // Reseeds Unity's global random state before shuffling, which also affects any other
            // code drawing from UnityEngine.Random.
            Random.InitState((int)Time.realtimeSinceStartup * 1000);
            result.Shuffle();

            return new Queue<string>(result);
        }

        public void Dispose()
        {
            foreach (var queue in _names)
            {
                queue.Value.Clear();
            }

            _names.Clear();
        }
    }
    
}
