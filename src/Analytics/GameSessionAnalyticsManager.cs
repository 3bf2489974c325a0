/*
 * Keeps one GameSessionAnalyticsState for the current session, pushes it to IAnalytics, and
 * submits the start, end and disconnect events. Each Change* method compares the new value with
 * the stored one and sets _isDirty only on a real change. Tick then sends the whole state once and
 * clears the flag, so many changes within a frame cost one SetState call. GameStarted and
 * BattlegroundsStarted fill the state and call Tick at once, so the state goes out before the
 * start event. Only the hosting client submits GameStartedEvent, and that arms the single
 * GameOverEvent.
 */
namespace Analytics {
	using System;
	using System.Linq;
	using Fennelia.Networking;
	using SongsOfConquest;
	using SongsOfConquest.Client.Gamestate;
	using SongsOfConquest.Common;
	using SongsOfConquest.Common.Ai.Adventure.Calculator;
	using SongsOfConquest.Common.Gamestate;
	using SongsOfConquest.Common.Map;
	using UnityEngine;
	using Zenject;

	public class GameSessionAnalyticsManager: IGameSessionState, IGameSessionEvents, ITickable {

		private readonly IAnalytics _analytics;

		/// <summary>
		/// Set only after a hosted start event is submitted and cleared by GameOver, so each start
		/// yields at most one end event and non-hosts never send one.
		/// </summary>
		private bool _canSendGameOverEvent;
		/// <summary>
		/// Starts true so the first Tick pushes the state whatever Clear changes.
		/// </summary>
		private bool _isDirty = true;

		/// <summary>
		/// One instance is reused and handed to SetState on every push, so it is serialized in full
		/// each time.
		/// </summary>
		private readonly GameSessionAnalyticsState _currentState = new GameSessionAnalyticsState();
		
		public GameSessionAnalyticsManager(IAnalytics analytics) {
			_analytics = analytics;
			Clear();
		}

		/// <summary>
		/// Resets mode, faction, team, map, team counts, region and round; save_game_id,
		/// elo_rating, turn_style, humans_fight_for_hostiles and ai_system_game_phase keep their
		/// values.
		/// </summary>
		public void Clear() {
			ChangeMode(AdventureGameMode.Menu);
			ChangeFaction(0);
			ChangeTeam(0);
			ChangeMap(string.Empty);
			ChangNumberOfTeams(0, 0);
			ChangeRegion(NetworkRegion.Auto);
			ChangeRound(0);
		}
		
		private void ChangeSaveGameId(string newId) {

			if (_currentState.save_game_id == newId)
				return;

			_currentState.save_game_id = newId;
			_isDirty = true;
		}
		
		private void ChangeELORating(int newValue) {

			if (_currentState.elo_rating == newValue)
				return;

			_currentState.elo_rating = newValue;
			_isDirty = true;
		}
		
		
		private void ChangeMode(AdventureGameMode mode) {
			var newValue = mode.ToString();
			if (_currentState.mode == newValue)
				return;

			_currentState.mode = newValue;
			_isDirty = true;
		}
		
		private void ChangeFaction(int faction) {
			var newFaction = new FactionReference(faction).GetAsType().ToString();
			if (_currentState.faction == newFaction)
				return;

			_currentState.faction = newFaction;
			_isDirty = true;
		}
		
		private void ChangeMap(string map) {
			if (_currentState.map == map)
				return;

			_currentState.map = map;
			_isDirty = true;
		}

		/// <summary>
		/// Each count is checked on its own; going from 2 human and 0 AI teams to 2 and 1 writes
		/// only ai_team_count, and either write marks the state dirty.
		/// </summary>
		private void ChangNumberOfTeams(int humanTeamCount, int aiTeamCount) {
			if (_currentState.human_team_count != humanTeamCount) {
				_currentState.human_team_count = humanTeamCount;
				_isDirty = true;
			}
			
			if (_currentState.ai_team_count != aiTeamCount) {
				_currentState.ai_team_count = aiTeamCount;
				_isDirty = true;
			}
		}
		
