/*
 * Sends an attacking commander id, a defending commander id and a join type from a server-created
 * request into an identical response. The validator rejects any request that the server did not
 * create. The builder copies the three fields unchanged. The executor's Execute method has an
 * empty body, so running the response changes no state.
 */
using System;
using Fennelia.Networking;

namespace SongsOfConquest.Common.Adventure.FightOrFlight
{

	public class HostileOffersToJoinCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int AttackingCommanderId;
			public int DefendingCommanderId;
			public HostileJoinType Type;

			public Request(int attackingCommanderId, int defendingCommanderId, HostileJoinType type)
			{
				AttackingCommanderId = attackingCommanderId;
				DefendingCommanderId = defendingCommanderId;
				Type = type;
			}
		}

		public class Response : ICommandResponse
		{
			public int AttackingCommanderId;
			public int DefendingCommanderId;
			public HostileJoinType Type;

			public Response(int attackingCommanderId, int defendingCommanderId, HostileJoinType type)
			{
				AttackingCommanderId = attackingCommanderId;
				DefendingCommanderId = defendingCommanderId;
				Type = type;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Only requests created by the server pass. This validator does not check whether
				// validation is running on the server.
				if (!info.isServerCreatedRequest)
				{
					return Fail();
				}
				return Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			protected override void Build(Request request, int clientID)
			{
				Add(new Response(request.AttackingCommanderId, request.DefendingCommanderId, request.Type));
			}
		}

		public class ResponseExecutor : ICommandResponseExecutor
		{
			public void Execute(ICommandResponse response, ExecutorInfo info)
			{
			}
		}
	}
}
