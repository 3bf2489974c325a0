/*
 * Unclaims a map entity by reusing ClaimMapEntityCommand's response with the Unclaim action. The
 * validator accepts any server-created request. The builder records the current owning team and
 * claim status as the previous values, and sets the new team and interactor to -1.
 */
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class UnclaimMapEntityCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int MapEntityId;

			public Request(int mapEntityId)
			{
				MapEntityId = mapEntityId;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Unlike the other commands here, this does not also require validation to run on
				// the server.
				return new ValidationResult(info.isServerCreatedRequest);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject] private ICommonAdventureFacade _facade;

			protected override void Build(Request request, int clientID)
			{
				var neutralTeam = _facade.Teams.All.FirstOrDefault(x => x.GetIsNeutral())?.Id ?? -1;
				var mapEntity = _facade.MapEntities.Get(request.MapEntityId);
				// The entity must exist and have a claimable component, because its status is read
				// here before the broadcast.
				var claimable = mapEntity.GetComponent<IClaimableComponent>();
				// Passing -1 as the new team and interactor means the entity is left without an
				// owner and with no commander acting.
				Add(new ClaimMapEntityCommand.Response(newTeamId: -1,
														interactorId: -1,
														previousOwnerTeamId: _facade.MapEntities.GetOwningTeamId(mapEntity.Id),
														mapEntityId: request.MapEntityId,
														action: ClaimMapEntityAction.Unclaim,
														previousState: claimable.Status,
														newState: MapEntityClaimState.Claimed),
					ResponseProcessType.Broadcast);
			}
		}
	}
}
