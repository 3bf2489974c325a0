/*
 * Shows or hides every story actor with a given name. The validator checks that such an actor
 * exists and that the request came from the server. For each match, the builder queues a
 * location-status request plus a response aimed at one team's client. The executor for that
 * response sets the actor's visibility, optionally suppressing the effect.
 */
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class StoryActorCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int TeamId;
			public string Identifier;
			public bool IsVisible;
			public bool SuppressEffect;
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			public const byte NoSuchActorFound = 10;
			[Inject] private ICommonAdventureFacade _adventureFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				// Any stops at the first entity whose story actor name equals the identifier.
				var any = _adventureFacade.MapEntities.GetAllEntitiesWithComponent<IStoryActorComponent>()
				   .Select(x => x.GetComponent<IStoryActorComponent>())
				   .Any(x => x.Name == request.Identifier);

				if (!any) {
					// Failure code 10 tells callers the name matched no actor.
					return Fail(NoSuchActorFound);
				}

				// A matching name is not enough: the request must also be server-created and
				// validated on the server.
				return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			[Inject] private ICommonAdventureFacade _adventureFacade;

			protected override void Build(Request request, int clientID)
			{
				// The client is resolved once from TeamId, and only the visibility response is
				// addressed to it.
				int clientId = _adventureFacade.Teams.GetClientForTeam(request.TeamId);
				// Several entities can share a name, so all matches are collected and each gets
				// its own pair of commands.
				var actors = _adventureFacade.MapEntities.GetAllEntitiesWithComponent<IStoryActorComponent>()
				   .Where(x => x.GetComponent<IStoryActorComponent>().Name == request.Identifier).ToArray();

				foreach (var actor in actors) {
					Add(new SetMapEntityLocationStatusCommand.Request
					{
						MapEntityId = actor.Id,
						Status = request.IsVisible ? LocationComponentStatus.Visible : LocationComponentStatus.Hidden
					});
					Add(new Response
					{
						MapEntityId = actor.Id,
						IsVisible = request.IsVisible,
						SuppressEffect = request.SuppressEffect
					}, clientId: clientId);
				}
			}
		}

		public class Response : ICommandResponse
		{
			public int MapEntityId;
			public bool IsVisible;
			public bool SuppressEffect;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject] private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				// The entity id came from an actor found by the builder, so the lookup expects a
				// story actor component.
				_adventureFacade.MapEntities.Get(response.MapEntityId)
								.GetComponent<IStoryActorComponent>()
								.SetIsVisible(response.IsVisible, response.SuppressEffect);
			}
		}
	}
}
