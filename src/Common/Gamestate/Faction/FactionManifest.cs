/*
 * A Unity asset holding the ordered list of faction definitions, where a faction's index is its
 * position in that list. Lookups by index or by Id write that position back into the definition
 * they return. The manifest also shapes the generated faction enum, stripping "Definition" from
 * names and adding two extra constants. FactionNemesis maps a faction type to its opposing
 * faction.
 */
using System;
using SongsOfConquest.Common.Utilities;
using SongsOfConquest.Tools;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Faction
{
    [CreateAssetMenu(fileName = "FactionManifest", menuName = "Commanders/Faction Manifest", order = 0)]
    public class FactionManifest : AbstractManifest<FactionDefinition>
    {
        public int FactionCount => _objects.Count;
        
        protected override bool StartIdGenerationAtZero => true;

        /// <summary>
        /// Returns null with a warning for an empty list or an index out of range; FactionLookup
        /// depends on this null.
        /// </summary>
        public FactionDefinition GetFactionByIndex(int index)
        {
            if (_objects.Count == 0 || index < 0 || index >= FactionCount)
            {
                Debug.LogWarning($"Could not find faction with index:{index}");
                return null;
            }

            var result = _objects[index];
            // Written on each lookup, so a definition reports its index only once it has been
            // fetched through this manifest.
            result._factionIndex = index;
            return result;
        }
        
        /// <summary>
        /// A linear search by Id that throws when no faction matches, unlike the index lookup,
        /// which returns null.
        /// </summary>
        public FactionDefinition GetFactionById(ushort id)
        {
            for (int i = 0; i < _objects.Count; i++)
            {
                var faction = _objects[i];
                if (faction.Id == id)
                {
                    faction._factionIndex = i;
                    return faction;
                }
            }

            throw new Exception($"Faction with Id {id} not found");
        }

        protected override string StripNameForEnum(string name)
        {
            return name.Replace("Definition", string.Empty).Trim();
        }

        protected override void AddCustomEnumValues(IndexEnumGenerator classGenerator)
        {
            base.AddCustomEnumValues(classGenerator);
            
            // Adds fixed constants next to the generated faction members.
            classGenerator.AddPublicConstantMember("Random", 99);
            classGenerator.AddPublicConstantMember("None", 100);
        }

        public void AddFactionInternally(FactionDefinition newFaction)
        {
            _objects.Add(newFaction);
        }

    }
    
    public static class FactionNemesis
    {
        public static FactionTypes GetNemesisOf(FactionTypes type)
        {
            // Castle and Town both map to Dungeon, Dungeon maps to Town, and Order and Chaos map
            // to each other; any other type throws.
            switch (type)
            {
                case FactionTypes.Castle: return FactionTypes.Dungeon;
                case FactionTypes.Dungeon: return FactionTypes.Town;
                case FactionTypes.Town: return FactionTypes.Dungeon;
                case FactionTypes.Order: return FactionTypes.Chaos;
                case FactionTypes.Chaos: return FactionTypes.Order;
                
                default: throw new NotImplementedException(
                    $"Missing implementation for faction: {type}");
            }
        }

        public static int GetNemesisOf(int factionIndex)
        {
            // Treats the index as a FactionTypes value directly.
            return (int)GetNemesisOf((FactionTypes)factionIndex);
        }
    }
}
