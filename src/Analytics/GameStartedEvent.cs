/*
 * Payload for "game_start", submitted by the hosting client when an adventure or battlegrounds
 * game begins. Adventure starts fill every field from the map settings. Battlegrounds starts fill
 * only teams, so the strings stay null, the bool false and wielder_cap zero.
 */
using System;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
namespace Analytics {

	[Serializable]
	[AnalyticsComment("This event is fired when a new adventure-game is started.")]
	public class GameStartedEvent: AnalyticsEvent {

		public override string key => "game_start";

		[AnalyticsInfo(typeof(ForceQuickBattleSetting))]
		[AnalyticsComment("Are quick battles forced during this game?")]
		public string force_quick_battles;
		
		[AnalyticsComment("Are random events disabled during this game?")]
		public bool disable_random_events;
		
		
		[AnalyticsInfo(typeof(DefaultMultiplier))]
		[AnalyticsComment("Indicates if players started with more or less resources")]
		public string resources_multiplier;
		
		[AnalyticsInfo(typeof(DefaultMultiplier))]
		[AnalyticsComment("Indicates if dwellings started with more or less troops than normal")]
		public string dwelling_multiplier;
		
		[AnalyticsInfo(typeof(HostileInitialSize))]
		[AnalyticsComment("Modifies the starting size of hostile armies")]
		public string hostile_initial_size;

		[AnalyticsInfo(typeof(HostileGrowthSpeed))]
		[AnalyticsComment("The rate at which hostile armies grow each interval")]
		public string hostile_growth_rate;
		
		
		[AnalyticsComment("The number of wielders allowed by each team during this game (zero means there is no cap)")]
		public int wielder_cap;
		
		
		/// <summary>
		/// One entry per team the start call enumerated, each carrying faction, AI settings,
		/// is_local and starting wielder.
		/// </summary>
		[AnalyticsComment("A list of containers for each team present in this game")] 
		public GameSessionTeamEntry[] teams;
	}
}