		private void ChangeTeam(int teamId) {

			if (_currentState.team == teamId)
				return;

			_currentState.team = teamId;
			_isDirty = true;
		}
		
		private void ChangeRegion(NetworkRegion newRegion) {

			if (_currentState.region == newRegion.ToString())
				return;

			_currentState.region = newRegion.ToString();
			_isDirty = true;
		}
		
		private void ChangeRound(int round) {

			if (_currentState.round == round)
				return;

			_currentState.round = round;
			_isDirty = true;
		}
		

		/// <summary>
		/// Public, unlike the other setters, so callers outside this class can update these fields;
		/// each still only marks the state dirty and waits for Tick.
		/// </summary>
		public void ChangeTurnStyle(TurnStyle turnStyle) {
			if (_currentState.turn_style == turnStyle.ToString())
				return;

			_currentState.turn_style = turnStyle.ToString();
			_isDirty = true;
		}
		
		public void ChangeHumanFightForHostile(bool newValue) {
			
			if (_currentState.humans_fight_for_hostiles == newValue)
				return;

			_currentState.humans_fight_for_hostiles = newValue;
			_isDirty = true;
		}
		
		
		public void ChangeGamePhase(AiGamePhase gamePhase) {
			if (_currentState.ai_system_game_phase == gamePhase.ToString())
				return;

			_currentState.ai_system_game_phase = gamePhase.ToString();
			_isDirty = true;
		}

		/// <summary>
		/// Runs once per frame when Zenject binds this as ITickable, and does nothing unless a
		/// change was recorded since the last push.
		/// </summary>
		public void Tick() {

			if (!_isDirty)
				return;

			try {
				_analytics.SetState(_currentState);
			}
			catch(Exception e) {
				Debug.LogError(e.Message);
			}
			
			// Cleared whatever SetState returns or throws, so the next push comes only after
			// another field changes.
			_isDirty = false;
		}

		public void GameStarted(IGame game, IClientAdventureFacade adventureFacade) {
			
			ChangeSaveGameId(game.properties.gameId);
			ChangeELORating(game.properties.averageEloRating);
			ChangeMap(adventureFacade.Level.GetMap().Metadata.PathName);
			ChangeMode(adventureFacade.Level.StartInfo.Mode);
			ChangNumberOfTeams(adventureFacade.Teams.HumanControlledTeamsCount, adventureFacade.Teams.AiControlledTeamsCount);
			ChangeRegion(game.region);
			ChangeGamePhase(AiGamePhase.None);
			// Applies the per-turn fields, and may replace the None phase set just above with the
			// local team's phase.
			NewTurn(adventureFacade);
			// Pushed now, before the start event below, instead of on the next frame.
			Tick();

			// Non-hosting clients stop here: only the host reports the start and may later send
			// GameOverEvent.
			if (!game.isHosting)
				return;

			var teams = adventureFacade.Teams.All.Select(x => new GameSessionTeamEntry {
				id = x.Id,
				faction = new FactionReference(x.FactionIndex).GetAsType().ToString(),
				ai_mode = x.AiMode.ToString(),
				ai_difficulty = x.AiDifficulty.ToString(),
				is_local = adventureFacade.Teams.GetIsLocal(x.Id),
				starting_wielder_id = GetStartingWielder(adventureFacade, x.Id)
				
			}).ToArray();
			
			_analytics.SubmitEvent(new GameStartedEvent {
				force_quick_battles = adventureFacade.MapSettings.ForceQuickbattles.ToString(),
				disable_random_events = adventureFacade.MapSettings.DisableRandomEvents,
				resources_multiplier = adventureFacade.MapSettings.ResourcesMultiplier.ToString(),
				dwelling_multiplier = adventureFacade.MapSettings.DwellingMultiplier.ToString(),
				hostile_initial_size = adventureFacade.MapSettings.HostileInitialSize.ToString(),
				hostile_growth_rate = adventureFacade.MapSettings.HostileGrowthRate.ToString(),
				wielder_cap = adventureFacade.MapSettings.WielderCap,
				teams = teams
			});

			_canSendGameOverEvent = true;
		}
		
