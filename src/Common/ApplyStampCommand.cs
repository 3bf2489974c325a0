/*
 * Server-only command that applies a map entity's stamp. The builder first asks for commanders
 * standing on the stamp's blocking points to be moved, then emits a response. Each executor turns
 * that response into an IStampApplier.Apply call with the stamp's value updates. The server
 * applies with no effect, while other executors pass the requested effect so visuals and sound
 * play there.
 */
using Fennelia.Cartography;
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using System.Linq;
using UnityEngine;
using Zenject;
namespace SongsOfConquest.Common
{
	public class ApplyStampCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int TeamId;

			public int MapEntityId;

			public ContextIdentifier Context;

			public ApplyStampEffect Effect;
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Accepted only when the server both created the request and is validating it; a
				// request sent by a client fails.
				if (info.isServerCreatedRequest && info.isValidatingOnServer)
				{
					return AbstractCommandRequestValidator<Request>.Succeed();
				}
				return AbstractCommandRequestValidator<Request>.Fail();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override void Build(Request request, int clientID)
			{
				// The move request is added only for the Adventure context and an existing entity,
				// and it is added before the response. The response itself is added in every case.
				if (request.Context == ContextIdentifier.Adventure && _adventureFacade.MapEntities.Exists(request.MapEntityId))
				{
					IMapEntity mapEntity = _adventureFacade.MapEntities.Get(request.MapEntityId);
					// Collects positions from the blocking value updates only. For example, a
					// stamp updating four points, two of them blocking, yields a two-point list,
					// which is passed along with the entity's position.
					var list = (from x in mapEntity.GetComponent<IStampComponent>().GetValueUpdates()
						where x.isBlocking
						select x.position.ToVector2Int()).ToList();
					Add(new MoveCommandersFromPointsCommand.Request(request.TeamId, list, mapEntity.Position));
				}
				Add(new Response
				{
					MapEntityId = request.MapEntityId,
					Context = request.Context,
					Effect = request.Effect
				}, Fennelia.Networking.Commands.ResponseProcessType.MainStateQueue);
			}
		}

		public class Response : ICommandResponse
		{
			public int MapEntityId;

			public ContextIdentifier Context;

			public ApplyStampEffect Effect;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			[Inject]
			private IStampApplier _stampApplier;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				IMapEntity mapEntity = _adventureFacade.MapEntities.Get(response.MapEntityId);
				// A missing entity is logged instead of applied, so nothing changes on this side.
				if (mapEntity != null)
				{
					CartographyValueUpdate[] valueUpdates = mapEntity.GetComponent<IStampComponent>().GetValueUpdates();
					// On the server the effect is replaced with None, so only non-server executors
					// show and play the stamp effect.
					_stampApplier.Apply(valueUpdates, info.isServer ? ApplyStampEffect.None : response.Effect);
				}
				else
				{
					Debug.LogError(string.Format("No Map Entity was found with id {0}! This is probably a race condition and should be investigated.", response.MapEntityId));
				}
			}
		}
	}
}
