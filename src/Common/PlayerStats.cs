/*
 * Holds the player's stats in three domains (online, offline for both skirmish modes, and
 * campaigns) and merges them on request. Each GetCombined method collects the chosen domains'
 * entries into one list and passes it to the matching type's static Combine, which merges entries
 * that share a key. Found artifacts are merged as a set instead. TryGetDomain maps an adventure
 * game mode to the domain that should record it, and the readonly and mutable accessors return the
 * same objects, so writes through Online, Offline or Campaigns show up for every reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Common
{
    [System.Serializable]
    public class PlayerStats : IPlayerStats
    {
        /// <summary>
        /// The field initializers give every new PlayerStats non-null domains, which the empty
        /// stats in BasePlayerStatsManager depend on.
        /// </summary>
        [SerializeField] private PlayerStatsDomain _online = new PlayerStatsDomain();
        [SerializeField] private PlayerStatsDomain _offline = new PlayerStatsDomain();
        /// <summary>
        /// This field is typed as PlayerStatsCampaigns, but TryGetDomain returns it as a
        /// PlayerStatsDomain, so it records the same kinds of stats as the other two.
        /// </summary>
        [SerializeField] private PlayerStatsCampaigns _campaigns = new PlayerStatsCampaigns();
        
        public IPlayerStatsDomain OnlineReadonly => _online;
        public PlayerStatsDomain Online => _online;
        public IPlayerStatsDomain OfflineReadonly => _offline;
        public PlayerStatsDomain Offline => _offline;
        public IPlayerStatsCampaigns CampaignsReadonly => _campaigns;
        public PlayerStatsCampaigns Campaigns => _campaigns;

        /// <summary>
        /// Entries for the same faction from different domains are summed. With every flag false,
        /// PlayerStatsFaction.Combine still returns one zeroed entry for each specific faction.
        /// </summary>
        public IEnumerable<IPlayerStatsFaction> GetCombinedFactionStats(bool includeOnline, bool includeOffline, bool includeCampaigns)
        {
            List<IPlayerStatsFaction> stats = new List<IPlayerStatsFaction>();
            if (includeOnline) { stats.AddRange(OnlineReadonly.AllFactionStats); }
            if (includeOffline) { stats.AddRange(OfflineReadonly.AllFactionStats); }
            if (includeCampaigns) { stats.AddRange(CampaignsReadonly.AllFactionStats); }
            return PlayerStatsFaction.Combine(stats);
        }

        /// <summary>
        /// Maps are merged by Id, so the same map played online and offline becomes one entry with
        /// summed counts.
        /// </summary>
        public IEnumerable<IPlayerStatsMap> GetCombinedMapStats(bool includeOnline, bool includeOffline, bool includeCampaigns)
        {
            List<IPlayerStatsMap> stats = new List<IPlayerStatsMap>();
            if (includeOnline) { stats.AddRange(OnlineReadonly.AllMapStats); }
            if (includeOffline) { stats.AddRange(OfflineReadonly.AllMapStats); }
            if (includeCampaigns) { stats.AddRange(CampaignsReadonly.AllMapStats); }
            return PlayerStatsMap.Combine(stats);
        }

        public IEnumerable<IPlayerStatsCommander> GetCombinedCommanderStats(bool includeOnline, bool includeOffline, bool includeCampaigns)
        {
            List<IPlayerStatsCommander> stats = new List<IPlayerStatsCommander>();
            if (includeOnline) { stats.AddRange(OnlineReadonly.AllCommanderStats); }
            if (includeOffline) { stats.AddRange(OfflineReadonly.AllCommanderStats); }
            if (includeCampaigns) { stats.AddRange(CampaignsReadonly.AllCommanderStats); }
            return PlayerStatsCommander.Combine(stats);
        }

        public IEnumerable<IPlayerStatsSpell> GetCombinedSpellStats(bool includeOnline, bool includeOffline, bool includeCampaigns)
        {
            List<IPlayerStatsSpell> stats = new List<IPlayerStatsSpell>();
            if (includeOnline) { stats.AddRange(OnlineReadonly.AllSpellStats); }
            if (includeOffline) { stats.AddRange(OfflineReadonly.AllSpellStats); }
            if (includeCampaigns) { stats.AddRange(CampaignsReadonly.AllSpellStats); }
            return PlayerStatsSpell.Combine(stats);
        }

        public IEnumerable<IPlayerStatsTroop> GetCombinedTroopStats(bool includeOnline, bool includeOffline, bool includeCampaigns)
        {
            List<IPlayerStatsTroop> stats = new List<IPlayerStatsTroop>();
            if (includeOnline) { stats.AddRange(OnlineReadonly.AllTroopStats); }
            if (includeOffline) { stats.AddRange(OfflineReadonly.AllTroopStats); }
            if (includeCampaigns) { stats.AddRange(CampaignsReadonly.AllTroopStats); }
            return PlayerStatsTroop.Combine(stats);
        }

        public IEnumerable<IPlayerStatsNemesisTroop> GetCombinedNemesisTroopStats(bool includeOnline, bool includeOffline, bool includeCampaigns)
        {
            List<IPlayerStatsNemesisTroop> stats = new List<IPlayerStatsNemesisTroop>();
            if (includeOnline) { stats.AddRange(OnlineReadonly.AllNemesisTroopStats); }
            if (includeOffline) { stats.AddRange(OfflineReadonly.AllNemesisTroopStats); }
            if (includeCampaigns) { stats.AddRange(CampaignsReadonly.AllNemesisTroopStats); }
            return PlayerStatsNemesisTroop.Combine(stats);
        }

        /// <summary>
        /// Artifacts are stored as ints. The set removes duplicates across domains, and ints that
        /// match no ArtifactTypes member are dropped before the cast. The result follows HashSet
        /// order, not domain order.
        /// </summary>
        public IEnumerable<SongsOfConquest.ArtifactTypes> GetCombinedFoundArtifactStats(bool includeOnline, bool includeOffline, bool includeCampaigns)
        {
            HashSet<int> includedArtifacts = new HashSet<int>();
            if (includeOnline) { includedArtifacts.UnionWith(OnlineReadonly.FoundArtifacts); }
            if (includeOffline) { includedArtifacts.UnionWith(OfflineReadonly.FoundArtifacts); }
            if (includeCampaigns) { includedArtifacts.UnionWith(CampaignsReadonly.FoundArtifacts); }
            return includedArtifacts.Where(a => Enum.IsDefined(typeof(SongsOfConquest.ArtifactTypes), a)).Cast<SongsOfConquest.ArtifactTypes>();
        }

        /// <summary>
        /// Both skirmish modes share the offline domain. Any other mode returns false with a null
        /// domain, so callers must check the return value before recording.
        /// </summary>
        public bool TryGetDomain(AdventureGameMode mode, out PlayerStatsDomain domain)
        {
            switch (mode)
            {
                case AdventureGameMode.Skirmish:
                case AdventureGameMode.SkirmishHotseat:
                    domain = _offline;
                    return true;

                case AdventureGameMode.Online:
                    domain = _online;
                    return true;

                case AdventureGameMode.Campaign:
                    domain = _campaigns;
                    return true;

                default:
                    domain = null;
                    return false;
            }
        }
    }
}
