/*
 * Player statistics split into online, offline and campaign domains, each exposing the same
 * counters and per-faction, map, commander, spell, troop and nemesis records. IPlayerStats reads
 * the three domains and merges them on request, with three booleans choosing which domains take
 * part. IPlayerStatsReader gives read-only access and a load callback. IPlayerStatsWriter exposes
 * the concrete PlayerStats and persists it asynchronously. The campaign domain adds per-map
 * completion records keyed by campaign id and map id.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Campaign;

namespace SongsOfConquest.Common
{
	public interface IPlayerStats
	{
		IPlayerStatsDomain OnlineReadonly { get; }
		IPlayerStatsDomain OfflineReadonly { get; }
		IPlayerStatsCampaigns CampaignsReadonly { get; }

		/// <summary>
		/// Each combined query includes only the domains whose flag is true, in online, offline,
		/// campaign order; with all three false nothing is selected.
		/// </summary>
		IEnumerable<IPlayerStatsFaction> GetCombinedFactionStats(bool includeOnline, bool includeOffline, bool includeCampaigns);
		IEnumerable<IPlayerStatsMap> GetCombinedMapStats(bool includeOnline, bool includeOffline, bool includeCampaigns);
		IEnumerable<IPlayerStatsCommander> GetCombinedCommanderStats(bool includeOnline, bool includeOffline, bool includeCampaigns);
		IEnumerable<IPlayerStatsSpell> GetCombinedSpellStats(bool includeOnline, bool includeOffline, bool includeCampaigns);
		IEnumerable<IPlayerStatsTroop> GetCombinedTroopStats(bool includeOnline, bool includeOffline, bool includeCampaigns);
		IEnumerable<IPlayerStatsNemesisTroop> GetCombinedNemesisTroopStats(bool includeOnline, bool includeOffline, bool includeCampaigns);
		/// <summary>
		/// Returns ArtifactTypes, while a single domain's FoundArtifacts exposes plain ints.
		/// </summary>
		IEnumerable<ArtifactTypes> GetCombinedFoundArtifactStats(bool includeOnline, bool includeOffline, bool includeCampaigns);
	}

	/// <summary>
	/// Read-only side: callers get IPlayerStats and can subscribe to OnLoadedFromDisk to learn when
	/// data has loaded.
	/// </summary>
	public interface IPlayerStatsReader
	{
		IPlayerStats ReadonlyStats { get; }
		Action OnLoadedFromDisk { get; set; }
	}

	/// <summary>
	/// Writable side: exposes the concrete PlayerStats, and SaveToDisk returns a Fennelia Async to
	/// await the write.
	/// </summary>
	public interface IPlayerStatsWriter
	{
		PlayerStats Stats { get; }
		Fennelia.Utilities.Async SaveToDisk();
	}

	public interface IPlayerStatsCampaigns : IPlayerStatsDomain
	{
		/// <summary>
		/// The out value is the concrete PlayerStatsCampaignMap, not the IPlayerStatsCampaignMap
		/// interface.
		/// </summary>
		bool TryGetCampaignMapStats(string campaignId, string mapId, out PlayerStatsCampaignMap stats);
		/// <summary>
		/// Records one completed map with its difficulty, round count and objective completion.
		/// </summary>
		void ReportCampaignMapCompleted(string campaignId, string mapId, CampaignDifficulty difficulty, int rounds, bool allObjectivesCompleted);
		void DeleteCampaignStats(string campaignId);
	}

	/// <summary>
	/// Counters for one domain, plus record lookups. The four GetStats overloads are chosen by
	/// argument type: faction, commander, spell or troop.
	/// </summary>
	public interface IPlayerStatsDomain
	{
		int GamesCompleted { get; }
		int GamesWon { get; }
		int GamesLost { get; }
		int MinutesPlayed { get; }
		int TurnsPlayed { get; }
		int BattlesPlayed { get; }
		int BattlesWon { get; }
		int BattlesLost { get; }
		int ManualBattles { get; }
		int QuickBattles { get; }
		int BattleRoundsPlayed { get; }
		int EnemyUnitsKilled { get; }
		int UnitsLost { get; }
		int TotalDamageDealt { get; }
		int RangedDamageDealt { get; }
		int MeleeDamageDealt { get; }
		int SpellsDamageDealt { get; }
		IEnumerable<int> FoundArtifacts { get; }

		IEnumerable<IPlayerStatsFaction> AllFactionStats { get; }
		IPlayerStatsFaction GetStats(FactionTypes faction);

		IEnumerable<IPlayerStatsMap> AllMapStats { get; }

		IEnumerable<IPlayerStatsCommander> AllCommanderStats { get; }
		IPlayerStatsCommander GetStats(CommanderReference commander);

		IEnumerable<IPlayerStatsSpell> AllSpellStats { get; }
		IPlayerStatsSpell GetStats(SpellTypes type);

		IEnumerable<IPlayerStatsTroop> AllTroopStats { get; }

		IPlayerStatsTroop GetStats(TroopReference troop);

		IEnumerable<IPlayerStatsNemesisTroop> AllNemesisTroopStats { get; }
	}

	public interface IPlayerStatsFaction
	{
		FactionTypes Faction { get; }
		int GamesWon { get; }
		int GamesLost { get; }
		int TurnsPlayed { get; }
	}

	public interface IPlayerStatsMap
	{
		string Id { get; }

		/// <summary>
		/// Map metadata is typed from the server-side map provider namespace.
		/// </summary>
		SongsOfConquest.Server.Adventure.Map.Provider.MapProviderData MapProviderData { get; }

		int GamesStarted { get; }
		int GamesWon { get; }
	}

	public interface IPlayerStatsCampaignMap
	{
		string CampaignId { get; }
		string MapId { get; }
		CampaignDifficulty Difficulty { get; }
		int Rounds { get; }
		bool AllObjectivesCompleted { get; }
		/// <summary>
		/// Each campaign map record also carries a DateTime timestamp.
		/// </summary>
		DateTime Timestamp { get; }
	}

	public interface IPlayerStatsCommander
	{
		CommanderReference Commander { get; }
		int Victories { get; }
		int Losses { get; }
		int Recruitments { get; }
		int MaxLevel { get; }
	}

	public interface IPlayerStatsSpell
	{
		SpellTypes Type { get; }
		int TimesCast { get; }
	}

	public interface IPlayerStatsTroop
	{
		TroopReference Troop { get; }
		int TimesTrained { get; }
		int GoldSpent { get; }
	}

	public interface IPlayerStatsNemesisTroop
	{
		TroopReference Troop { get; }
		int Kills { get; }
	}
}
