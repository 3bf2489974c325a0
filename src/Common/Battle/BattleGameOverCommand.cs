/*
 * Ends a battle once one side has won. The server-created request passes validation only while the
 * battle is active and the outcome is decided. The builder then marks the battle inactive, picks
 * the winner and loser by whether the defending team has any troops alive, and sends their ids. It
 * also queues a BattleResultCommand request and hides the battle locally. When every battle team
 * is neutral or AI-controlled in the adventure, it queues FinalizeBattleCommand as well. Clients
 * receiving the response only clear the active flag.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
	public class BattleGameOverCommand : ICommandContainer
	{
		#region General
		#endregion

        #region Server

        #region Request

		public class Request : ICommandRequest
		{

		}

		#endregion

		#region Request Validator

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			#region Dependencies

			[Inject] private ICommonBattleFacade _battleFacade;

			#endregion

			#region Members

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// An inactive battle fails, so once the builder clears the flag a repeated
				// game-over request is rejected.
				if (!_battleFacade.IsBattleActive)
				{
					return Fail();
				}

				var battleOutcome = BattleCalculator.GetBattleOutcome(_battleFacade.Commanders.Attacker, _battleFacade.Commanders.Defender, _battleFacade.Troops.All);

				// Clients never accept this request: it passes only when the server both created
				// it and is validating it, and only once BattleCalculator reports a decided
				// outcome.
				return new ValidationResult(info.isServerCreatedRequest && info.isValidatingOnServer && battleOutcome != BattleOutcome.Inconclusive);
			}

			#endregion
		}

		#endregion

		#region Response Builder

		public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
		{
			#region Dependencies
			[Inject] private ICommonBattleFacade _battleFacade;
			[Inject] private ICommonAdventureFacade _adventureFacade;
			#endregion

			#region Members

			protected override void BuildResponse(Request request, int clientID)
			{
				_battleFacade.IsBattleActive = false;

				// The winner test looks only at the defenders: zero living defending troops gives
				// the win to the attacker, and any other count gives it to the defender.
				var winningCommander = _battleFacade.Troops.AliveTroopsForTeam(_battleFacade.Teams.DefendingTeam.Id) == 0
					? _battleFacade.Commanders.Attacker
					: _battleFacade.Commanders.Defender;
				
				var losingCommander = winningCommander == _battleFacade.Commanders.Attacker
					? _battleFacade.Commanders.Defender
					: _battleFacade.Commanders.Attacker;
				
				AddBattleResponse(new Response(winningCommander.Id, losingCommander.Id));
				
				// A team with no adventure state also counts, since null != AiMode.Off is true; a
				// single non-neutral team with AiMode.Off blocks automatic finalization.
				var mayAutoFinalizeBattle = _battleFacade.Teams.All.All(x =>
				{
					var adventureTeamState = _adventureFacade.Teams.Get(x.Id);
					
					return adventureTeamState?.GetIsNeutral() == true || adventureTeamState?.AiMode != AiMode.Off;
				});
				
				Add(new BattleResultCommand.Request(mayAutoFinalizeBattle));

				// Hiding the battle is processed only locally and is not sent to remote clients.
				Add(new HideBattleCommand.Response(_battleFacade.Teams.AttackingTeam.Id, _battleFacade.Teams.DefendingTeam.Id), ResponseProcessType.LocalOnly);

				// Otherwise this builder queues no finalization request.
				if (mayAutoFinalizeBattle)
				{
					Add(new FinalizeBattleCommand.Request());
				}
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
			public int WinningCommanderId;
			public int LosingCommanderId;

			public Response(int winningCommanderId, int losingCommanderId)
			{
				WinningCommanderId = winningCommanderId;
				LosingCommanderId = losingCommanderId;
			}
		}

		#endregion

		#region Response Executor

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			#region Dependencies
			
			[Inject] private ICommonBattleFacade _battleFacade;

			#endregion

			#region Members

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// Mirrors the builder's first step so clients also stop treating the battle as
				// active.
				_battleFacade.IsBattleActive = false;
			}

			#endregion
		}

		#endregion

		#endregion
	}
}
