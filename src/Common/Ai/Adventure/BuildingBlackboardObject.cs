/*
 * Holds one team's building plans on the AI blackboard: needed buildings per town or settlement
 * and level, building options picked for build sites, reserved build sites, and the highest amount
 * needed of each resource. Lookups scan their lists linearly and match by entity id, so duplicates
 * can be added and are simply found. Unity serializes the lists directly, while the resource needs
 * live in a dictionary that is copied to a list before serialization and rebuilt from it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure
{
    [Serializable]
    public class BuildingBlackboardObject : IBlackboardObject, ISerializationCallbackReceiver
    {
        /// <summary>
        /// The team whose plans these are; set once in the constructor.
        /// </summary>
        [SerializeField] private int _teamId;

        public int TeamId => _teamId;

        [SerializeField] private List<NeededBuilding> _neededBuildings = new List<NeededBuilding>();
        [SerializeField] private List<SelectedBuildingOption> _selectedBuildingOptions = new List<SelectedBuildingOption>();
        [SerializeField] private List<ReservedBuildSite> _reservedBuildSites = new List<ReservedBuildSite>();

        /// <summary>
        /// Starts with each listed resource at zero so AddNeed and GetNeed can index these keys
        /// directly; resource types not listed here are absent.
        /// </summary>
        private Dictionary<ResourceType, int> _needs = new Dictionary<ResourceType, int>
        {
            { ResourceType.Gold, default },
            { ResourceType.Stone, default },
            { ResourceType.Wood, default },
            { ResourceType.AncientAmber, default },
            { ResourceType.Glimmerweave, default },
            { ResourceType.CelestialOre, default },
        };

        /// <summary>
        /// Copy of _needs used only while Unity serializes; filled before serialization and emptied
        /// after deserialization.
        /// </summary>
        [SerializeField] private List<NeedEntry> _serializedNeeds = new List<NeedEntry>();

        public BuildingBlackboardObject(int teamId)
        {
            _teamId = teamId;
        }

        /// <summary>
        /// Matches on town or settlement id, blueprint id and exact level; another level of the
        /// same building does not count.
        /// </summary>
        public bool NeedsBuilding(IMapEntity townOrSettlement, ushort buildingBlueprintId, int level)
        {
            foreach (NeededBuilding neededBuilding in _neededBuildings)
            {
                if (neededBuilding.TownOrSettlementId == townOrSettlement.Id
                    && neededBuilding.BuildingBlueprintId == buildingBlueprintId
                    && neededBuilding.Level == level)
                {
                    return true;
                }
            }

            return false;
        }

        public void AddNeededBuilding(IMapEntity townOrSettlement, ushort buildingBlueprintId, int level)
        {
            _neededBuildings.Add(new NeededBuilding(townOrSettlement.Id, buildingBlueprintId, level));
        }

        /// <summary>
        /// Keeps the largest need seen per resource: AddNeed(Gold, 500) then AddNeed(Gold, 300)
        /// leaves 500. Values outside the enum are ignored.
        /// </summary>
        public void AddNeed(ResourceType resourceType, int need)
        {
            if (!Enum.IsDefined(typeof(ResourceType), resourceType))
            {
                return;
            }

            if (need > _needs[resourceType])
            {
                _needs[resourceType] = need;
            }
        }

        public int GetNeed(ResourceType resourceType)
        {
            // Throws KeyNotFoundException for a resource that is not a key in _needs.
            return _needs[resourceType];
        }

        /// <summary>
        /// Ignores the build site: any selected option for this town or settlement and blueprint
        /// matches.
        /// </summary>
        public bool HasSelectedBuildingOption(IMapEntity townOrSettlement, ushort buildingBlueprintId)
        {
            foreach (SelectedBuildingOption selectedBuildingOption in _selectedBuildingOptions)
            {
                if (selectedBuildingOption.TownOrSettlementId == townOrSettlement.Id
                    && selectedBuildingOption.BuildingBlueprintId == buildingBlueprintId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stricter than HasSelectedBuildingOption, since the build site must match too.
        /// </summary>
        public bool HasSelectedBuildingOptionOnBuildSite(IMapEntity townOrSettlement, IMapEntity buildSite, ushort buildingBlueprintId)
        {
            foreach (SelectedBuildingOption selectedBuildingOption in _selectedBuildingOptions)
            {
                if (selectedBuildingOption.TownOrSettlementId == townOrSettlement.Id
                    && selectedBuildingOption.BuildSiteId == buildSite.Id
                    && selectedBuildingOption.BuildingBlueprintId == buildingBlueprintId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// No duplicate check; adding the same option twice keeps both entries.
        /// </summary>
        public void AddSelectedBuildingOption(IMapEntity townOrSettlement, IMapEntity buildSite, ushort buildingBlueprintId)
        {
            _selectedBuildingOptions.Add(new SelectedBuildingOption(townOrSettlement.Id, buildSite.Id, buildingBlueprintId));
        }

        public void AddReservedBuildSite(IMapEntity townOrSettlement, IMapEntity buildSite)
        {
            _reservedBuildSites.Add(new ReservedBuildSite(townOrSettlement.Id, buildSite.Id));
        }

        /// <summary>
        /// Reservations are per town or settlement; the same site id under another town or
        /// settlement does not match.
        /// </summary>
        public bool HasReservedBuildSite(IMapEntity townOrSettlement, IMapEntity buildSite)
        {
            foreach (ReservedBuildSite reservedBuildSite in _reservedBuildSites)
            {
                if (reservedBuildSite.TownOrSettlementId == townOrSettlement.Id && reservedBuildSite.BuildSiteId == buildSite.Id)
                {
                    return true;
                }
            }

            return false;
        }

        public void OnBeforeSerialize()
        {
            // Dictionary doesn't serialize so use a list
            _serializedNeeds.Clear();

            // The list was cleared just before, so repeated serialization writes each resource
            // once.
            foreach (KeyValuePair<ResourceType, int> need in _needs)
            {
                _serializedNeeds.Add(new()
                {
                    Key = need.Key,
                    Value = need.Value
                });
            }
        }

        public void OnAfterDeserialize()
        {
            // Replaces the dictionary wholesale, so only resources present in the serialized list
            // exist afterwards; a repeated key in the list would make Add throw.
            _needs = new Dictionary<ResourceType, int>();

            foreach (var need in _serializedNeeds)
            {
                _needs.Add(need.Key, need.Value);
            }

            // Emptied because the list only carries data across serialization; _needs is the live
            // copy.
            _serializedNeeds.Clear();
        }

        /// <summary>
        /// Plain id records that Unity can serialize; entity references are reduced to their ids.
        /// </summary>
        [Serializable]
        private class NeededBuilding
        {
            public int TownOrSettlementId;
            public ushort BuildingBlueprintId;
            public int Level;

            public NeededBuilding(int townOrSettlementId, ushort buildingBlueprintId, int level)
            {
                TownOrSettlementId = townOrSettlementId;
                BuildingBlueprintId = buildingBlueprintId;
                Level = level;
            }
        }

        [Serializable]
        private class SelectedBuildingOption
        {
            public int TownOrSettlementId;
            public int BuildSiteId;
            public ushort BuildingBlueprintId;

            public SelectedBuildingOption(int townOrSettlementId, int buildSiteId, ushort buildingBlueprintId)
            {
                TownOrSettlementId = townOrSettlementId;
                BuildSiteId = buildSiteId;
                BuildingBlueprintId = buildingBlueprintId;
            }
        }

        [Serializable]
        private class ReservedBuildSite
        {
            public int TownOrSettlementId;
            public int BuildSiteId;

            public ReservedBuildSite(int townOrSettlementId, int buildSiteId)
            {
                TownOrSettlementId = townOrSettlementId;
                BuildSiteId = buildSiteId;
            }
        }
        
        /// <summary>
        /// One _needs entry in serializable form.
        /// </summary>
        [Serializable]
        private struct NeedEntry
        {
            public ResourceType Key;
            public int Value;
        }
    }
}
