/*
 * Answers queries about factions and their units from a faction manifest loaded once in the
 * constructor. It also loads per-faction and per-unit visual and audio assets on demand through
 * the data loader. Cost and value methods build on each other: GetBaseTroopCost scales a unit's
 * cost by troop size, the upgrade-cost helpers take per-resource differences of two such costs,
 * and GetTroopValue turns a cost into a single number used to rank troops. A cache mapping each
 * troop to the income buildings that produce it is built once at construction, and only when a map
 * entity manifest is supplied. Content-profile filtering comes from the client debug settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities;
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Unit;
using SongsOfConquest.Common.Research;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Faction
{
    public class FactionLookup : IFactionLookup
    {
        /// <summary>
        /// Pairs a building type with the lowest income level at which it yields a given troop;
        /// entries live in the production cache and are handed out by reference.
        /// </summary>
        public class UnitProducingBuilding
        {
            public AdventureMapEntities BuildingType;
            public int RequiredLevel;
        }
        
        private IDataLoader _dataLoader;
        private IClientSettings _clientSettings;

        private IMapEntityManifest _adventureMapEntityManifest;

        private IMenuIconFactory _menuIconFactory;
        private IResearchLookup _researchLookup;

        private FactionManifest _manifest;

        /// <summary>
        /// Filled only by BuildProductionBuildingsCache; each list holds at most one entry per
        /// building type.
        /// </summary>
        private Dictionary<TroopReference, List<UnitProducingBuilding>> _buildingsThatProduceUnits = new Dictionary<TroopReference, List<UnitProducingBuilding>>();

        /// <summary>
        /// Every ResourceType value, sorted by numeric value, so the upgrade-cost loop appends
        /// resources in a fixed order.
        /// </summary>
        private Economy.ResourceType[] _allResourceTypes;
        
        public FactionLookup(IDataLoader dataLoader, IClientSettings clientSettings, IMapEntityManifest adventureMapEntityManifest, IMenuIconFactory menuIconFactory)
        {
            _dataLoader = dataLoader;
            _clientSettings = clientSettings;
            _adventureMapEntityManifest = adventureMapEntityManifest;
            _menuIconFactory = menuIconFactory;
            
            // A missing manifest fails construction at once rather than on the first lookup.
            _manifest = _dataLoader.Load<FactionManifest>("Factions/Faction Manifest");
            if (_manifest == null)
            {
                throw new ArgumentNullException("Could not find faction manifest");
            }
            
            _allResourceTypes = Enum.GetValues(typeof(Economy.ResourceType)).Cast<Economy.ResourceType>().OrderBy(x => (int)x).ToArray();

            // Without a map entity manifest the production cache stays empty, and
            // GetBuildingsThatProduceUnit then returns empty lists.
            if (_adventureMapEntityManifest != null)
            {
                BuildProductionBuildingsCache();
            }
        }

        /// <summary>
        /// Walks every building blueprint that has an income generator and records, for each troop
        /// listed at any income level, which building yields it and from what level. When one
        /// building lists a troop at several levels, the lowest level is kept. Example: levels 3
        /// then 1 give RequiredLevel 1 whatever the order, since a later lower level overwrites an
        /// earlier higher one.
        /// </summary>
        private void BuildProductionBuildingsCache()
        {
            var allIncomeBuildings = _adventureMapEntityManifest.GetAllBlueprints().Where(x =>
                x.Category == MapEntityCategory.Building && x.HasComponentBlueprint<IncomeGeneratorComponent>());

            foreach (var incomeBuilding in allIncomeBuildings)
            {
                var buildingType = (AdventureMapEntities)incomeBuilding.Id;
                var blueprint = incomeBuilding.GetComponentBlueprint<IncomeGeneratorComponent>();
                var incomePerLevel = blueprint.IncomePerLevel;

                foreach (var level in incomePerLevel)
                {
                    if (level.Definition.Troops != null && level.Definition.Troops.Length > 0)
                    {
                        foreach (var troop in level.Definition.Troops)
                        {
                            // The key is rebuilt from faction, unit and upgrade type only, leaving
                            // out the troop size.
                            var reference = new TroopReference(troop.Reference.FactionIndex,
                                troop.Reference.UnitIndex,
                                troop.Reference.UpgradeType);

                            List<UnitProducingBuilding> list = null;

                            if (_buildingsThatProduceUnits.ContainsKey(reference))
                            {
                                list = _buildingsThatProduceUnits[reference];
                            }
                            else
                            {
                                list = new List<UnitProducingBuilding>();
                                _buildingsThatProduceUnits.Add(reference, list);
                            }

                            // Looks for an entry already made for this building in this troop's
                            // list, so levels of the same building collapse into one entry.
                            var foundBuilding = list.FirstOrDefault(x => x.BuildingType == buildingType);

                            if (foundBuilding == null)
                            {
                                list.Add(new UnitProducingBuilding()
                                {
                                    BuildingType = buildingType,
                                    RequiredLevel = level.Level
                                });
                            }
                            else if (foundBuilding.RequiredLevel > level.Level)
                            {
                                foundBuilding.RequiredLevel = level.Level;
                            }
                        }
                    }
                }
            }
        }

        public int FactionCount => _manifest.FactionCount;

        public int GetRandomFactionIndex()
        {
            // Unity's integer Random.Range excludes the upper bound, so the result lies in
            // 1..FactionCount-1 and index 0 is never picked.
            return UnityEngine.Random.Range(1, FactionCount);
        }

        public IFactionDefinition GetFaction(int factionIndex)
        {
            return _manifest.GetFactionByIndex(factionIndex);
        }

        public List<FactionTypes> GetPlayableFactions()
        {
            var list = new List<FactionTypes>();
            
            // Starts at index 1, matching the range used by GetRandomFactionIndex.
            for (int i = 1; i < FactionCount; i++)
            {
                var f = GetFaction(i);
                // A faction must be fully playable and also allowed by the current debug content
                // profile.
                if (f.FullyPlayable && _clientSettings.Debug.ContentProfile.IsIncludedInProfile(f.ContentProfile))
                {
                    list.Add((FactionTypes)i);
                }
            }

            return list;
        }
        
        public string GetBaseFactionNameKey(int factionIndex)
        {
            // Uses the FactionTypes enum name of the faction's Id as the key string.
            return ((FactionTypes) GetFaction(factionIndex).Id).ToString();
        }

        public IFactionDefinition GetFactionById(FactionTypes type)
        {
            return _manifest.GetFactionById((ushort)type);
        }

        public IVisualFactionDefinition GetFactionVisualDefinition(int factionIndex)
        {
            var factionDefinition = GetFaction(factionIndex);
            return GetFactionVisualDefinition(factionDefinition);
        }
        public IVisualFactionDefinition GetFactionVisualDefinition(IFactionDefinition faction)
        {
            // Loaded from the faction's VisualsPath on every call; nothing is cached here.
            var visualFactionDefinition = _dataLoader.Load<VisualFactionDefinition>(faction.VisualsPath);
            if (visualFactionDefinition == null)
            {
                throw new ArgumentNullException("Unable to load visuals for faction  (" +
                                                faction.FactionIndex + ")");
            }

            return visualFactionDefinition;
        }

        public int GetUnitCount(int factionIndex)
        {
            var faction = _manifest.GetFactionByIndex(factionIndex);
            // GetFactionByIndex returns null for an index out of range, so an unknown faction
            // counts as having no units.
            return faction != null ? faction.UnitCount : 0;
        }

        /// <summary>
        /// Collects indexes of units whose Vanilla variant is not hostile and picks one of them at
        /// random through the GetRandom extension.
        /// </summary>
        public int GetRandomUnitIndex(int factionIndex)
        {
            var faction = GetFaction(factionIndex);
            var possibleIndexes = new List<int>();
            for (int i = 0; i < faction.UnitCount; i++)
            {
                if (!faction.GetUnit(i).Vanilla.Usage.IsHostile())
                {
                    possibleIndexes.Add(i);
                }
            }

            possibleIndexes.GetRandom(out var index);
            
            return index;
        }

        public IUnitDefinition GetUnit(TroopReference troopReference)
        {
            return GetUnit(troopReference, out _);
        }
        public IUnitDefinition GetUnit(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
        {
            return _manifest.GetFactionByIndex(factionIndex)?.GetUnitByIndex(unitIndex, upgradeType, out _);
        }

        public IUnitDefinition GetUnit(TroopReference troopReference, out bool isFallback)
        {
            return GetUnit(troopReference.FactionIndex, troopReference.UnitIndex, troopReference.UpgradeType, out isFallback);
        }
        public IUnitDefinition GetUnit(int factionIndex, int unitIndex, TroopUpgradeType upgradeType, out bool isFallback)
        {
            // Set before the early return, so an unknown faction yields null with isFallback
            // false.
            isFallback = false;
            
            if (_manifest.GetFactionByIndex(factionIndex) == null)
            {
                return null;
            }
            
            // The flag is set by the faction's GetUnitByIndex.
            return _manifest.GetFactionByIndex(factionIndex)?.GetUnitByIndex(unitIndex, upgradeType, out isFallback);
        }

        public IVisualUnitDefinition GetUnitVisualDefinition(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
        {
            IUnitDefinition unitDefinition = GetUnit(factionIndex, unitIndex, upgradeType);
            
            if (unitDefinition == null)
            {
                // The lookup returns null for an unknown faction or unit; this overload turns that
                // into an exception naming all three parts of the reference.
                throw new MissingReferenceException($"Could not find a unit definition for faction {factionIndex}, unit {unitIndex}, with upgrade type {upgradeType}");
            }
            
            return GetUnitVisualDefinition(unitDefinition);
        }
        public IVisualUnitDefinition GetUnitVisualDefinition(TroopReference r)
        {
            return GetUnitVisualDefinition(r.FactionIndex, r.UnitIndex, r.UpgradeType);
        }

        public IVisualUnitDefinition GetUnitVisualDefinition(IUnitDefinition unit)
        {
            // Like the faction visuals, loaded on each call and failing with an exception when
            // nothing is found at VisualsPath.
            var visualUnitDefinition = _dataLoader.Load<VisualUnitDefinition>(unit.VisualsPath);
            if (visualUnitDefinition == null)
            {
                throw new ArgumentNullException("Unable to load visuals for unit (" +
                                                unit.FactionIndex + "/" + unit.UnitIndex + ") at path: " + unit.VisualsPath);
            }

            return visualUnitDefinition;
        }

        public IAudioUnitDefinition GetUnitAudioDefinition(int factionIndex, int unitIndex, TroopUpgradeType upgradeType)
        {
            IUnitDefinition unitDefinition = GetUnit(factionIndex, unitIndex, upgradeType);
            
            return GetUnitAudioDefinition(unitDefinition);
        }
        public IAudioUnitDefinition GetUnitAudioDefinition(TroopReference r)
        {
            return GetUnitAudioDefinition(r.FactionIndex, r.UnitIndex, r.UpgradeType);
        }

        public IAudioUnitDefinition GetUnitAudioDefinition(IUnitDefinition unit)
        {
            // Loads from the unit's AudioPath and throws when nothing is found there.
            var audioUnitDefinition = _dataLoader.Load<AudioUnitDefinition>(unit.AudioPath);
            if (audioUnitDefinition == null)
            {
                throw new ArgumentNullException("Unable to load audio for unit (" +
                                                unit.FactionIndex + "/" + unit.UnitIndex + ") at path: " + unit.AudioPath);
            }

            return audioUnitDefinition;
        }

        public List<IUnitDefinition> GetHostileUnits(int factionIndex)
        {
            // Only Vanilla definitions are checked; a unit must be hostile and allowed by the
            // content profile, and the result is sorted by UnitIndex.
            return Enumerable.Range(0, GetUnitCount(factionIndex)).Select(i => GetUnit(factionIndex, i, TroopUpgradeType.Vanilla))
                .Where(x => x.Usage.IsHostile() && _clientSettings.Debug.ContentProfile.IsIncludedInProfile(x.ContentProfile)).OrderBy(x => x.UnitIndex).ToList();
        }
        public List<IUnitDefinition> GetAllUnits(int factionIndex)
        {
            return Enumerable.Range(0, GetUnitCount(factionIndex)).Select(i => GetUnit(factionIndex, i, TroopUpgradeType.Vanilla))
                .Where(x => _clientSettings.Debug.ContentProfile.IsIncludedInProfile(x.ContentProfile)).OrderBy(x => x.UnitIndex).ToList();
        }
        /// <summary>
        /// Builds Vanilla references for every unit index, then keeps units that are purchasable
        /// and allowed by the content profile, in index order.
        /// </summary>
        public TroopReference[] GetPurchasableUnitsAsReferences(int factionIndex)
        {
            return Enumerable.Range(0, GetUnitCount(factionIndex)).Select(unitIndex => new TroopReference(factionIndex, unitIndex, TroopUpgradeType.Vanilla)).Where(x =>
            {
                var unit = GetUnit(x);
                return unit.Usage.IsPurchasable() && _clientSettings.Debug.ContentProfile.IsIncludedInProfile(unit.ContentProfile);
            }).ToArray();
        }
        public TroopDetails GetTroopDetails(TroopReference r, int bacteriaAlteredMaxTroopSize)
        {
            return GetTroopDetails(r.FactionIndex, r.UnitIndex, r.Size, r.UpgradeType, bacteriaAlteredMaxTroopSize);
        }
        public TroopDetails GetTroopDetails(TroopReference r, int size, int bacteriaAlteredMaxTroopSize)
        {
            return GetTroopDetails(r.FactionIndex, r.UnitIndex, size, r.UpgradeType, bacteriaAlteredMaxTroopSize);
        }
        /// <summary>
        /// Fills tooltip data from the unit definition. The stored Reference carries the size
        /// passed in, not one taken from any reference, and the bacteria-altered max size is stored
        /// as given.
        /// </summary>
        public TroopDetails GetTroopDetails(int factionIndex, int unitIndex, int size, TroopUpgradeType upgradeType, int bacteriaAlteredMaxTroopSize)
        {
            var unit = GetUnit(factionIndex, unitIndex, upgradeType);

            var tooltip = new TroopDetails();

            tooltip.Description.NameKey = unit.NameKey;
            tooltip.Description.DescriptionKey = unit.DescriptionKey;
            tooltip.Description.Icon = _menuIconFactory.GetTroopIcon();
            tooltip.Description.Amount = size;

            tooltip.Stats = unit.Stats;
            tooltip.Reference = new TroopReference(factionIndex, unitIndex, size, upgradeType);
            tooltip.BacteriaAlteredMaxTroopSize = bacteriaAlteredMaxTroopSize;
            return tooltip;
        }

        /// <summary>
        /// Sums the essences of each troop's unit definition by essence type, with no scaling by
        /// troop size. Example: troop A gives (X,2), troop B gives (X,3) and (Y,1), so the result
        /// is X=5, Y=1. An empty array gives an empty dictionary.
        /// </summary>
        public Dictionary<EssenceType, int> GetEssencesForTroops(TroopReference[] troops)
        {
            var totalEssenceObjectiveAmounts = new Dictionary<EssenceType, int>();
            foreach (var t in troops)
            {
                var unit = GetUnit(t.FactionIndex, t.UnitIndex, t.UpgradeType);
                foreach ((EssenceType essenceType, int essenceAmount) tuple in unit.Stats.Essences.GetAllEssences())
                {
                    if (!totalEssenceObjectiveAmounts.ContainsKey(tuple.essenceType))
                    {
                        totalEssenceObjectiveAmounts.Add(tuple.essenceType, 0);
                    }

                    totalEssenceObjectiveAmounts[tuple.essenceType] += tuple.essenceAmount;
                }
            }

            return totalEssenceObjectiveAmounts;
        }

        public TroopReference GetBallistaTroopForFaction(int factionIndex)
        {
            var faction = GetFaction(factionIndex);
            return faction.BallistaReference;
        }

        public Cost GetBaseTroopCost(TroopReference troopReference)
        {
            return GetBaseTroopCost(troopReference, troopReference.Size);
        }
        public Cost GetBaseTroopCost(TroopReference troopReference, int size)
        {
            // Multiply is applied to the result of Copy(), not to the unit definition's Cost
            // itself.
            var cost = GetUnit(troopReference).Cost.Copy();
            cost.Multiply(size);

            return cost;
        }

        public Cost GetBaseTroopUpgradeCostInPool(TroopReference troopReference, TroopUpgradeType toUpgradeType)
        {
            return GetBaseTroopUpgradeCost(troopReference, troopReference.Size, toUpgradeType, true);
        }
        
        public Cost GetBaseTroopUpgradeCost(TroopReference troopReference, TroopUpgradeType toUpgradeType)
        {
            return GetBaseTroopUpgradeCost(troopReference, troopReference.Size, toUpgradeType);
        }
        public Cost GetBaseTroopUpgradeCost(TroopReference troopReference, int size, TroopUpgradeType toUpgradeType)
        {
            return GetBaseTroopUpgradeCost(troopReference, size, toUpgradeType, false);
        }
        
        /// <summary>
        /// Works out the cost of changing a troop of the given size from its current upgrade type
        /// to another as per-resource differences between the two full troop costs. Gold
        /// differences are scaled by 1.5, or by 0.5 when upgrading within the pool, and are rounded
        /// up. In the pool case every non-gold resource is left out. Example: size 10, gold 20
        /// versus 30 per unit gives 200 versus 300, a delta of 100, so 150 gold normally and 50 in
        /// the pool. A cheaper target gives a negative delta.
        /// </summary>
        private Cost GetBaseTroopUpgradeCost(TroopReference troopReference, int size, TroopUpgradeType toUpgradeType, bool isUpgradeWithinPool)
        {
            var cost = new Cost();
            var multiplierPerResource = isUpgradeWithinPool ? 0.5f : 1.5f;

            // Both costs are computed with the size argument rather than the reference's own Size.
            var costOfOriginTroop = GetBaseTroopCost(new TroopReference(troopReference.FactionIndex, troopReference.UnitIndex, size, troopReference.UpgradeType));
            var costOfDesiredTroop = GetBaseTroopCost(new TroopReference(troopReference.FactionIndex, troopReference.UnitIndex, size, toUpgradeType));

            for (var i = 0; i < _allResourceTypes.Length; i++)
            {
                var resourceType = _allResourceTypes[i];
                var costOfOriginTroopForResource = costOfOriginTroop.GetAmount(resourceType);
                var costOfDesiredTroopForResource = costOfDesiredTroop.GetAmount(resourceType);

                // This skip comes after the amounts are read, so in the pool case only gold
                // reaches the cost.
                if (isUpgradeWithinPool && resourceType != Economy.ResourceType.Gold)
                {
                    continue;
                }
                
                var deltaCostForResource = costOfDesiredTroopForResource - costOfOriginTroopForResource;
                
                // A non-gold delta is appended unscaled, and may be zero or negative.
                cost.Append(resourceType, resourceType == Economy.ResourceType.Gold ? Mathf.CeilToInt((deltaCostForResource) * multiplierPerResource) : 
                    Mathf.CeilToInt(deltaCostForResource));
            }
            
            return cost;
        }
        
        public int GetTroopValue(TroopReference troopReference)
        {
            return GetTroopValue(troopReference, troopReference.Size);
        }
        public int GetTroopValue(TroopReference troopReference, int size)
        {
            // Random references are worth 0; otherwise the size-scaled base cost is reduced by
            // GetNormalizedValue and rounded to an int.
            return troopReference.IsRandom ? 0 : Mathf.RoundToInt((float)GetBaseTroopCost(troopReference, size).GetNormalizedValue());
        }

        public List<UnitProducingBuilding> GetBuildingsThatProduceUnit(TroopReference reference)
        {
            var list = new List<UnitProducingBuilding>();

            // The cached list itself is returned, so changes the caller makes to it alter the
            // cache.
            if (_buildingsThatProduceUnits.TryGetValue(reference, out var result))
            {
                return result;
            }

            return list;
        }

        /// <summary>
        /// SingleStacks ranks each reference on its own by GetTroopValue. CombinedStacks first
        /// groups references that compare equal and sums their sizes into one reference per group,
        /// so two stacks of 5 are valued as one stack of 10.
        /// </summary>
        public TroopReference GetMostValuableTroop(IEnumerable<TroopReference> list, ValuableTroopMethod method = ValuableTroopMethod.SingleStacks)
        {
            try
            {
                switch (method)
                {
                    case ValuableTroopMethod.SingleStacks:
                    {
                        // First() throws on an empty sequence; that exception is caught below like
                        // any other.
                        return list.OrderByDescending(GetTroopValue).First();
                     }

                    case ValuableTroopMethod.CombinedStacks:
                    {
                        return list
                            .GroupBy(x => x)
                            .Select(t => new TroopReference(t.First(), t.Sum(x => x.Size)))
                            .OrderByDescending(GetTroopValue).First();
                    }
                    
                    default: throw new NotImplementedException($"Missing implementation for {method} method");
                }    
            }
            catch (Exception e)
            {
                // Every failure, including an empty list or an unhandled method, is logged here
                // and falls through to the fixed reference returned below.
                Debug.LogError($"Failed to get the most valuable troop! Exception:{e.Message}. Will return a militia and things might not work as intended after this.");
            }
            
            return new TroopReference(1, 1, 0);
        }
    }
}
