/*
 * Records the local player's adventure-map statistics into a stats domain chosen by the level's
 * game mode, and persists them through the stats writer. Initialize hooks the handlers onto the
 * adventure command events. Dispose unhooks them and saves one final time. The all-clients sync
 * sets the flag that lets Tick run and reads whether the game was started from the map editor;
 * while that editor flag is set, no team passes the tracking check. Each reporting path first
 * checks that the team is local (and, for commanders, that the commander is non-empty). Played
 * minutes, losses and wins are saved to disk immediately.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using System;
using System.Linq;
using UnityEngine;
using Zenject;
using GamestateFacade=SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Objectives;


namespace SongsOfConquest.Common {
	public class AdventurePlayerStatsManager : IInitializable, IDisposable, ITickable {
		private readonly IClientAdventureFacade _adventureFacade;
		private readonly IPlayerStatsWriter _playerStatsWriter;
		private readonly IObjectiveProvider[] _objectiveProviders;
		private readonly Fennelia.Networking.IGame _game;

		/// <summary>
		/// Seconds of unscaled play time not yet reported as a whole minute; the remainder past
		/// each 60-second mark carries over.
		/// </summary>
		private float _timePlayedCounter;
		/// <summary>
		/// Set only by the all-clients sync; Tick does nothing until it is true.
		/// </summary>
		private bool _hasSynced;
		/// <summary>
		/// Read from the game properties at sync and false before then; while true, Tick stops and
		/// ShouldTrackStatsForTeam rejects every team.
		/// </summary>
		private bool _runningFromMapEditor;

		[Zenject.Inject]
		public AdventurePlayerStatsManager(IClientAdventureFacade adventureFacade, IPlayerStatsWriter playerStatsWriter, IObjectiveProvider[] objectiveProviders, Fennelia.Networking.IGame game) {
			_adventureFacade = adventureFacade;
			_playerStatsWriter = playerStatsWriter;
			_objectiveProviders = objectiveProviders;
			_game = game;
		}

		public void Initialize() {
			_adventureFacade.Commands.OnCommand += HandleAnyCommand;
			_adventureFacade.Commands.OnSyncAdventureStateAllClientsComplete += HandleSyncComplete;
			_adventureFacade.Commands.OnNewTurn += HandleNewTurn;
			_adventureFacade.Commands.OnBattleFinalized += HandleBattleFinalized;
			_adventureFacade.Commands.OnTeamLost += HandleTeamLost;
			_adventureFacade.Commands.OnWinConditionComplete += HandleWinConditionComplete;
			_adventureFacade.Commands.OnCommanderGainedXP += HandleCommanderGainedXP;
			_adventureFacade.Commands.OnCommanderAdded += HandleCommanderAdded;
		}

		public void Dispose() {
			_adventureFacade.Commands.OnCommand -= HandleAnyCommand;
			_adventureFacade.Commands.OnSyncAdventureStateAllClientsComplete -= HandleSyncComplete;
			_adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
			_adventureFacade.Commands.OnBattleFinalized -= HandleBattleFinalized;
			_adventureFacade.Commands.OnTeamLost -= HandleTeamLost;
			_adventureFacade.Commands.OnWinConditionComplete -= HandleWinConditionComplete;
			_adventureFacade.Commands.OnCommanderGainedXP -= HandleCommanderGainedXP;
			_adventureFacade.Commands.OnCommanderAdded -= HandleCommanderAdded;
			// Flushes anything reported since the last save; the null-conditional lets disposal
			// proceed without a writer.
			_playerStatsWriter?.SaveToDisk();
		}

		/// <summary>
		/// Uses unscaled time, so changes to Time.timeScale don't stretch or shrink played minutes.
		/// </summary>
		public void Tick() {
			if (!_adventureFacade.IsGameStarted || !_hasSynced || _runningFromMapEditor)
				return;

			// Mark played time
			_timePlayedCounter += Time.unscaledDeltaTime;
			if (_timePlayedCounter > 60f) {
				// Subtracting keeps the overshoot instead of discarding it, e.g. 60.02 leaves 0.02
				// toward the next minute; a single Tick reports at most one minute.
				_timePlayedCounter -= 60f;
				// The minute is consumed even when no domain is available, so it is not reported
				// later.
				if (TryGetCurrentDomain(out var stats)) {
					stats.ReportMinutePlayed();
					_playerStatsWriter.SaveToDisk();
				}
			}
		}

		private void HandleSyncComplete() {
			_hasSynced = true;
			_runningFromMapEditor = _game.properties.GetStartedFromEditor();
			
			// Track new games and recruited commanders (hopefully only on first turn)
			if (_adventureFacade.Teams.CurrentTurn <= 0 && TryGetCurrentDomain(out var stats)) {
				// Guards ReportGameStarted so it runs once per sync even with several local teams,
				// while every local team's starting commanders are still each reported as
				// recruited.
				bool startedGame = false;
				foreach (ITeamState team in _adventureFacade.Teams.All) {
					if (ShouldTrackStatsForTeam(team.Id)) {
						if (!startedGame) {
							startedGame = true;
							stats.ReportGameStarted(_adventureFacade.Level.StartInfo.MapProviderData);
						}
						
						foreach (var commander in _adventureFacade.Commanders.GetForTeam(team.Id)) {
							stats.ReportRecruited(commander.Reference);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reports one turn played for each local team listed in the turn that just ended
		/// (OldTurn), tagged with that team's faction.
		/// </summary>
		private void HandleNewTurn(GamestateFacade.OnNewTurnPayload payload) {
			foreach (AdventureTurnTeamData team in payload.OldTurn.Teams) {
				if (ShouldTrackStatsForTeam(team.TeamId) && TryGetCurrentDomain(out var stats)) {
					ITeamState teamState = _adventureFacade.Teams.Get(team.TeamId);
					stats.ReportTurnPlayed((FactionTypes)teamState.FactionIndex);
				}
			}
		}

		/// <summary>
		/// ShouldTrackStatsForCommander treats a null or empty commander as untracked, so an
		/// unresolved id only skips that side. Both sides are checked independently, so a battle
		/// between two local commanders reports both a victory and a loss.
		/// </summary>
		private void HandleBattleFinalized(SongsOfConquest.Common.Events.Battle.OnBattleFinalizedPayload payload) {
			ICommanderState winner = _adventureFacade.Commanders.Get(payload.WinningCommanderId);
			ICommanderState loser = _adventureFacade.Commanders.Get(payload.LosingCommanderId);

			if (!TryGetCurrentDomain(out var stats))
				return;
			
			if (ShouldTrackStatsForCommander(winner))
				stats.ReportBattleVictory(winner.Reference, payload.QuickBattle);
			if (ShouldTrackStatsForCommander(loser))
				stats.ReportBattleLoss(loser.Reference, payload.QuickBattle);
		}

		private void HandleTeamLost(GamestateFacade.OnTeamLostPayload payload) {
			if (ShouldTrackStatsForTeam(payload.TeamId) && TryGetCurrentDomain(out var stats)) {
				FactionTypes factionType = (FactionTypes)_adventureFacade.Teams.Get(payload.TeamId).FactionIndex;
				stats.ReportGameLost(factionType);
				_playerStatsWriter.SaveToDisk();
			}
		}

		/// <summary>
		/// An unresolved winning partnership reports nothing. Each local team in the partnership
		/// reports its own win and triggers its own save.
		/// </summary>
		private void HandleWinConditionComplete(AdventureGameResult result) {
			IPartnershipState partnership = _adventureFacade.Teams.GetPartnershipByPartnershipId(result.WinningPartnershipId);
			if (partnership == null)
				return;

			if (!TryGetCurrentDomain(out var stats))
				return;

			LevelStartInfo startInfo = _adventureFacade.Level.StartInfo;
			foreach (int teamId in partnership.TeamsInPartnership) {
				// Track each teams stats
				if (ShouldTrackStatsForTeam(teamId)) {
					FactionTypes factionType = (FactionTypes)_adventureFacade.Teams.Get(teamId).FactionIndex;
					stats.ReportGameWon(factionType, _adventureFacade.Level.StartInfo.MapProviderData);
					_playerStatsWriter.SaveToDisk();
					
					// Campaign results are only recorded when the domain is a
					// PlayerStatsCampaigns. isComplete requires every objective from every
					// provider for this team to have progress of at least 1; with no providers or
					// no objectives, All yields true.
					if (startInfo.Mode == AdventureGameMode.Campaign) {
						if (stats is PlayerStatsCampaigns campaignStats) {
							bool isComplete = _objectiveProviders.All(op => op.GetAllForTeam(teamId).All(o => o.progress >= 1));
							
							campaignStats.ReportCampaignMapCompleted(
								startInfo.Campaign.CampaignIdentifier,
								startInfo.Campaign.CampaignLevelIdentifier,
								startInfo.Campaign.CampaignDifficulty,
								_adventureFacade.RoundNumber,
								isComplete);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only XP gains that raise the level count; the level reported is the commander's level at
		/// the time the handler runs.
		/// </summary>
		private void HandleCommanderGainedXP(SongsOfConquest.Client.Logging.EventPayloads.CommanderGainedXpPayload payload) {
			if (payload.LevelsGained > 0 && ShouldTrackStatsForCommander(payload.Commander) && TryGetCurrentDomain(out var stats)) {
				stats.ReportCommanderLevelUp(payload.Commander.Reference, payload.Commander.GetLevel());
			}
		}

		/// <summary>
		/// Covers commanders added during play; starting rosters are reported from
		/// HandleSyncComplete instead.
		/// </summary>
		private void HandleCommanderAdded(ICommanderState commander) {
			if (ShouldTrackStatsForCommander(commander) && TryGetCurrentDomain(out var stats)) {
				stats.ReportRecruited(commander.Reference);
			}
		}

		private void HandleAnyCommand(Fennelia.Networking.ICommandResponse response) {
			switch (response) {
				case BuyTroopsCommand.Response cmd:
					TroopsPurchased(cmd);
					break;
				case PickupArtifactCommand.Response pickupCmd:
					ArtifactPickedUp(pickupCmd);
					break;
			}
		}

		/// <summary>
		/// Only counts Mode 0 purchases with exactly one TroopsToPurchase entry, reporting that
		/// entry together with the response's Cost.
		/// </summary>
		private void TroopsPurchased(BuyTroopsCommand.Response response) {
			if (response.Mode != 0 || response.TroopsToPurchase.Length != 1)
				return;
			
			// Track the purchase
			int teamId;
			// The buying team comes from the troop parent: a commander's team or a map entity's
			// owner; any other parent type is dropped.
			if (response.ParentType == TroopParentType.Commander) {
				teamId = _adventureFacade.Commanders.Get(response.ParentId).TeamId;
			} else if (response.ParentType == TroopParentType.MapEntity) {
				teamId = _adventureFacade.MapEntities.GetOwningTeamId(response.ParentId);
			} else {
				return;
			}
			
			if (ShouldTrackStatsForTeam(teamId) && TryGetCurrentDomain(out var stats))
				stats.ReportTroopPurchased(response.TroopsToPurchase[0], response.Cost);
		}

		private void ArtifactPickedUp(PickupArtifactCommand.Response response) {
			var commander = _adventureFacade.Commanders.Get(response.OwnerId);
			
			// Track the pickup
			if (ShouldTrackStatsForCommander(commander) && TryGetCurrentDomain(out var stats)) {
				IArtifactState artifactState = _adventureFacade.Artifacts.Get(response.ArtifactId);
				stats.ReportArtifactFound(artifactState.Type);
			}
		}

		private bool ShouldTrackStatsForCommander(ICommanderState commander) => commander != null && !commander.GetIsEmpty() && ShouldTrackStatsForTeam(commander.TeamId);
		private bool ShouldTrackStatsForTeam(int teamId) => !_runningFromMapEditor && _adventureFacade.Teams.GetIsLocal(teamId);
		/// <summary>
		/// The mode falls back to Skirmish when the level or its start info is missing. The method
		/// returns false with a null domain when the writer or its Stats is absent, otherwise
		/// whatever TryGetDomain gives for that mode.
		/// </summary>
		private bool TryGetCurrentDomain(out PlayerStatsDomain domain) {
			AdventureGameMode mode = AdventureGameMode.Skirmish;
			if (_adventureFacade?.Level?.StartInfo != null)
				mode = _adventureFacade.Level.StartInfo.Mode;
			
			if (_playerStatsWriter?.Stats != null) {
				return _playerStatsWriter.Stats.TryGetDomain(mode, out domain);
			}
			
			domain = null;
			return false;
		}
	}
}
