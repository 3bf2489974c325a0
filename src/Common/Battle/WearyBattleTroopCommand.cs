using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Battle;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
	/// <summary>
	/// Networking command with the purpose of marking a troop as 'weary'.
	/// This process marks the troop's attacks, movement, etc. as used
	/// and updates its position in the queue.
	/// AKA, ending a troop's turn.
	/// </summary>
	public class WearyBattleTroopCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int BattleTroopId;
			public int CurrentRound;

			/// <summary>
			/// This value is needed for the scenario where a troop has attacked (which ends its turn)
			/// and then delays (also ending its turn). We need to set the last end turn round
			/// so that the queue is in the correct order.
			/// </summary>
			public int LastEndTurnRound;

			public Request(int battleTroopId, int currentRound, int lastEndTurnRound)
			{
				BattleTroopId = battleTroopId;
				CurrentRound = currentRound;
				LastEndTurnRound = lastEndTurnRound;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject] private ICommonBattleFacade _battleFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Only server-made requests pass, so a client can't end a troop's turn directly;
				// an unknown troop id is also rejected.
				return new ValidationResult(info.isServerCreatedRequest &&
				                            _battleFacade.Troops.Get(request.BattleTroopId) != null);
			}
		}

		public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
		{
			[Inject] private IServerBattleFacade _battleFacade;
			[Inject] private IBacteriaLookup _bacteriaLookup;

			protected override void BuildResponse(Request request, int clientID)
			{
				AddBattleResponse(new Response(request.BattleTroopId), true, true);

				int currentRound = _battleFacade.Queue.CurrentRound;

				// The live queue is never edited here; the copy is changed and sent back through
				// UpdateBattleQueueCommand.
				List<QueuedTroop> newQueue = _battleFacade.Queue.Copy() as List<QueuedTroop>;

				// The troop has to be queued for the current round; if not, the response is still
				// sent but the queue stays as it was.
				if (_battleFacade.Queue.IsInRound(request.BattleTroopId, currentRound))
				{
					WearyQueuedTroopInRound(newQueue, request.BattleTroopId, currentRound);
				}
				else
				{
					return; // this troop is going to be removed from the queue. Shouldn't happen, but safety first
				}

				// The queue is re-sorted with the request's round values, not the facade's, so an
				// earlier end of turn in the same round keeps the order right.
				Add(new UpdateBattleQueueCommand.Request(
					BattleQueueUtilities.InitiativeSortWithoutCurrentTroop(_battleFacade, newQueue,
						_bacteriaLookup, request.CurrentRound, request.LastEndTurnRound), request.CurrentRound, false));
			}

			/// <summary>
			/// Removes a troop from their spot in the queue that matches with the round number
			/// </summary>
			private void WearyQueuedTroopInRound(List<QueuedTroop> newQueue, int battleTroopId, int round)
			{
				for (int i = 0; i < newQueue.Count; i++)
				{
					var queuedTroop = newQueue[i];
					// A troop can be queued for more than one round, so only the entry for this
					// round is removed and later rounds keep theirs.
					if (queuedTroop.Id == battleTroopId && queuedTroop.Round == round)
					{
						newQueue.Remove(newQueue[i]);
						break;
					}
				}
			}
		}

		public class Response : ICommandResponse
		{
			public int BattleTroopId;

			public Response(int battleTroopId)
			{
				BattleTroopId = battleTroopId;
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject] private ICommonBattleFacade _battleFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				IBattleTroopState battleTroop = _battleFacade.Troops.Get(response.BattleTroopId);

				// Setting each count to 1 marks the action as used, so the troop can't act again
				// this round.
				battleTroop.AttacksMade = 1;
				battleTroop.MovesTaken = 1;
				battleTroop.RetaliationsMade = 1;
				battleTroop.AttacksOfOpportunityMade = 1;
			}
		}
	}
}