		public void BattlegroundsStarted(IGame game, bool isDebug = false) {
			ChangeSaveGameId(game.properties.gameId);
			ChangeELORating(game.properties.averageEloRating);
			ChangeRegion(game.region);
			ChangeGamePhase(AiGamePhase.None);
			ChangeMode(isDebug ? AdventureGameMode.Debug : AdventureGameMode.Battleground);
			// This push goes out before the map is known; the map set below, on the host only, is
			// sent with the next Tick, and non-hosting clients keep the previous map value.
			Tick();
			
			if(!game.isHosting)
				return;
			
			var battlegroundLobbyFacade = game.client.Context.GetInstance<SongsOfConquest.Common.BattleOnly.ICommonBattleOnlyLobbyFacade>();
			ChangeMap(battlegroundLobbyFacade.GetMapSelection().ToString());
			
			// The starting wielder here comes straight from each team's commander reference, with
			// no "none" fallback.
			var teams = battlegroundLobbyFacade.AllTeams.Select(x => new GameSessionTeamEntry {
				id = x.Id,
				faction = new FactionReference(x.FactionIndex).GetAsType().ToString(),
				ai_mode = x.AiMode.ToString(),
				ai_difficulty = x.AiDifficulty.ToString(),
				is_local = battlegroundLobbyFacade.IsClientInTeam(x.Id, battlegroundLobbyFacade.LocalClientId),
				starting_wielder_id = x.Commander.Reference.Name
			}).ToArray();
			
			_analytics.SubmitEvent(new GameStartedEvent {
				teams = teams
			});
			
			_canSendGameOverEvent = true;
		}

		/// <summary>
		/// Takes the first commander GetForTeam returns for the team, or "none" when it returns
		/// none.
		/// </summary>
		private static string GetStartingWielder(IClientAdventureFacade adventureFacade, int teamId) {

			var commander = adventureFacade.Commanders.GetForTeam(teamId, false, false).FirstOrDefault();
			return commander != null ? commander.Reference.Name : "none";
		}

		public void NewTurn(IClientAdventureFacade adventureFacade) {

			// With no local team in control, faction, team and phase keep their previous values,
			// while round, turn style and the hostiles flag still update.
			var localTeamInControl = adventureFacade.Teams.LocalTeamInControl;
			
			if (localTeamInControl != null) {

				ChangeFaction(localTeamInControl.FactionIndex);
				ChangeTeam(localTeamInControl.Id);

				var (_, gamePhase) = localTeamInControl.CalculateGamePhase();
				ChangeGamePhase(gamePhase);
			}

			ChangeRound(adventureFacade.Teams.CurrentRound);
			ChangeTurnStyle(adventureFacade.Teams.CurrentTurnStyle);
			ChangeHumanFightForHostile(adventureFacade.MapSettings.HumansFightForHostiles);
		}

		public void GameOver(int secondsPassed, GameOverReason reason, string condition) {

			// Does nothing without a matching hosted start; a second call after one event is also
			// dropped.
			if (!_canSendGameOverEvent)
				return;

			var ev = new GameOverEvent {
				reason = reason.ToString(),
				condition = condition,
				seconds_passed = secondsPassed
			};
			
			_analytics.SubmitEvent(ev);
			_canSendGameOverEvent = false;
		}
		
		public void Disconnected(string reason, string[] errors, string[] activity) {
			// Sent on every call, with no hosting or game-over check, and the arrays are passed on
			// as given.
			_analytics.SubmitEvent(new GameDisconnectedEvent {
				reason = reason,
				recentErrors = errors,
				recentActivity = activity
			});
		}
	}
}
