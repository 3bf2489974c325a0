/*
 * Manages the commander list held in the adventure state and keeps the dynamic id caches, which
 * map tiles to commander ids, in step with it. Add, Remove, UpdatePosition and
 * SetCommanderInternalState change commander data and then update all caches, while Clear empties
 * the list and resets the caches if the application is playing. Tile queries read one team's cache
 * and resolve overlapping commanders through a fixed tie-break. Other members derive values from
 * the same state: army and essence totals from troops whose ParentId matches, threat factors from
 * stats and skills, and revival rounds and costs from config values and a dead-turn counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.GameConfig;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Map.Cache;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    public class CommonCommanderFacade : ICommonCommanderFacade
    {
        /// <summary>
        /// Shared game state: commanders, troops, teams and partnerships are all read from and
        /// written to its lists.
        /// </summary>
        protected IAdventureState _adventureState;
        /// <summary>
        /// Source of the dynamic id caches; their contents must mirror commander positions and
        /// internal states for tile lookups to be correct.
        /// </summary>
        private ICacheManager _cacheManager;
        private DiContainer _container;
        private IFactionLookup _factionLookup;

        protected IFactionLookup FactionLookup { get => _factionLookup; }

        /// <summary>
        /// Resolves a commander's Reference to its definition for GetDefinition and GetName.
        /// </summary>
        protected readonly IWielderLookup _wielderLookup;
        /// <summary>
        /// Supplies revival costs, the revival round count and the global experience multiplier.
        /// </summary>
        protected IGameConfig _config;
        private readonly IThreatLevelUtility _threatLevelUtility;

        public CommonCommanderFacade(IAdventureState adventureState, ICacheManager cacheManager, IFactionLookup factionLookup, IWielderLookup wielderLookup, DiContainer container,
            IGameConfig config,
            IThreatLevelUtility threatLevelUtility)
        {
            // Every dependency except the threat-level utility is required; passing null for one
            // throws ArgumentNullException.
            _adventureState = adventureState ?? throw new ArgumentNullException(nameof(adventureState));
            _cacheManager = cacheManager ?? throw new ArgumentNullException(nameof(cacheManager));
            _factionLookup = factionLookup ?? throw new ArgumentNullException(nameof(factionLookup));
            _wielderLookup = wielderLookup ?? throw new ArgumentNullException(nameof(wielderLookup));
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _threatLevelUtility = threatLevelUtility;
        }


        /// <summary>
        /// The id must belong to an existing commander; otherwise GetDefinition returns null and
        /// reading UniqueName throws.
        /// </summary>
        public string GetName(int id)
        {
            return GetDefinition(id).UniqueName;
        }

        public IEnumerable<ICommanderState> All
        {
            get { return _adventureState.Commanders; }
        }

        /// <summary>
        /// Appends to the state list and registers the commander's current position in every
        /// dynamic id cache, so tile lookups for any team can find it straight away.
        /// </summary>
        public void Add(ICommanderState state)
        {
            _adventureState.Commanders.Add(state);
            foreach (var cache in _cacheManager.AllDynamicIdCaches)
            {
                cache.Add(state.Id, state.Position.ToInt2());
            }
        }

        /// <summary>
        /// Removes the commander from the list and drops its id from every cache; the id must
        /// exist, since the found item's Id is read.
        /// </summary>
        public void Remove(int id)
        {
            var item = Get(id);
            _adventureState.Commanders.Remove(item);

            foreach (var cache in _cacheManager.AllDynamicIdCaches)
            {
                cache.Remove(item.Id);
            }
        }

        /// <summary>
        /// Empties the list, then resets all caches with cleanSlate true; outside play mode the
        /// reset is skipped, as ResetDynamicMapCaches returns early.
        /// </summary>
        public void Clear()
        {
            _adventureState.Commanders.Clear();
            ResetDynamicMapCaches(cleanSlate: true);
        }

        public int Count
        {
            get { return _adventureState.Commanders.Count; }
        }

        /// <summary>
        /// Linear scan of the commander list returning the first matching id, or null when none
        /// matches; many members call this, so each lookup costs O(n).
        /// </summary>
        public virtual ICommanderState Get(int id)
        {
            for (int i = 0; i < _adventureState.Commanders.Count; i++)
            {
                ICommanderState commander = _adventureState.Commanders[i];
                if (commander.Id == id)
                {
                    return commander;
                }
            }

            return null;
        }

        /// <summary>
        /// By default this skips dead commanders and commanders whose GetIsEmpty is true; the flags
        /// widen the filter. Without includeStored, commanders stored in a building are skipped too.
        /// </summary>
        public ICommanderState[] GetForTeam(int teamId, bool includeDead = false, bool includeEmpty = false, bool includeStored = true)
        {
            return _adventureState.Commanders
                .Where(x => (x.IsAlive || includeDead) && x.TeamId == teamId && (includeEmpty || !x.GetIsEmpty()) && (includeStored || !x.IsStoredInBuilding()))
                .ToArray();
        }

        /// <summary>
        /// Finds the first partnership containing the team (First throws InvalidOperationException
        /// if none does) and concatenates GetForTeam results for every team in it, the given one
        /// included; stored commanders are always included and the result is evaluated lazily.
        /// </summary>
        public IEnumerable<ICommanderState> GetForPartnership(int teamId, bool includeDead = false, bool includeEmpty = false)
        {
            return _adventureState.Partnerships
                .First(p => p.TeamsInPartnership.Contains(teamId)).TeamsInPartnership.SelectMany(t => GetForTeam(t, includeDead, includeEmpty));
        }

        /// <summary>
        /// Picks one of two commanders listed at the same tile: one whose Position equals the tile
        /// wins, first checked before second; otherwise an empty commander beats a non-empty one;
        /// then the one sharing the tile's x or y scores higher; last, the lower Id wins, and equal
        /// Ids return second. Example: tile (5,5), first at (5,6) and second at (4,4), both
        /// non-empty, score 1 and 0, so first is returned.
        /// </summary>
        private ICommanderState GetBestCommanderAtPoint(ICommanderState first, ICommanderState second, Vector2Int tilePosition)
        {
            if (tilePosition == first.Position)
            {
                return first;
            }

            if (tilePosition == second.Position)
            {
                return second;
            }

            bool firstIsEmpty = first.GetIsEmpty();
            bool secondIsEmpty = second.GetIsEmpty();
            if (firstIsEmpty && !secondIsEmpty)
            {
                return first;
            }

            if (!firstIsEmpty && secondIsEmpty)
            {
                return second;
            }

            // Neither commander stands on the tile at this point, so each score is 0 or 1.
            int firstScore = tilePosition.x == first.Position.x ? 1 : 0;
            firstScore += tilePosition.y == first.Position.y ? 1 : 0;
            int secondScore = tilePosition.x == second.Position.x ? 1 : 0;
            secondScore += tilePosition.y == second.Position.y ? 1 : 0;

            if (firstScore > secondScore)
            {
                return first;
            }

            if (firstScore < secondScore)
            {
                return second;
            }

            if (first.Id >= second.Id)
            {
                return second;
            }
            else
            {
                return first;
            }
        }

        /// <summary>
        /// Reads the team's cache at the tile, skips ids with no commander, dead ones and hidden
        /// ones, and folds the rest pairwise through GetBestCommanderAtPoint, keeping the current
        /// winner as first; returns null if nothing qualifies. When two candidates both stand
        /// exactly on the tile, the one the cache lists earlier wins.
        /// </summary>
        public ICommanderState GetAtPoint(int teamId, Vector2Int tilePosition)
        {
            var dynamicIdCache = _cacheManager.GetDynamicIdCache(teamId);
            DynamicIdCacheResult[] results = dynamicIdCache.GetAt(tilePosition.ToInt2());
            ICommanderState commander = null;
            foreach (var result in results)
            {
                ICommanderState candidate = Get(result.id);
                if (candidate == null)
                {
                    continue;
                }

                if (!candidate.IsAlive)
                {
                    continue;
                }

                if (candidate.InternalState == CommanderInternalState.Hidden)
                {
                    continue;
                }

                if (commander != null)
                {
                    commander = GetBestCommanderAtPoint(commander, candidate, tilePosition);
                }
                else
                {
                    commander = candidate;
                }
            }

            return commander;
        }


        /// <summary>
        /// Returns the tiles the team's cache lists for the commander, keeping only those where
        /// GetAtPoint resolves to that same commander, so tiles won by another commander in the
        /// tie-break are dropped. The filter is lazy and reruns GetAtPoint for each tile every time
        /// the result is enumerated.
        /// </summary>
        public IEnumerable<Unity.Mathematics.int2> GetZoneOfControlPoints(int teamId, int commanderId)
        {
            var dynamicIdCache = _cacheManager.GetDynamicIdCache(teamId);
            var possiblePoints = dynamicIdCache.GetAllPointsForId(commanderId);
            return possiblePoints.Where(x =>
            {
                var commanderAtPoint = GetAtPoint(teamId, x.ToVector2Int());
                if (commanderAtPoint != null && commanderAtPoint.Id == commanderId) 
                    return true;
                return false;
            });
        }

        /// <summary>
        /// Writes the new position on the state first, then moves the id in every cache so both
        /// agree; the commander must exist.
        /// </summary>
        public void UpdatePosition(int commanderId, Vector2Int newPosition)
        {
            Get(commanderId).Position = newPosition;

            foreach (var cache in _cacheManager.AllDynamicIdCaches)
            {
                cache.Move(commanderId, newPosition.ToInt2());
            }
        }

        /// <summary>
        /// Collects each side's troops by ParentId and passes both commanders and their troop
        /// sequences to the threat utility with the two trailing arguments null; the troop
        /// sequences are lazy Where queries, not materialized here.
        /// </summary>
        public ThreatLevelPayload GetThreatLevel(int defendingCommanderId, int attackingCommanderId)
        {
            ICommanderState attackingCommander = Get(attackingCommanderId);
            var attackingTroops = _adventureState.Troops.Where(x => x.ParentId == attackingCommander.Id);
            ICommanderState defendingCommander = Get(defendingCommanderId);
            var defendingTroops = _adventureState.Troops.Where(x => x.ParentId == defendingCommander.Id);
            
            return _threatLevelUtility.GetThreatLevel(attackingCommander, attackingTroops, defendingCommander, defendingTroops, null, null);
        }

        /// <summary>
        /// Variant for a defending army given only as troop references: the attacker's troops are
        /// materialized to an array, the defending commander and troops are passed as null, and the
        /// references go last.
        /// </summary>
        public ThreatLevelPayload GetThreatLevel(TroopReference[] defendingArmy, int attackingCommanderId)
        {
            ICommanderState attackingCommander = Get(attackingCommanderId);
            var attackingTroops = _adventureState.Troops.Where(x => x.ParentId == attackingCommander.Id).ToArray();

            return _threatLevelUtility.GetThreatLevel(attackingCommander, attackingTroops, null, null, null, defendingArmy);
        }

        /// <summary>
        /// Starts at 1 plus 0.005 per point of Offense plus Defense, then adds a per-level bonus
        /// for each listed skill; levels other than 1 to 3 and other skills add nothing. Example:
        /// Offense 12 and Defense 8 give 1.1; WeaponsMaster level 2 adds 0.1 for 1.2; HighGround
        /// level 3 would add 0.1 more only when hasRangedTroops is true.
        /// </summary>
        public static float CommanderThreatFactor(ICommanderState commander, bool hasRangedTroops)
        {
            float commanderStrengthFactor = 1 + ((commander.Stats.Offense.GetValue() + commander.Stats.Defense.GetValue()) * 0.005f);
            foreach (var skill in commander.Skills)
            {
                switch (skill.Skill)
                {
                case SkillTypes.HighGround:
                    if (hasRangedTroops)
                    {
                        switch (skill.Level)
                        {
                        case 1:
                            commanderStrengthFactor += 0.03f;
                            break;
                        case 2:
                            commanderStrengthFactor += 0.06f;
                            break;
                        case 3:
                            commanderStrengthFactor += 0.1f;
                            break;
                        }
                    }

                    break;
                case SkillTypes.WeaponsMaster:
                    switch (skill.Level)
                    {
                    case 1:
                        commanderStrengthFactor += 0.05f;
                        break;
                    case 2:
                        commanderStrengthFactor += 0.1f;
                        break;
                    case 3:
                        commanderStrengthFactor += 0.15f;
                        break;
                    }

                    break;
                // ArcaneWard and ArcanePower share one bonus table, and each of them present adds
                // its bonus separately.
                case SkillTypes.ArcaneWard:
                case SkillTypes.ArcanePower:
                    switch (skill.Level)
                    {
                    case 1:
                        commanderStrengthFactor += 0.07f;
                        break;
                    case 2:
                        commanderStrengthFactor += 0.15f;
                        break;
                    case 3:
                        commanderStrengthFactor += 0.25f;
                        break;
                    }
                        
                    break;
                }
            }

            return commanderStrengthFactor;
        }

        /// <summary>
        /// Every troop whose ParentId equals the id, as a new array; empty when none match.
        /// </summary>
        public ITroopState[] GetArmy(int commanderId)
        {
            return _adventureState.Troops.Where(x => x.ParentId == commanderId).ToArray();
        }


        /// <summary>
        /// Converts the army to references sized by each troop's current Stats.Size, so both
        /// overloads price troops through the same lookup.
        /// </summary>
        public int GetArmyValue(int commanderId)
        {
            TroopReference[] references = GetArmy(commanderId).Select(x => new TroopReference(x.Reference, x.Stats.Size)).ToArray();
            return GetArmyValue(references);
        }

        /// <summary>
        /// Sums the faction lookup value of each troop at its size; an empty array gives 0.
        /// </summary>
        public int GetArmyValue(TroopReference[] troops)
        {
            return troops.Sum(troop => _factionLookup.GetTroopValue(troop, troop.Size));
        }


        /// <summary>
        /// The state and dead-turn counter are written before the cache update, so an unsupported
        /// state still leaves them changed when the switch throws.
        /// </summary>
        public void SetCommanderInternalState(int commanderId, CommanderInternalState newInternalState)
        {
            ICommanderState commander = Get(commanderId);
            commander.InternalState = newInternalState;

            // Entering Dead starts at 0 the counter that GetRoundsUntilRevival subtracts; any
            // other state sets it to -1.
            if (newInternalState == CommanderInternalState.Dead)
            {
                commander.TurnsEndedAsDead = 0;
            }
            else
            {
                commander.TurnsEndedAsDead = -1;
            }

            switch (newInternalState)
            {
            // Moves the id in every cache to the commander's stored Position, the same way Add and
            // UpdatePosition place it.
            case CommanderInternalState.AtMap:
                foreach (var cache in _cacheManager.AllDynamicIdCaches)
                {
                    cache.Move(commanderId, commander.Position.ToInt2());
                }

                break;
            // Hidden and dead commanders are taken out of every cache, which is why tile lookups
            // stop seeing them.
            case CommanderInternalState.Hidden:
            case CommanderInternalState.Dead:
                foreach (var cache in _cacheManager.AllDynamicIdCaches)
                {
                    cache.Remove(commanderId);
                }

                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(newInternalState), newInternalState, "Needs code.");
            }
        }

        /// <summary>
        /// Asks only the team's cache whether any id sits at the tile, without loading commanders
        /// or making the alive and hidden checks GetAtPoint makes.
        /// </summary>
        public bool ExistsAtPoint(int teamId, Vector2Int tilePosition)
        {
            return _cacheManager.GetDynamicIdCache(teamId).HasAt(tilePosition);
        }

        /// <summary>
        /// The commander's own essence value, 0 if the commander is missing, plus that of its
        /// living troops. Example: commander 2, living troops 1 and 3 and a dead troop 4 give 6.
        /// </summary>
        public int GetTotalEssenceIncome(int commanderId, EssenceType essenceType)
        {
            ICommanderState commander = Get(commanderId);

            var commanderIncome = 0;
            if (commander != null)
            {
                commanderIncome = commander.Stats.Essences.GetValue(essenceType);
            }

            return GetTroopEssenceIncome(commanderId, essenceType) + commanderIncome;
        }

        public int GetTroopEssenceIncome(int commanderId, EssenceType essenceType)
        {
            return _adventureState.Troops
                .Where(troop => troop.ParentId == commanderId && troop.GetIsAlive())
                .Sum(troop => troop.Stats.Essences.GetValue(essenceType));
        }

        /// <summary>
        /// Builds a per-type map from the commander's essences, then adds each living troop's
        /// amounts, inserting types the commander lacks. Example: commander {A:2} with troop {A:1,
        /// B:3} gives {A:3, B:3}. The commander must exist.
        /// </summary>
        public Dictionary<EssenceType, int> GetTotalEssenceAmounts(int commanderId)
        {
            var commander = Get(commanderId);
            var result = commander.Stats.Essences.GetAllEssences().ToDictionary(essenceTuple => essenceTuple.Item1, essenceTuple => essenceTuple.Item2);

            var otherUnits = _adventureState.Troops.Where(x => x.ParentId == commanderId && x.GetIsAlive());
            foreach (var unit in otherUnits)
            {
                foreach (var essenceTuple in unit.Stats.Essences.GetAllEssences())
                {
                    var type = essenceTuple.Item1;
                    var amount = essenceTuple.Item2;
                    if (!result.ContainsKey(type))
                    {
                        result.Add(type, amount);
                    }
                    else
                    {
                        result[type] += amount;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Null when the id matches no commander.
        /// </summary>
        public ICommanderDefinition GetDefinition(int id)
        {
            return GetDefinition(Get(id));
        }

        /// <summary>
        /// A null commander gives null instead of a lookup.
        /// </summary>
        public ICommanderDefinition GetDefinition(ICommanderState commander)
        {
            return commander == null ? null : _wielderLookup.Get(commander.Reference);
        }

        /// <summary>
        /// Does nothing when Application.isPlaying is false, so calls outside play mode leave the
        /// caches unchanged; otherwise resets every cache with the given flag.
        /// </summary>
        public void ResetDynamicMapCaches(bool cleanSlate)
        {
            if (!Application.isPlaying)
            {
                return;
            }
            
            foreach (var cache in _cacheManager.AllDynamicIdCaches)
            {
                cache.Reset(cleanSlate: cleanSlate);
            }
        }

        /// <summary>
        /// Zero or fewer remaining rounds, including the -1 returned for a living or missing
        /// commander, use the fixed finished cost. Otherwise the level picks a per-round bracket
        /// (over 25, 18 to 25, 13 to 17, 8 to 12, 5 to 7, below 5) and each entry is multiplied by
        /// the rounds left, dropping non-positive results. Example: level 10 with 3 rounds left and
        /// an entry of 100 costs 300.
        /// </summary>
        public Cost GetReviveCost(int commanderId)
        {
            int roundsUntilRevival = GetRoundsUntilRevival(commanderId);

            if (roundsUntilRevival <= 0)
            {
                return _config.GetCost("wielders.revivalCosts.revivalRoundsFinished");
            }

            int level = Get(commanderId).Level;
            Cost fullCost;
            if (level > 25)
            {
                fullCost = _config.GetCost("wielders.revivalCosts.over25");
            }
            else if (level >= 18)
            {
                fullCost = _config.GetCost("wielders.revivalCosts.18to25");
            }
            else if (level >= 13)
            {
                fullCost = _config.GetCost("wielders.revivalCosts.13to17");
            }
            else if (level >= 8)
            {
                fullCost = _config.GetCost("wielders.revivalCosts.8to12");
            }
            else if (level >= 5)
            {
                fullCost = _config.GetCost("wielders.revivalCosts.5to7");
            }
            else
            {
                fullCost = _config.GetCost("wielders.revivalCosts.1to4");
            }

            Cost cost = new Cost();
            foreach (Cost.CostEntry entry in fullCost.CostEntries)
            {
                int amountNeeded = entry.Amount * roundsUntilRevival;
                if (amountNeeded > 0)
                {
                    cost.Append(entry.Type, amountNeeded);
                }
            }

            return cost;
        }

        /// <summary>
        /// Returns -1 for a missing or living commander. Otherwise it is the configured round count
        /// (the call passes 5 as default) minus TurnsEndedAsDead, floored at 0. Example: 5 with 2
        /// turns ended dead gives 3; with 7 turns it gives 0.
        /// </summary>
        public int GetRoundsUntilRevival(int commanderId)
        {
            ICommanderState commander = Get(commanderId);
            if (commander == null || commander.IsAlive)
            {
                return -1;
            }

            return Math.Max(_config.GetValue("wielders.roundsUntilRevival", 5) - commander.TurnsEndedAsDead, 0);
        }

        /// <summary>
        /// Includes dead, empty and stored commanders; sorts by Experience descending and takes at
        /// most count, with ties keeping list order since OrderByDescending is stable.
        /// </summary>
        public IEnumerable<ICommanderState> GetBestForTeam(int teamId, int count)
        {
            return All.Where(x => x.TeamId == teamId).OrderByDescending(x => x.Stats.Experience).Take(count);
        }

        /// <summary>
        /// Keeps the team's commanders whose Reference is in references; references is searched
        /// once per commander, so a lazy sequence is re-enumerated each time.
        /// </summary>
        public IEnumerable<ICommanderState> GetSpecificForTeam(int teamId, IEnumerable<CommanderReference> references)
        {
            return All.Where(x => x.TeamId == teamId && references.Contains(x.Reference));
        }

        /// <summary>
        /// Product of the commander's calculated multiplier, its team's XPBonusMultiple and the
        /// global config multiplier (1 passed as default). Example: 1.2 × 1.5 × 1 gives 1.8. First
        /// throws if no team has the commander's TeamId.
        /// </summary>
        public float GetTotalXPMultiplier(ICommanderState commander)
        {
            return commander.GetCalculatedXpMultiplier() * _adventureState.Teams.First(t => t.Id == commander.TeamId).PlayerSettings.XPBonusMultiple * _config.GetValue("wielders.globalExperienceMultiplier", 1f);
        }

        /// <summary>
        /// Records the id on the owning team; a missing commander is ignored.
        /// </summary>
        public void SetAsLastUsed(int commanderId)
        {
            var commander = Get(commanderId);
            if (commander != null)
            {
                _adventureState.Teams.First(x => x.Id == commander.TeamId).LastUsedWielderId = commanderId;
            }
        }
    }
}
