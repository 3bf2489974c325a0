using System;
using System.Collections.Generic;

namespace SongsOfConquest
{
    public static class FactionTypesExtensions
    {
        /// <summary>
        /// The playable factions, in index order. Neutral, the choices that are not a faction yet
        /// (Randomize, Multi, Blank) and the other faction ids are not specific factions.
        /// </summary>
        private static readonly FactionTypes[] _specificFactions =
        {
            FactionTypes.Arleon,
            FactionTypes.Loth,
            FactionTypes.Barya,
            FactionTypes.Rana,
            FactionTypes.Vanir,
        };

        private static readonly Random _random = new Random();

        /// <summary>
        /// The faction index teams and faction definitions use for this faction.
        /// </summary>
        public static int GetFactionIndex(this FactionTypes faction)
        {
            return (int)faction;
        }

        public static bool IsSpecificFaction(this FactionTypes faction)
        {
            return Array.IndexOf(_specificFactions, faction) >= 0;
        }

        public static IEnumerable<FactionTypes> GetSpecificFactions()
        {
            return (FactionTypes[])_specificFactions.Clone();
        }

        /// <summary>
        /// One of the specific factions the faction manifest holds (as the faction lookup reads it),
        /// each equally likely.
        /// </summary>
        public static FactionTypes GetRandomSpecificFaction()
        {
            var count = UnityEngine.Resources.Load<Common.Gamestate.Faction.FactionManifest>("Factions/Faction Manifest").FactionCount;
            var held = Array.FindAll(_specificFactions, faction => (int)faction < count);
            lock (_random)
            {
                return held[_random.Next(held.Length)];
            }
        }

        /// <summary>
        /// The faction a faction index stands for; the inverse of GetFactionIndex.
        /// </summary>
        public static FactionTypes GetFactionTypeFromIndex(this int factionIndex)
        {
            return (FactionTypes)factionIndex;
        }
    }
}
