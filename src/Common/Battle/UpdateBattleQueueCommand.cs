/*
 * Replaces the battle turn queue with a list built on the server. The validator drops requests
 * whose round differs from the queue's LastEndTurnRound and accepts only server-created ones. The
 * builder passes the queue and the reset flag on unchanged and drops the round. The executor can
 * first make the head of the new queue the current troop, then swaps the queue in.
 */
using Fennelia.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenject;

namespace SongsOfConquest.Common.Battle
{
	public class UpdateBattleQueueCommand : ICommandContainer
	{
		public class Request : IDebuggableCommandRequest
		{
			public IList<QueuedTroop> Queue;
			public int CurrentRound;
			public bool ResetCurrentTroopId;

			/// <summary>
			/// Queue must really be a List&lt;QueuedTroop&gt;; Response casts it, and any other
			/// IList, such as an array, throws InvalidCastException there.
			/// </summary>
			public Request(IList<QueuedTroop> queue, int currentRound, bool resetCurrentTroopId = false)
			{
				Queue = queue;
				CurrentRound = currentRound;
				ResetCurrentTroopId = resetCurrentTroopId;
			}
			
			public string GetDebugInfo()
			{
				var sb = new StringBuilder();
				sb.AppendLine($"CurrentRound: {CurrentRound}");
				foreach (var queue in Queue)
				{
					sb.AppendLine(queue.ToString());
				}
				return sb.ToString();
			}
		}
		
		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject] private ICommonBattleFacade _battleFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				//Only update on the correct round, otherwise the message is probably old
				if (_battleFacade.Queue.LastEndTurnRound != request.CurrentRound)
				{
					// Example: if LastEndTurnRound is 5 and the request says 4, validation fails
					// and the queue stays as it is.
					return Fail();
				}
				return new ValidationResult(info.isServerCreatedRequest);
			}
		}

		public class ResponseBuilder : AbstractBattleCommandResponseBuilder<Request>
		{
			protected override void BuildResponse(Request request, int clientID)
			{
				// CurrentRound is used only for validation and does not travel in the Response.
				AddBattleResponse(new Response(request.Queue, request.ResetCurrentTroopId), true);
			}
		}

		public class Response : IDebuggableCommandResponse
		{
			public List<QueuedTroop> Queue;
			public bool ResetCurrentTroopId;

			public Response(IList<QueuedTroop> queue, bool resetCurrentTroopId)
			{
				// The cast does not copy, so the Response holds the same list object the Request
				// held.
				Queue = (List<QueuedTroop>)queue;
				ResetCurrentTroopId = resetCurrentTroopId;
			}
			
			public string GetDebugInfo()
			{
				var sb = new StringBuilder();
				sb.AppendLine($"ResetCurrentTroopId: {ResetCurrentTroopId}");
				foreach (var queue in Queue)
				{
					sb.AppendLine(queue.ToString());
				}
				return sb.ToString();
			}
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject] private ICommonBattleFacade _battleFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				if (response.ResetCurrentTroopId)
				{
					// A null or empty queue leaves CurrentTroopId as it was, even when a reset is
					// asked for.
					if (response.Queue is { Count: > 0 })
					{
						_battleFacade.Queue.CurrentTroopId = response.Queue.First().Id;
					}
				}

				// Setting the current troop before the Replace means it refers to the new queue's
				// first entry.
				_battleFacade.Queue.Replace(response.Queue);
			}
		}
	}
}
