/*
 * An asset holding one ConvertTownFactionDefinition per faction, which converts buildings between
 * factions through their shared ConvertTownBuildingType. Most lookups first find the definition
 * that contains a given entity, then read the wanted type from the definition for a faction index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Common.Adventure
{
    [CreateAssetMenu(fileName = "ConvertTownTable", menuName = "Commanders/ConvertTownTable")]
    public class ConvertTownTable : ScriptableObject, IConvertTownTable
    {
        [SerializeField]
        private List<ConvertTownFactionDefinition> _factionMappings = new List<ConvertTownFactionDefinition>();

        /// <summary>
        /// Two steps: find the building's type in its own faction's definition, then read that type
        /// from the new faction's definition. With the Human defaults, HumanForester gives
        /// SmallWoodGenerator1, which gives the new faction's entity for that type. Throws when no
        /// definition contains the current entity.
        /// </summary>
        public AdventureMapEntities Convert(AdventureMapEntities currentEntityType, int newFactionIndex)
        {
            ConvertTownFactionDefinition currentDef = FindMappingsForBuilding(currentEntityType);
            
            return GetFactionDefinition(newFactionIndex).GetMapEntity(currentDef.GetBuildingType(currentEntityType));
        }

        public AdventureMapEntities GetBuilding(int factionIndex, ConvertTownBuildingType buildingType)
        {
            return GetFactionDefinition(factionIndex).GetMapEntity(buildingType);
        }

        public ConvertTownBuildingType GetBuildingType(AdventureMapEntities entityType)
        {
            return FindMappingsForBuilding(entityType).GetBuildingType(entityType);
        }

        public int GetFactionIndex(AdventureMapEntities entityType)
        {
            var definition = FindMappingsForBuilding(entityType);
            // The faction index comes from the first definition that contains the entity.
            return definition?.Faction.GetFactionIndex() ?? -1;
        }

        /// <summary>
        /// Gives one pair per faction definition, in list order; a definition lacking the type
        /// makes GetMapEntity throw.
        /// </summary>
        public List<(int, AdventureMapEntities)> GetPossibleEntities(ConvertTownBuildingType buildingType)
        {
            List<(int, AdventureMapEntities)> list = new List<(int, AdventureMapEntities)>();
            foreach (var def in _factionMappings)
            {
                list.Add((def.Faction.GetFactionIndex(), def.GetMapEntity(buildingType)));
            }

            return list;
        }


        /// <summary>
        /// Definitions are searched in list order, so an entity listed under several factions, such
        /// as a shared build site, is found in the first one.
        /// </summary>
        private ConvertTownFactionDefinition FindMappingsForBuilding(AdventureMapEntities building)
        {
            foreach (ConvertTownFactionDefinition factionDefinition in _factionMappings)
            {
                if (factionDefinition.Contains(building))
                {
                    return factionDefinition;
                }
            }

            throw new InvalidOperationException($"Could not find convert faction mapping for building:{building}");
        }

        /// <summary>
        /// Gives null when no definition has the faction index.
        /// </summary>
        private ConvertTownFactionDefinition GetFactionDefinition(int factionIndex)
        {
            return _factionMappings.FirstOrDefault(x => x.Faction.GetFactionIndex() == factionIndex);
        }

        /// <summary>
        /// Gives the faction's two large research entities, LargeResearch1 first, then
        /// LargeResearch2.
        /// </summary>
        public IEnumerable<AdventureMapEntities> GetLargeResearchBuildings(int factionIndex)
        {
            return new []
            {
                GetFactionDefinition(factionIndex).GetMapEntity(ConvertTownBuildingType.LargeResearch1),
                GetFactionDefinition(factionIndex).GetMapEntity(ConvertTownBuildingType.LargeResearch2)
            };
        }

        /// <summary>
        /// Appends without checking for an existing definition of the same faction; the searches
        /// above then find the earlier one first.
        /// </summary>
        public void AddFactionInternal(ConvertTownFactionDefinition definition)
        {
            _factionMappings.Add(definition);
        }
    }
}
