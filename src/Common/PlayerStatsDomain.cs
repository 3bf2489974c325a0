/*
 * Accumulates a player's lifetime statistics in serializable lists and counters: per-faction,
 * per-map, per-commander, per-spell, per-troop and per-killer-troop records, a list of found
 * artifact ids, and global battle and damage tallies. Each Report method either bumps a counter
 * directly or goes through a private GetOrCreate lookup. That lookup finds the matching record by
 * linear scan and appends a new one when it is absent, so these methods never add a second record
 * for a key. The public GetStats overloads use the same scan but hand back a fresh, unstored
 * record on a miss, so reading never grows the lists. Game totals are not stored but summed from
 * the faction records on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;

namespace SongsOfConquest.Common
{
    [System.Serializable]
    public class PlayerStatsDomain : IPlayerStatsDomain
    {
        [SerializeField] private List<PlayerStatsFaction> factions = new List<PlayerStatsFaction>();
        [SerializeField] private List<PlayerStatsMap> maps = new List<PlayerStatsMap>();
        [SerializeField] private List<PlayerStatsCommander> commanders = new List<PlayerStatsCommander>();
        [SerializeField] private List<PlayerStatsSpell> spells = new List<PlayerStatsSpell>();
        [SerializeField] private List<PlayerStatsTroop> troops = new List<PlayerStatsTroop>();
        [SerializeField] private List<PlayerStatsNemesisTroop> nemesisTroops = new List<PlayerStatsNemesisTroop>();
        [SerializeField] private List<int> _foundArtifacts = new List<int>();

        /// <summary>
        /// Incremented once per ReportMinutePlayed call; the class itself does no timing.
        /// </summary>
        [SerializeField] private int _minutesPlayed = 0;

        [SerializeField] private int _battlesWon = 0;
        [SerializeField] private int _battlesLost = 0;
        [SerializeField] private int _manualBattles = 0;
        [SerializeField] private int _quickBattles = 0;
        [SerializeField] private int _battleRoundsPlayed = 0;
        [SerializeField] private int _unitsKilled;
        [SerializeField] private int _unitsLost;
        [SerializeField] private int _meleeDamageDealt;
        [SerializeField] private int _rangedDamageDealt;
        [SerializeField] private int _spellDamageDealt;

        /// <summary>
        /// These game totals are recomputed on every access by summing over all faction records, so
        /// the cost grows with the number of factions.
        /// </summary>
        public int GamesCompleted => GamesWon + GamesLost;
        public int GamesWon => AllFactionStats.Sum(f => f.GamesWon);
        public int GamesLost => AllFactionStats.Sum(f => f.GamesLost);
        public int TurnsPlayed => AllFactionStats.Sum(f => f.TurnsPlayed);
        public int MinutesPlayed => _minutesPlayed;

        /// <summary>
        /// Returns the backing list itself, typed as IEnumerable, so enumeration reflects later
        /// ReportArtifactFound calls.
        /// </summary>
        public IEnumerable<int> FoundArtifacts => _foundArtifacts;

        public void ReportGameStarted(MapProviderData mapIdentifier)
        {
            PlayerStatsMap mapStats = GetOrCreateStatsForMap(mapIdentifier);
            mapStats.gamesStarted++;
        }

        /// <summary>
        /// A win counts against both the faction and the map. ReportGameLost only touches the
        /// faction, and ReportGameStarted only touches the map.
        /// </summary>
        public void ReportGameWon(FactionTypes faction, MapProviderData mapIdentifier)
        {
            PlayerStatsFaction intelligenceStats = GetOrCreateStats(faction);
            intelligenceStats.gamesWon++;
            
            PlayerStatsMap mapStats = GetOrCreateStatsForMap(mapIdentifier);
            mapStats.gamesWon++;
        }

        public void ReportGameLost(FactionTypes faction)
        {
            PlayerStatsFaction intelligenceStats = GetOrCreateStats(faction);
            intelligenceStats.gamesLost++;
        }

        public void ReportTurnPlayed(FactionTypes faction)
        {
            PlayerStatsFaction intelligenceStats = GetOrCreateStats(faction);
            intelligenceStats.turnsPlayed++;
        }

        public void ReportMinutePlayed()
        {
            _minutesPlayed++;
        }

        public int BattlesPlayed => BattlesWon + BattlesLost;
        public int BattlesWon => _battlesWon;
        public int BattlesLost => _battlesLost;
        public int ManualBattles => _manualBattles;
        public int QuickBattles => _quickBattles;
        public int BattleRoundsPlayed => _battleRoundsPlayed;
        public int EnemyUnitsKilled => _unitsKilled;
        public int UnitsLost => _unitsLost;
        /// <summary>
        /// Derived on read from the three separate counters, so every Report*DamageDealt call feeds
        /// into it.
        /// </summary>
        public int TotalDamageDealt => RangedDamageDealt + MeleeDamageDealt + SpellsDamageDealt;
        public int MeleeDamageDealt => _meleeDamageDealt;
        public int RangedDamageDealt => _rangedDamageDealt;
        public int SpellsDamageDealt => _spellDamageDealt;

        /// <summary>
        /// Every reported battle is counted as either quick or manual, so ManualBattles +
        /// QuickBattles equals BattlesPlayed as long as only these two methods change the counters.
        /// </summary>
        public void ReportBattleVictory(CommanderReference commander, bool wasQuickBattle)
        {
            PlayerStatsCommander commanderStats = GetOrCreateStats(commander);
            commanderStats.victories++;

            _battlesWon++;
            if (wasQuickBattle) { _quickBattles++; } else { _manualBattles++; }
        }

        public void ReportBattleLoss(CommanderReference commander, bool wasQuickBattle)
        {
            PlayerStatsCommander commanderStats = GetOrCreateStats(commander);
            commanderStats.losses++;

            _battlesLost++;
            if (wasQuickBattle) { _quickBattles++; } else { _manualBattles++; }
        }

        public void ReportNewRound()
        {
            _battleRoundsPlayed++;
        }

        public void ReportUnitsKilled(int numOfUnits)
        {
            _unitsKilled += numOfUnits;
        }

        /// <summary>
        /// When the killer is known, it gets the same count added to its nemesis record. Losing 5
        /// units to one troop adds 5 to _unitsLost and 5 to that troop's kills; with no killer,
        /// only the total changes.
        /// </summary>
        public void ReportUnitsLost(int numOfUnits, TroopReference? killer)
        {
            _unitsLost += numOfUnits;
            if (killer.HasValue)
            {
                GetOrCreateStatsForNemesis(killer.Value).kills += numOfUnits;
            }
        }

        public void ReportMeleeDamageDealt(int damage)
        {
            _meleeDamageDealt += damage;
        }

        public void ReportRangedDamageDealt(int damage)
        {
            _rangedDamageDealt += damage;
        }

        public void ReportSpellDamageDealt(int damage)
        {
            _spellDamageDealt += damage;
        }

        public IEnumerable<IPlayerStatsFaction> AllFactionStats => factions;

        /// <summary>
        /// Unlike GetOrCreateStats, a miss returns a new record that is not added to factions, so
        /// callers can read stats for an unseen faction without changing stored data.
        /// </summary>
        public IPlayerStatsFaction GetStats(FactionTypes faction)
        {
            foreach (PlayerStatsFaction f in factions)
            {
                if (f.Faction == faction)
                {
                    return f;
                }
            }

            return new PlayerStatsFaction(faction);
        }

        /// <summary>
        /// Shared by the faction Report methods: the first match wins, and a miss appends a record
        /// so that later increments persist.
        /// </summary>
        private PlayerStatsFaction GetOrCreateStats(FactionTypes faction)
        {
            PlayerStatsFaction result = factions.FirstOrDefault(s => s.Faction == faction);
            if (result != null)
            {
                return result;
            }

            result = new PlayerStatsFaction(faction);
            factions.Add(result);

            return result;
        }

        public IEnumerable<IPlayerStatsMap> AllMapStats => maps;
        
        private PlayerStatsMap GetOrCreateStatsForMap(MapProviderData mapIdentifier)
        {
            // Random maps are keyed by their generator layout and all other maps by their path.
            string id = mapIdentifier.type == MapProviderType.Random ? mapIdentifier.randomGeneratorLayout : mapIdentifier.path;
            // Without a key the stats could not be matched later, so an error is logged and a
            // record outside the list is returned; increments made on it are lost.
            if (string.IsNullOrEmpty(id))
            {
                Debug.LogError("Trying to get or create stats for map without identifier, will return temporary throwaway stats object");
                return new PlayerStatsMap(mapIdentifier);
            }
                       
            foreach (PlayerStatsMap mapStats in maps)
            {
                if (mapStats.Id == id)
                {
                    return mapStats;
                }
            }

            PlayerStatsMap stats = new PlayerStatsMap(mapIdentifier);
            maps.Add(stats);
            return stats;
        }

        public IEnumerable<IPlayerStatsCommander> AllCommanderStats => commanders;

        /// <summary>
        /// Matches with == on CommanderReference and returns an unstored record on a miss.
        /// </summary>
        public IPlayerStatsCommander GetStats(CommanderReference commander)
        {
            foreach (PlayerStatsCommander c in commanders)
            {
                if (c.commander == commander)
                {
                    return c;
                }
            }

            return new PlayerStatsCommander(commander);
        }

        private PlayerStatsCommander GetOrCreateStats(CommanderReference commander)
        {
            PlayerStatsCommander result = commanders.FirstOrDefault(c => c.Commander == commander);
            if (result != null)
            {
                return result;
            }

            result = new PlayerStatsCommander(commander);
            commanders.Add(result);

            return result;
        }

        public void ReportCommanderLevelUp(CommanderReference commander, int newLevel)
        {
            PlayerStatsCommander commanderStats = GetOrCreateStats(commander);
            // Math.Max keeps the highest level ever reported, so a lower newLevel leaves maxLevel
            // unchanged: with 7 stored, a report of 5 keeps 7.
            commanderStats.maxLevel = Math.Max(commanderStats.maxLevel, newLevel);
        }

        public void ReportRecruited(CommanderReference commander)
        {
            PlayerStatsCommander commanderStats = GetOrCreateStats(commander);
            commanderStats.recruitments++;
        }
        
        public IEnumerable<IPlayerStatsSpell> AllSpellStats => spells;

        public IPlayerStatsSpell GetStats(SongsOfConquest.SpellTypes type)
        {
            // Has the same miss behaviour as the other GetStats overloads, written with ?? instead
            // of a loop.
            return spells.FirstOrDefault(s => s.Type == type) ?? new PlayerStatsSpell(type);
        }

        private PlayerStatsSpell GetOrCreateStats(SongsOfConquest.SpellTypes type)
        {
            PlayerStatsSpell result = spells.FirstOrDefault(s => s.Type == type);
            if (result != null)
            {
                return result;
            }

            result = new PlayerStatsSpell(type);
            spells.Add(result);

            return result;
        }

        public void ReportCasting(SongsOfConquest.SpellTypes type)
        {
            PlayerStatsSpell spellStats = GetOrCreateStats(type);
            spellStats.timesCast++;
        }

        public IEnumerable<IPlayerStatsTroop> AllTroopStats => troops;

        public IPlayerStatsTroop GetStats(TroopReference troop)
        {
            foreach (PlayerStatsTroop s in troops)
            {
                if (s.troop == troop)
                {
                    return s;
                }
            }

            return new PlayerStatsTroop(troop);
        }
        private PlayerStatsTroop GetOrCreateStats(TroopReference troop)
        {
            foreach (PlayerStatsTroop s in troops)
            {
                if (s.troop == troop)
                {
                    return s;
                }
            }

            PlayerStatsTroop result = new PlayerStatsTroop(troop);
            troops.Add(result);

            return result;
        }

        public void ReportTroopPurchased(TroopReference troop, SongsOfConquest.Common.Economy.Cost cost)
        {
            PlayerStatsTroop stats = GetOrCreateStats(troop);
            // Adds the troop's Size, so timesTrained counts units rather than purchases: buying a
            // troop of size 12 adds 12.
            stats.timesTrained += troop.Size;
            // goldSpent accumulates cost.GetNormalizedValue() once per purchase, not once per unit
            // as timesTrained does.
            stats.goldSpent += cost.GetNormalizedValue();
        }

        public IEnumerable<IPlayerStatsNemesisTroop> AllNemesisTroopStats => nemesisTroops;

        /// <summary>
        /// Nemesis records are keyed by the killing troop and are reached only through
        /// ReportUnitsLost; there is no single-troop getter for them here.
        /// </summary>
        private PlayerStatsNemesisTroop GetOrCreateStatsForNemesis(TroopReference troop)
        {
            foreach (PlayerStatsNemesisTroop s in nemesisTroops)
            {
                if (s.troop == troop)
                {
                    return s;
                }
            }

            PlayerStatsNemesisTroop result = new PlayerStatsNemesisTroop(troop);
            nemesisTroops.Add(result);

            return result;
        }

        public void ReportArtifactFound(SongsOfConquest.ArtifactTypes artifact)
        {
            // The Contains check means this method never adds a duplicate, so repeated finds of
            // one artifact leave a single id; the check is a linear scan.
            if (!_foundArtifacts.Contains((int)artifact))
            {
                _foundArtifacts.Add((int)artifact);
            }
        }
    }
}
