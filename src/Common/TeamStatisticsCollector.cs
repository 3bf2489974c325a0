/*
 * Builds per-team, per-round statistics and game analytics from adventure commands, battle
 * results, random events and turn changes. Initialize subscribes to the command facade events and,
 * when hosting, to server changes, which in turn hook the server's AI turn reports; Dispose undoes
 * all of these. Battles and random events are added to the current round's data. Each new turn
 * records timestamps, game phase, commanders, towns, army value, income and unspent resources for
 * non-neutral teams. On the client, wins, losses and phase changes are sent to the game events
 * with an average of recent AI turn times. Tick counts whole seconds of playtime once the game has
 * started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Analytics;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Statistics;
using Fennelia.Networking;
using Unity.Mathematics;
using UnityEngine;
using Zenject;
using IGameEvents = Analytics.Events.IGameEvents;

namespace SongsOfConquest.Common
{
    public class TeamStatisticsCollector : IInitializable, IDisposable, ITickable
    {
        private readonly IGame                     _game;
        private readonly ICommonAdventureFacade    _commonFacade;
        private readonly IFactionLookup            _factionLookup;
        private readonly IGameEvents               _gameEvents;
        private readonly BindingLocation           _bindingLocation;
        /// <summary>
        /// Set only by HandleServerChanged, so it stays null when not hosting or before a server
        /// arrives; Dispose checks it for that reason.
        /// </summary>
        private          IAiAnalyticsEvents        _aiAnalyticsEvents;
        /// <summary>
        /// All ResourceType values, filled once in the constructor; their order sets the order of
        /// entries in Income and UnspentResources each turn.
        /// </summary>
        private          ResourceType[]            _resourceTypes;

        /// <summary>
        /// Seconds left until the next whole second of playtime is counted; starting at 1 means the
        /// first second is added one second after the game starts.
        /// </summary>
        private float _playtimeTimer = 1;

        /// <summary>
        /// Maps team id to a five-slot ring of AI turn reasoning times in seconds, indexed by round
        /// number modulo 5; a zero slot counts as empty when averaging.
        /// </summary>
        private readonly Dictionary<int, double[]> _aiTurnReasoningDuration = new Dictionary<int, double[]>();

        [Inject]
        public TeamStatisticsCollector(
            IGame                  game,
            ICommonAdventureFacade commonFacade,
            IFactionLookup         factionLookup,
            IGameEvents            gameEvents,
            BindingLocation        bindingLocation
        )
        {
            _game            = game;
            _commonFacade    = commonFacade;
            _factionLookup   = factionLookup;
            _gameEvents      = gameEvents;
            _bindingLocation = bindingLocation;
            _resourceTypes   = (ResourceType[])Enum.GetValues(typeof(ResourceType));
        }

        public void Initialize()
        {
            _commonFacade.Commands.OnBattleResult += HandleBattleResult;
            _commonFacade.Commands.OnRandomEvent  += HandleRandomEvent;
            _commonFacade.Commands.OnNewTurn      += HandleNewTurn;
            _commonFacade.Commands.OnCommand      += HandleAnyCommand;
            // Server changes are followed only when hosting; Dispose repeats the same check when
            // removing the handler.
            if (_game.isHosting)
            {
                _game.OnServerChanged += HandleServerChanged;
            }
        }

        public void Dispose()
        {
            _commonFacade.Commands.OnBattleResult -= HandleBattleResult;
            _commonFacade.Commands.OnRandomEvent  -= HandleRandomEvent;
            _commonFacade.Commands.OnNewTurn      -= HandleNewTurn;
            _commonFacade.Commands.OnCommand      -= HandleAnyCommand;

            if (_game.isHosting)
            {
                _game.OnServerChanged -= HandleServerChanged;
            }

            if (_aiAnalyticsEvents != null)
            {
                _aiAnalyticsEvents.OnTurnReport -= HandleAiTurnReport;
            }

            _aiTurnReasoningDuration.Clear();
        }

        private void HandleServerChanged(IServer server)
        {
            // A null server leaves any existing AI events subscription in place.
            if (server == null)
            {
                return;
            }

            // The handler is removed from the previous server's events first, so after a switch
            // each report is handled once.
            if (_aiAnalyticsEvents != null)
            {
                _aiAnalyticsEvents.OnTurnReport -= HandleAiTurnReport;
            }
            _aiAnalyticsEvents              =  server.Context.GetInstance<IAiAnalyticsEvents>();
            _aiAnalyticsEvents.OnTurnReport += HandleAiTurnReport;
        }

        private void HandleAnyCommand(ICommandResponse response)
        {
            switch (response)
            {
                // Instant battles count as quick battles for both sides; the loser is registered
                // before the winner, in the same order as HandleBattleResult.
                case InstantBattleCommand.Response battleResponse:
                    RegisterBattleLost(battleResponse.losingTeamId, true);
                    RegisterBattleWon(battleResponse.winningTeamId, true);
                    break;

                case WinConditionCompletedCommand.Response winConditionCompletedResponse:
                    TrySendVictoryEvent(winConditionCompletedResponse);
                    break;

                case LoseConditionFulfilledCommand.Response loseConditionFulfilledResponse:
                    TrySendLossEvent(loseConditionFulfilledResponse);
                    break;
            }
        }

        private void TrySendVictoryEvent(WinConditionCompletedCommand.Response winConditionCompletedResponse)
        {
            // Game-over analytics are sent only where the binding location is Client.
            if (_bindingLocation != BindingLocation.Client)
            {
                return;
            }

            IClientAdventureFacade adventureFacade = _game.client.Context.GetInstance<IClientAdventureFacade>();
            // A missing partnership gives an empty array, so the check below returns without
            // sending anything.
            int[]                  partnership     = adventureFacade.Teams.GetPartnershipByPartnershipId(winConditionCompletedResponse.WinningPartnershipId)?.TeamsInPartnership ?? Array.Empty<int>();
            int[]                  localTeams      = partnership.Where(teamId => adventureFacade.Teams.GetIsLocal(teamId)).ToArray();

            if (!localTeams.Any())
            {
                return;
            }

            // When several local teams share the winning partnership, only the first is reported.
            int teamId = localTeams.First();
            _gameEvents.ClientGameOver(_game, adventureFacade, teamId, Analytics.GameOverReason.Victory, winConditionCompletedResponse.Condition.ToString(), GetAverageAiTurnTimeInSeconds(teamId));
        }

        private void TrySendLossEvent(LoseConditionFulfilledCommand.Response loseConditionFulfilledResponse)
        {
            if (_bindingLocation != BindingLocation.Client)
            {
                return;
            }

            IClientAdventureFacade adventureFacade = _game.client.Context.GetInstance<IClientAdventureFacade>();
            // Losses of teams that are not local are not reported.
            if (!adventureFacade.Teams.GetIsLocal(loseConditionFulfilledResponse.TeamId))
            {
                return;
            }

            _gameEvents.ClientGameOver(_game, adventureFacade, loseConditionFulfilledResponse.TeamId, Analytics.GameOverReason.Loss, loseConditionFulfilledResponse.Condition.ToString(), GetAverageAiTurnTimeInSeconds(loseConditionFulfilledResponse.TeamId));
        }

        private void HandleRandomEvent(RandomEventResult result)
        {
            // Unknown or neutral teams keep no statistics.
            ITeamState team = _commonFacade.Teams.Get(result.TeamId);
            if (team == null || team.GetIsNeutral())
            {
                return;
            }

            team.Statistics.GetRoundData(_commonFacade.Teams.CurrentRound).RandomEvents.Add(result);
        }

        private void HandleBattleResult(IBattleResult result)
        {
            // Replayed battles add nothing to the statistics.
            if (result.Statistics.WasReplayBattle)
            {
                return;
            }

            // The winner is the side with Victory and the loser the side with Defeat; in both
            // lookups the defender is chosen when the attacker does not match.
            IBattleTeamStatistics winningTeamStatistics = result.Statistics.Attacker.Outcome == BattleOutcome.Victory ? result.Statistics.Attacker : result.Statistics.Defender;
            IBattleTeamStatistics losingTeamStatistics  = result.Statistics.Attacker.Outcome == BattleOutcome.Defeat ? result.Statistics.Attacker : result.Statistics.Defender;

            RegisterBattleLost(losingTeamStatistics.TeamId, result.Statistics.WasQuickBattle);
            RegisterBattleWon(winningTeamStatistics.TeamId, result.Statistics.WasQuickBattle);
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            // Calculate the timestamps for each round
            payload.OldTurn.Teams.ForEach(x => _commonFacade.Teams.Get(x.TeamId).Statistics.GetRoundData(payload.OldRoundNumber).SecondsPassedAtEndOfTurn = _commonFacade.SecondsPassed);
            // The end time goes to the old round of the old turn's teams and the start time to the
            // new round of the new turn's teams, both taken from the same SecondsPassed reading.
            payload.NewTurn.Teams.ForEach(x => _commonFacade.Teams.Get(x.TeamId).Statistics.GetRoundData(payload.NewRoundNumber).SecondsPassedAtStartOfTurn = _commonFacade.SecondsPassed);

            foreach (AdventureTurnTeamData turn in payload.NewTurn.Teams)
            {
                ITeamState team = _commonFacade.Teams.Get(turn.TeamId);
                if (team == null || team.GetIsNeutral())
                {
                    continue;
                }

                TeamStatisticsRoundState roundData        = team.Statistics.GetRoundData(payload.NewRoundNumber);
                // Last round's data, clamped so round 0 compares with itself: max(0, 0 - 1) = 0.
                TeamStatisticsRoundState oldRoundData     = team.Statistics.GetRoundData(math.max(0, payload.NewRoundNumber - 1));
                GamePhase                previousGamePhase = oldRoundData.GamePhase;
                GamePhase                currentGamePhase  = team.CalculateGamePhase();
                // The stored phase only moves forward; if CalculateGamePhase returns an earlier
                // phase than last round, the previous phase is kept.
                bool                     phaseHasChanged   = currentGamePhase > previousGamePhase;
                roundData.GamePhase = phaseHasChanged ? currentGamePhase : previousGamePhase;

                // On entering a phase later than Early, the client reports the phase one value
                // below the new one as finished.
                if (currentGamePhase > GamePhase.Early && phaseHasChanged && _bindingLocation == BindingLocation.Client)
                {
                    _gameEvents.ReportGamePhaseOver(_game, team.Id, currentGamePhase - 1, GetAverageAiTurnTimeInSeconds(team.Id));
                }

                ICommanderState[] commanders = _commonFacade.Commanders.GetForTeam(team.Id, false, false);
                roundData.AliveWielderCount = commanders.Length;
                // Zero when the team has no commanders, since Max on an empty array would throw.
                roundData.WielderMaxLevel   = commanders.Length > 0 ? commanders.Max(x => x.Level) : 0;
                int count = 0;
                // Towns and settlements are counted together into one number.
                count += _commonFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(team.Id, MapEntityCategory.Town).Count();
                count += _commonFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(team.Id, MapEntityCategory.Settlement).Count();
                roundData.TownOrSettlementCount = count;
                // Army value is every commander's army value plus the value of troops stored in
                // each owned map entity, priced by troop type and stack size.
                int armyValue = commanders.Sum(commander =>
                {
                    return _commonFacade.Commanders.GetArmyValue(commander.Id);
                });
                int entityValue = 0;
                foreach (IMapEntity entity in _commonFacade.MapEntities.GetAllOwnedEntities(team.Id))
                {
                    ITroopState[] storedTroops = _commonFacade.MapEntities.GetStoredTroops(entity);
                    if (storedTroops.Length == 0)
                    {
                        continue;
                    }

                    entityValue += storedTroops.Sum(troop => _factionLookup.GetTroopValue(troop.Reference, troop.Stats.Size));
                }

                roundData.ArmyValue = armyValue + entityValue;

                // Both lists are cleared before refilling, so processing a round again overwrites
                // it, leaving one entry per resource type in _resourceTypes order.
                roundData.Income.Clear();
                foreach (ResourceType resourceType in _resourceTypes)
                {
                    roundData.Income.Add(_commonFacade.Teams.GetIncome(team.Id, resourceType));
                }

                roundData.UnspentResources.Clear();
                foreach (ResourceType resourceType in _resourceTypes)
                {
                    roundData.UnspentResources.Add(team.Resources.GetResource(resourceType).Copy());
                }
            }
        }

        private void HandleAiTurnReport(AiTurnReportPayload payload)
        {
            // The first report for a team creates its ring; later reports overwrite the slot for
            // their round. Example: rounds 3 and 8 both map to slot 3, so only the latest five
            // rounds are kept.
            if (!_aiTurnReasoningDuration.TryGetValue(payload.Team.Id, out double[] aiTurnsReasoningDurationInSeconds))
            {
                aiTurnsReasoningDurationInSeconds = new double[5];
                aiTurnsReasoningDurationInSeconds[payload.RoundNumber % 5] = payload.ElapsedTurnTime.TotalSeconds;
                _aiTurnReasoningDuration.Add(payload.Team.Id, aiTurnsReasoningDurationInSeconds);
                return;
            }

            aiTurnsReasoningDurationInSeconds[payload.RoundNumber % 5] = payload.ElapsedTurnTime.TotalSeconds;
        }

        /// <summary>
        /// Averages only the non-zero slots. Example: slots {2.0, 0, 4.0, 0, 0} give (2 + 4) / 2 =
        /// 3 seconds; a team with no reports gives 0.
        /// </summary>
        private float GetAverageAiTurnTimeInSeconds(int teamId)
        {
            float averageTime = 0;

            if (_aiTurnReasoningDuration.TryGetValue(teamId, out _))
            {
                int numberOfValuesCounted = 0;
                float runningTotalAiTurnReasoningTime = 0;
                foreach (double time in _aiTurnReasoningDuration[teamId])
                {
                    // Zero marks an unfilled slot, so a recorded turn time of exactly zero is left
                    // out as well.
                    if (time == 0)
                    {
                        continue;
                    }

                    numberOfValuesCounted++;
                    runningTotalAiTurnReasoningTime += (float)time;
                }

                // When every slot is zero, the result is 0 rather than a division by zero.
                averageTime = numberOfValuesCounted == 0 ? 0 : runningTotalAiTurnReasoningTime / numberOfValuesCounted;
            }

            return averageTime;
        }

        private void RegisterBattleLost(int teamId, bool wasQuickBattle)
        {
            ITeamState team = _commonFacade.Teams.Get(teamId);
            if (team == null || team.GetIsNeutral())
            {
                return;
            }

            // Counts go to the round that CurrentRound names when the result arrives.
            TeamStatisticsRoundState roundData = team.Statistics.GetRoundData(_commonFacade.Teams.CurrentRound);
            roundData.LostBattles++;
            if (wasQuickBattle)
            {
                // A quick battle is counted once for each non-neutral side, so a quick battle
                // between two players adds one to each team's QuickBattles.
                roundData.QuickBattles++;
            }
        }

        private void RegisterBattleWon(int teamId, bool wasQuickBattle)
        {
            ITeamState team = _commonFacade.Teams.Get(teamId);
            if (team == null || team.GetIsNeutral())
            {
                return;
            }

            TeamStatisticsRoundState roundData = team.Statistics.GetRoundData(_commonFacade.Teams.CurrentRound);
            roundData.WonBattles++;
            if (wasQuickBattle)
            {
                roundData.QuickBattles++;
            }
        }

        public void Tick()
        {
            if (_commonFacade.IsGameStarted)
            {
                // Example: with 0.4 s frames the timer reads 0.6, 0.2, then -0.2, so it resets to
                // 1 and playtime gains one second.
                _playtimeTimer -= Time.deltaTime;

                if (_playtimeTimer <= 0)
                {
                    _playtimeTimer              =  1;
                    _commonFacade.PlaytimeInSeconds += 1;
                }
            }
        }
    }
}
