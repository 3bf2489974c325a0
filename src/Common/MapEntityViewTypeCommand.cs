/*
 * Sets the view type of a map entity's view component. Any request passes validation, and the
 * builder copies the entity id and type into a main-state-queue response. The executor looks the
 * entity up and sets the type on its view component.
 */
using Fennelia.Networking;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using System;
using Zenject;
namespace SongsOfConquest.Common
{
	public class MapEntityViewTypeCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int MapEntityId;

			public ViewComponent.ViewType Type;

			public Request(int mapEntityId, ViewComponent.ViewType type)
			{
				MapEntityId = mapEntityId;
				Type = type;
			}
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Every request is accepted, with no check of the entity id or the client.
				return AbstractCommandRequestValidator<Request>.Succeed();
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			protected override void Build(Request request, int clientID)
			{
				Add(new Response
				{
					MapEntityId = request.MapEntityId,
					Type = request.Type
				}, Fennelia.Networking.Commands.ResponseProcessType.MainStateQueue);
			}
		}

		public class Response : ICommandResponse
		{
			public int MapEntityId;

			public ViewComponent.ViewType Type;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject]
			private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// An entity without a view component is skipped through the null-conditional call.
				_adventureFacade.MapEntities.Get(response.MapEntityId).GetComponent<IViewComponent>()?.SetType(response.Type);
			}
		}
	}
}
