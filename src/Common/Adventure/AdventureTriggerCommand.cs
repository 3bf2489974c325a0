/*
 * Lets the server ask the adventure trigger system to fire what lies at a position for an
 * interactor. Clients cannot send it, because the validator accepts only server-created requests.
 */
using Fennelia.Networking;
using SongsOfConquest.Server;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
	public class AdventureTriggerCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int InteractorId;
			public Vector2Int Position;
			public Vector2Int StartingPosition;

			public Request(int interactorId, Vector2Int position, Vector2Int startingPosition)
			{
				InteractorId = interactorId;
				Position = position;
				StartingPosition = startingPosition;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				return new ValidationResult(info.isServerCreatedRequest);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject(Id = "adventure")]
			ITriggerSystem _triggerSystem;

			protected override void Build(Request request, int clientID)
			{
				// The builder adds no responses itself. It passes itself to TryTrigger along with
				// the interactor and both positions.
				_triggerSystem.TryTrigger(request.InteractorId, request.Position, request.StartingPosition, this);
			}
		}
	}
}
