/*
 * Defines the serializable per-key stat records for factions, commanders, nemesis troops, spells,
 * maps and campaign maps that PlayerStats keeps in each domain. Each record pairs public lowercase
 * fields that hold the data with read-only properties that serve its interface. The static Combine
 * methods take entries gathered from several domains and return one merged entry per key, summing
 * the counts. Faction uses a fixed faction list as its keys, while the others use the distinct
 * keys found in their input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace SongsOfConquest.Common
{
    [Serializable]
    public class PlayerStatsFaction : IPlayerStatsFaction
    {
        public FactionTypes faction;
        public int gamesWon;
        public int gamesLost;
        public int turnsPlayed;
        public FactionTypes Faction => faction;
        public int GamesWon => gamesWon;
        public int GamesLost => gamesLost;
        public int TurnsPlayed => turnsPlayed;

        public PlayerStatsFaction(FactionTypes faction) { this.faction = faction; }

        /// <summary>
        /// Keys come from GetSpecificFactions, not from the input, so the output has one entry for
        /// each listed faction, zeroed where the faction is absent, and input entries for unlisted
        /// factions are dropped. Example: 3 online wins and 2 offline wins for one faction give
        /// gamesWon 5.
        /// </summary>
        public static IEnumerable<IPlayerStatsFaction> Combine(IEnumerable<IPlayerStatsFaction> many)
        {
            List<PlayerStatsFaction> result = new();
            var factions = FactionTypesExtensions.GetSpecificFactions();
            foreach (var faction in factions)
            {
                var stats = many.Where(s => s.Faction == faction).ToArray();
                result.Add(new PlayerStatsFaction(faction)
                {
                    gamesWon = stats.Sum(s => s.GamesWon), 
                    gamesLost = stats.Sum(s => s.GamesLost),
                    turnsPlayed = stats.Sum(s => s.TurnsPlayed)
                });
            }
            
            return result;
        }
    }

    [Serializable]
    internal class PlayerStatsCommander : IPlayerStatsCommander
    {
        public CommanderReference commander;
        public int victories;
        public int losses;
        public int recruitments;
        public int maxLevel;
        public CommanderReference Commander => commander;
        public int Victories => victories;
        public int Losses => losses;
        public int Recruitments => recruitments;
        public int MaxLevel => maxLevel;

        public PlayerStatsCommander(CommanderReference commander) { this.commander = commander; }

        /// <summary>
        /// Counts are summed, while maxLevel takes the highest value among the commander's entries.
        /// stats is never empty because each commander comes from the input, so Max does not throw.
        /// </summary>
        public static IEnumerable<IPlayerStatsCommander> Combine(IEnumerable<IPlayerStatsCommander> many)
        {
            List<IPlayerStatsCommander> result = new();
            foreach (var commander in many.Select(s => s.Commander).Distinct())
            {
                var stats = many.Where(s => s.Commander == commander).ToArray();
                result.Add(new PlayerStatsCommander(commander)
                {
                    victories = stats.Sum(s => s.Victories),
                    losses = stats.Sum(s => s.Losses),
                    recruitments = stats.Sum(s => s.Recruitments),
                    maxLevel = stats.Max(s => s.MaxLevel)
                });
            }
            return result;
        }
    }

    [Serializable]
    public class PlayerStatsNemesisTroop : IPlayerStatsNemesisTroop
    {
        public TroopReference troop;
        public int kills;
        public TroopReference Troop => troop;
        public int Kills => kills;
        public PlayerStatsNemesisTroop(TroopReference troop) { this.troop = troop; }

        /// <summary>
        /// Kills for the same troop across domains are summed into one entry.
        /// </summary>
        public static IEnumerable<IPlayerStatsNemesisTroop> Combine(IEnumerable<IPlayerStatsNemesisTroop> many)
        {
            List<IPlayerStatsNemesisTroop> result = new();
            foreach (var troop in many.Select(s => s.Troop).Distinct())
            {
                var stats = many.Where(s => s.Troop == troop).ToArray();
                result.Add(new PlayerStatsNemesisTroop(troop) {kills = stats.Sum(s => s.Kills)});
            }
            return result;
        }
    }

    [Serializable]
    internal class PlayerStatsSpell : IPlayerStatsSpell
    {
        public SpellTypes type;
        public int timesCast;
        public SpellTypes Type => type;
        public int TimesCast => timesCast;
        public PlayerStatsSpell(SpellTypes type) { this.type = type; }

        /// <summary>
        /// Casts of the same spell across domains are summed into one entry.
        /// </summary>
        public static IEnumerable<IPlayerStatsSpell> Combine(IEnumerable<IPlayerStatsSpell> many)
        {
            List<PlayerStatsSpell> result = new();
            foreach (var type in many.Select(s => s.Type).Distinct())
            {
                result.Add(new PlayerStatsSpell(type) {timesCast = many.Where(s => s.Type == type).Sum(s => s.TimesCast)});
            }
            return result;
        }
    }

    [Serializable]
    public class PlayerStatsMap : IPlayerStatsMap
    {
        public MapProviderData data;
        public int gamesStarted;
        public int gamesWon;
        /// <summary>
        /// Random maps are keyed by their generator layout and other maps by their path, so the Id
        /// does not depend on the seed.
        /// </summary>
        public string Id => data.type == MapProviderType.Random ? data.randomGeneratorLayout : data.path;
        public MapProviderData MapProviderData => data;
        public int GamesStarted => gamesStarted;
        public int GamesWon => gamesWon;

        public PlayerStatsMap(MapProviderData mapProviderData)
        {
            mapProviderData.seed = 0; // seed doesn't matter for stats purposes, and only makes the records spammy.
            mapProviderData.name = null; // name doesn't matter, and we know the id already, so it doesn't need to be saved
            data = mapProviderData;
        }

        /// <summary>
        /// Entries with the same Id are merged, and the merged entry keeps the first entry's
        /// provider data. Example: two entries with Id X, started 2 and 3 times and won 1 and 0
        /// times, become one entry with gamesStarted 5 and gamesWon 1.
        /// </summary>
        public static IEnumerable<IPlayerStatsMap> Combine(IEnumerable<IPlayerStatsMap> many)
        {
            List<PlayerStatsMap> result = new();
            foreach (var path in many.Select(s => s.Id).Distinct())
            {
                var stats = many.Where(s => s.Id == path).ToArray();
                result.Add(new PlayerStatsMap(stats[0].MapProviderData) {gamesStarted = stats.Sum(s => s.GamesStarted), gamesWon = stats.Sum(s => s.GamesWon)});
            }
            return result;
        }
    }

    [Serializable]
    public class PlayerStatsCampaignMap : IPlayerStatsCampaignMap
    {
        public string campaignId;
        public string mapId;
        public CampaignDifficulty difficulty;
        public int rounds;
        public bool allObjectivesCompleted;
        public long timestamp;
        public string CampaignId => campaignId;
        public string MapId => mapId;
        public CampaignDifficulty Difficulty => difficulty;
        public int Rounds => rounds;
        public bool AllObjectivesCompleted => allObjectivesCompleted;
        /// <summary>
        /// The stored long is read as DateTime ticks, so a value of 0 gives DateTime.MinValue.
        /// </summary>
        public DateTime Timestamp => new DateTime(timestamp);

        public PlayerStatsCampaignMap(string campaignId, string mapId)
        {
            this.campaignId = campaignId;
            this.mapId = mapId;
        }
    }
}
