/*
 * Handles troop lookups and troop cost calculations over the adventure state's troop list, and
 * keeps an id dictionary beside that list. Add and Remove update both; Get reads through the
 * dictionary, while the team, commander and map entity queries scan the list. Add, Remove and Get
 * call ValidateTroopCache first, which rebuilds the dictionary when its count differs from the
 * list's, dropping duplicate ids from the list. Purchase and upgrade costs start from faction base
 * costs and scale only gold, by the recruitment pool multiplier adjusted for AI difficulty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate.Unit;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class CommonTroopFacade : ICommonTroopFacade
    {
        protected IAdventureState _adventureState;
        protected IFactionLookup _factionLookup;
        protected IAiAdventureDifficultySettings AiAdventureDifficultySettings;
        /// <summary>
        /// Mirrors the adventure state's troop list by id; the two are compared only by count.
        /// </summary>
        private Dictionary<int, ITroopState> _troopCache = new();
        
        public CommonTroopFacade(IAdventureState adventureState, IFactionLookup factionLookup, IAiAdventureDifficultySettings aiAdventureDifficultySettings)
        {
            _adventureState = adventureState;
            _factionLookup = factionLookup;
            AiAdventureDifficultySettings = aiAdventureDifficultySettings;
        }

        public IReadOnlyList<ITroopState> All => _adventureState.Troops;

        /// <summary>
        /// Validation runs first so the cache matches the list before the new entry. An id that is
        /// already cached makes Dictionary.Add throw after the list has already taken the troop.
        /// </summary>
        public void Add(ITroopState state)
        {
            ValidateTroopCache();
            _adventureState.Troops.Add(state);
            _troopCache.Add(state.Id, state);
        }

        /// <summary>
        /// An unknown id makes Get return null, so reading troop.Id throws.
        /// </summary>
        public void Remove(int id)
        {
            ValidateTroopCache();
            var troop = Get(id);
            _adventureState.Troops.Remove(troop);
            _troopCache.Remove(troop.Id);
        }

        public void Clear()
        {
            _adventureState.Troops.Clear();
            _troopCache.Clear();
        }

        /// <summary>
        /// Walks the list backwards so RemoveAt does not shift entries still to be visited; for a
        /// duplicated id the last occurrence stays and earlier ones are removed.
        /// </summary>
        private void ValidateTroopCache()
        {
            if (_troopCache.Count == _adventureState.Troops.Count) return;

            // Clear and refill it. This shouldn't happen, but if it does we have to assume the whole list is wrong.
            _troopCache.Clear();

            if (_adventureState.Troops.Count > 0)
            {
                for (var i = _adventureState.Troops.Count - 1; i >= 0; i--)
                {
                    var troop = _adventureState.Troops[i];
                    if (!_troopCache.ContainsKey(troop.Id))
                    {
                        _troopCache.Add(troop.Id, troop);
                    }
                    else
                    {
                        Debug.LogError($"Found duplicate troops in the adventure state! Trying to correct it. This indicates a bigger issue somewhere. Id:{troop.Id}");
                        _adventureState.Troops.RemoveAt(i);
                    }
                }
            }
        }

        public int Count => _adventureState.Troops.Count;

        public ITroopState Get(int id)
        {
            ValidateTroopCache();
            return _troopCache.TryGetValue(id, out var troop) ? troop : null;
        }

        public ITroopState[] GetForTeam(int teamId)
        {
            return _adventureState.Troops.Where(x => x.TeamId == teamId).ToArray();
        }

        /// <summary>
        /// Returns a lazy query, so it reflects the list when it is enumerated, not when it is
        /// called.
        /// </summary>
        public IEnumerable<ITroopState> GetForCommander(int commanderId)
        {
            return _adventureState.Troops.Where(x => x.ParentType == TroopParentType.Commander && x.ParentId == commanderId);
        }

        public IEnumerable<ITroopState> GetForMapEntity(int mapEntityId)
        {
            return _adventureState.Troops.Where(x => x.ParentType == TroopParentType.MapEntity && x.ParentId == mapEntityId);
        }

        protected IUnitDefinition GetUnitDefinition(int id)
        {
            return GetUnitDefinition(Get(id).Reference);
        }

        public IUnitDefinition GetUnitDefinition(TroopReference troopReference)
        {
            return _factionLookup.GetUnit(troopReference);
        }
        
        /// <summary>
        /// Orders troops by faction troop value, from cheapest to most expensive when used as a
        /// sort comparison.
        /// </summary>
        public int CompareByCost(ITroopState troop1, ITroopState troop2)
        {
            return _factionLookup.GetTroopValue(troop1.Reference).CompareTo(_factionLookup.GetTroopValue(troop2.Reference));
        }

        /// <summary>
        /// Sums the costs of all references, each at its own size.
        /// </summary>
        public Cost GetTotalPurchaseCost(TroopReference[] troopReferences, IRecruitmentPoolComponent recruitmentPool, ITeamState recruitingTeam)
        {
            Cost cost = new Cost();
            for (int i = 0; i < troopReferences.Length; i++)
            {
                cost.Append(GetTotalPurchaseCost(troopReferences[i], recruitmentPool, recruitingTeam));
            }

            return cost;
        }

        public Cost GetTotalPurchaseCost(TroopReference troopReference, IRecruitmentPoolComponent recruitmentPool, ITeamState recruitingTeam)
        {
            return GetTotalPurchaseCost(troopReference, recruitmentPool, recruitingTeam, troopReference.Size);
        }

        public Cost GetTotalPurchaseCost(TroopReference troopReference, IRecruitmentPoolComponent recruitmentPool, ITeamState recruitingTeam, int size)
        {
            // The pool multiplier, or 1 with no pool, is shifted by the AI difficulty multiplier
            // minus 1. Example: 1.2 and 1.1 give 1.3, so 150 gold becomes 195. Multipliers within
            // 0.001 of 1 skip scaling, and only the first gold entry is changed, rounded to an
            // int.
            var multiplier = recruitmentPool?.UnitCostMultiplier ?? 1.0f;
            if (recruitingTeam.IsAiPlayer())
                multiplier += AiAdventureDifficultySettings.GetTroopCostMultiplier(recruitingTeam.AiDifficulty) - 1.0f;

            var baseCost = _factionLookup.GetBaseTroopCost(troopReference, size);
            if (multiplier is < 0.999f or > 1.001f)
            {
                for (var i = 0; i < baseCost.CostEntries.Count; i++)
                {
                    if (baseCost.CostEntries[i].Type != ResourceType.Gold) continue;
                    var goldCost = baseCost.CostEntries[i].Amount;
                    baseCost.CostEntries[i] = new Cost.CostEntry(ResourceType.Gold, Mathf.RoundToInt(goldCost * multiplier));
                    break;
                }
            }

            return baseCost;
        }

        /// <summary>
        /// Prices the upgrade at the troop's current size.
        /// </summary>
        public Cost GetTotalUpgradeCost(TroopUpgradeType upgradeType, ITroopState troop, IRecruitmentPoolComponent recruitmentPool, ITeamState recruitingTeam)
        {
            return GetTotalUpgradeCost(upgradeType, troop, recruitmentPool, recruitingTeam, troop.Stats.Size);
        }
        
        /// <summary>
        /// Scales gold the same way as GetTotalPurchaseCost, applied to the upgrade base cost
        /// instead.
        /// </summary>
        public Cost GetTotalUpgradeCost(TroopUpgradeType upgradeType, ITroopState troop, IRecruitmentPoolComponent recruitmentPool, ITeamState recruitingTeam, int size)
        {
            var multiplier = recruitmentPool?.UnitCostMultiplier ?? 1.0f;
            if (recruitingTeam.IsAiPlayer())
                multiplier += AiAdventureDifficultySettings.GetTroopCostMultiplier(recruitingTeam.AiDifficulty) - 1.0f;

            var baseCost = _factionLookup.GetBaseTroopUpgradeCost(troop.Reference, size, upgradeType);
            if (multiplier is < 0.999f or > 1.001f)
            {
                for (var i = 0; i < baseCost.CostEntries.Count; i++)
                {
                    if (baseCost.CostEntries[i].Type != ResourceType.Gold) continue;
                    var goldCost = baseCost.CostEntries[i].Amount;
                    baseCost.CostEntries[i] = new Cost.CostEntry(ResourceType.Gold, Mathf.RoundToInt(goldCost * multiplier));
                    break;
                }
            }

            return baseCost;
        }
    }
}
