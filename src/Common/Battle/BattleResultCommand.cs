/*
 * Builds and broadcasts the detailed result of a decided battle. The server-created request
 * carries whether FinalizeBattleCommand will follow automatically. The builder fills the shared
 * battle statistics with battle length, each side's outcome and experience gained. It then works
 * out the loser's defended entity, the post-battle actions and the loot, and packs all of it with
 * troop placements and the map into a BattleResult. The response goes to local and remote
 * processing, and only the master client raises the battle-ended event from it.
 */
using Analytics.Events;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Statistics;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Server.Gamestate;
using System;
using System.Linq;
using UnityEngine;
using Zenject;
using ICommonAdventureFacade = SongsOfConquest.Common.Gamestate.ICommonAdventureFacade;

namespace SongsOfConquest.Common.Battle
{
	public class BattleResultCommand : ICommandContainer
	{
		#region General
		#endregion

        #region Server

        #region Request

		public class Request : ICommandRequest
		{
			/// <summary>
			/// Set by BattleGameOverCommand from the same condition that makes it queue
			/// FinalizeBattleCommand.
			/// </summary>
			public bool WillBeAutoFinalized;

			public Request(bool willBeAutoFinalized)
			{
				WillBeAutoFinalized = willBeAutoFinalized;
			}
		}

		#endregion

		#region Request Validator
		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			#region Dependencies
			[Inject] private IServerBattleFacade _facade;
			#endregion

			#region Members
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// An undecided battle here throws instead of returning a failed validation result.
				if (BattleCalculator.GetBattleOutcome(_facade.Commanders.Attacker, _facade.Commanders.Defender, _facade.Troops.All) == BattleOutcome.Inconclusive)
				{
					throw new InvalidOperationException("Outcome cannot be " + BattleOutcome.Inconclusive + " here!");
				}

				// Only server-created requests pass; unlike BattleGameOverCommand, this does not
				// also require validation to be running on the server.
				return new ValidationResult(info.isServerCreatedRequest);
			}
			#endregion
		}

		#endregion

		#region Response Builder

		public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
		{
			#region Dependencies

			[Inject] private IServerBattleFacade _battleFacade;
			[Inject] private IServerAdventureFacade _adventureFacade;
			
			[Inject] private IBattleStatisticsManager _statisticsManager;
			[Inject] private IGameConfig _config;
			[Inject] private IFactionLookup _factionLookup;
			[Inject] private IAiAdventureDifficultySettings _aiAdventureDifficultySettings;
            
            #endregion

            #region Members

            protected override void BuildResponse(Request request, int clientID)
			{
				// The same statistics manager is handed to CalculateGainedXp below.
				var statistics = (BattleStatistics)_statisticsManager.Get();

				// Without statistics the builder returns before adding any response, so no result
				// is broadcast.
				if (statistics == null)
				{
					Debug.LogWarning("Battle statistics is null. Cannot proceed");
					return;
				}
				
				// Example: a battle that started at 300 seconds of adventure time and ends at 345
				// records a length of 45.
				statistics.BattleLengthInSeconds = _adventureFacade.SecondsPassed - statistics.SecondsPassedAtStartOfBattle;
				
				((BattleTeamStatistics)statistics.Attacker).Outcome = BattleCalculator.GetBattleOutcome(_battleFacade.Commanders.Attacker, _battleFacade.Commanders.Defender, _battleFacade.Troops.All);
				((BattleTeamStatistics)statistics.Defender).Outcome = BattleCalculator.GetBattleOutcome(_battleFacade.Commanders.Defender, _battleFacade.Commanders.Attacker, _battleFacade.Troops.All);

				// The losing commander: the defender when the attacker's outcome is Victory. The
				// entity it defends and its loot go to the result, and the post-battle actions are
				// the winning commander's.
				var losingCommander = statistics.Attacker.Outcome == BattleOutcome.Victory
					? _battleFacade.Commanders.Defender
					: _battleFacade.Commanders.Attacker;

				// The winner is simply the other commander. Example: an attacker outcome of Defeat
				// makes the attacker the loser and the defender the winner; only Victory reverses
				// this.
				var winningCommander = losingCommander == _battleFacade.Commanders.Attacker
					? _battleFacade.Commanders.Defender
					: _battleFacade.Commanders.Attacker;

				// Experience is computed for both commanders whatever the outcome, with each call
				// receiving the same facades and settings.
				statistics.Attacker.Commander.XpGained = FinalizeBattleUtility.CalculateGainedXp(_battleFacade.Commanders.Attacker, _statisticsManager,
					_battleFacade, _config, _aiAdventureDifficultySettings, _adventureFacade.Teams, _factionLookup);

				statistics.Defender.Commander.XpGained = FinalizeBattleUtility.CalculateGainedXp(_battleFacade.Commanders.Defender, _statisticsManager,
					_battleFacade, _config, _aiAdventureDifficultySettings, _adventureFacade.Teams, _factionLookup);

				// -1 means the loser defends no adventure entity.
				var defendingEntityId = _adventureFacade.GetDefendedEntity(losingCommander.Id)?.Id ?? -1;
				
				var postBattleActions = FinalizeBattleUtility.GetPostBattleActions(_adventureFacade, defendingEntityId, winningCommander,
					out var mapEntityWasReclaimed, false);

				// Loot is calculated from the losing commander only.
				var loot = FinalizeBattleUtility.CalculateBattleLoot(_adventureFacade, losingCommander);

				// This condition differs from BattleGameOverCommand's: it is true only when every
				// battle team has adventure state with AiMode.Off, and a missing state yields
				// null, which is not Off.
				var mayAutoFinalizeBattle = _battleFacade.Teams.All.All(x => _adventureFacade.Teams.Get(x.Id)?.AiMode == AiMode.Off);

				// The third argument is true only for a quick battle that will not be
				// auto-finalized and where not every team has AI off. Example: a quick battle with
				// one AI team and WillBeAutoFinalized false gives true.
				var battleResult = new BattleResult(_battleFacade.Location, statistics, loot, _battleFacade.IsQuickBattle && !request.WillBeAutoFinalized && !mayAutoFinalizeBattle,
					_battleFacade.AttackerTroopPlacements, _battleFacade.DefenderTroopPlacements, _battleFacade.Level.GetMap(), _battleFacade.Teams.AttackerPostBattleActions, defendingEntityId,
					mapEntityWasReclaimed, postBattleActions.ToArray());

				Add(new Response(battleResult), ResponseProcessType.LocalAndRemote);
			}
            #endregion
        }

        #endregion

        #endregion

        #region Client

        #region Response

        [Serializable]
		public class Response : ICommandResponse
		{
			/// <summary>
			/// Held as the concrete BattleResult so it can be serialized; Result exposes it through
			/// the interface.
			/// </summary>
			[SerializeField] private BattleResult _result; 
			
			public IBattleResult Result => _result;

			public Response(IBattleResult result)
			{
				// The as cast leaves _result null when the given result is not a BattleResult.
				_result = result as BattleResult;
			}
		}

		#endregion

		#region Response Executor

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			#region Dependencies

			[Inject] private IGame _game;
			[Inject] private IBattleEvents _newBattleEvents;
			
			#endregion

			#region Members

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// Non-master clients receive the response without raising the event.
				if (info.isMasterClient)
				{
					_newBattleEvents.BattleEnded(_game, response.Result);
				}
			}

			#endregion
		}

		#endregion
		#endregion
	}
}
