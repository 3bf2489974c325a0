/*
 * Recomputes the battle turn order by initiative. The validator accepts any request created by the
 * server, and unlike InitiateBattleCommand it does not also require validation on the server. The
 * builder sorts a copy of the current queue, so the live queue changes only when the
 * UpdateBattleQueueCommand it emits is applied.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Battle;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
	public class InitiativeSortBattleQueueCommand : ICommandContainer
	{
		public class Request: ICommandRequest
		{
			public int CurrentRound;
			public int LastEndTurnRound;

			public Request(int currentRound, int lastEndTurnRound)
			{
				this.CurrentRound = currentRound;
				this.LastEndTurnRound = lastEndTurnRound;
			}
		}
		
		public class RequestValidator : AbstractCommandRequestValidator<InitiativeSortBattleQueueCommand.Request>
		{
			protected override ValidationResult Validate(InitiativeSortBattleQueueCommand.Request request, int clientID, ValidationInfo info)
			{
				return new ValidationResult(info.isServerCreatedRequest);
			}
		}

		public class ResponseBuilder: AbstractBattleCommandResponseBuilder<InitiativeSortBattleQueueCommand.Request>
		{
			[Inject] private readonly IServerBattleFacade _battleFacade;
			[Inject] private readonly IBacteriaLookup _bacteriaLookup;

			protected override void BuildResponse(InitiativeSortBattleQueueCommand.Request request, int clientID)
			{
				// The sorted copy and the request's current round are both passed on to the update
				// command.
				Add(new UpdateBattleQueueCommand.Request(BattleQueueUtilities.InitiativeSort(_battleFacade, _battleFacade.Queue.Copy(), _bacteriaLookup, request.CurrentRound, request.LastEndTurnRound), request.CurrentRound));
			}
		}
	}
}
