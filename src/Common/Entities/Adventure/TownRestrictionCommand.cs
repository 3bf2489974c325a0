/*
 * Adds or removes a restriction on a town entity, for either players or AI. The validator requires
 * the entity to exist and to carry the restrictions component for the chosen target. It then
 * accepts only server-created requests validated on the server. The builder broadcasts the request
 * fields unchanged, and each receiver's executor toggles the restriction on the matching
 * component.
 */
using System;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class TownRestrictionCommand : ICommandContainer
	{
		public class Request : ICommandRequest
		{
			public int MapEntityId;
			public TownRestrictionTarget Target;
			public TownRestrictions Restriction;
			public TownRestrictionOperator Operator;
		}

		public class RequestValidator : AbstractCommandRequestValidator<Request>
		{
			[Inject] private ICommonAdventureFacade _adventureFacade;

			protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
			{
				var entity = _adventureFacade.MapEntities.Get(request.MapEntityId);

				// A missing entity fails validation here, so the executor can look it up without a
				// null check.
				if (entity == null) {
					return Fail();
				}

				// Each target needs its own component; an unknown target throws instead of
				// failing.
				switch (request.Target) {
					case TownRestrictionTarget.Player:
						if (!entity.HasComponent<IPlayerTownRestrictionsComponent>()) {
							return Fail();
						}

						break;
					case TownRestrictionTarget.Ai:
						if (!entity.HasComponent<IAITownRestrictionsComponent>()) {
							return Fail();
						}

						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(request.Target), request.Target, null);
				}

				return new ValidationResult(info.isValidatingOnServer && info.isServerCreatedRequest);
			}
		}

		public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
		{
			protected override void Build(Request request, int clientID)
			{
				// Broadcast so every receiver applies the same restriction change to its copy of
				// the entity.
				Add(new Response
						{
							MapEntityId = request.MapEntityId,
							Target = request.Target,
							Restriction = request.Restriction,
							Operator = request.Operator
						},
						ResponseProcessType.Broadcast);
			}
		}

		public class Response : ICommandResponse
		{
			public int MapEntityId;
			public TownRestrictionTarget Target;
			public TownRestrictions Restriction;
			public TownRestrictionOperator Operator;
		}

		public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
		{
			[Inject] private ICommonAdventureFacade _adventureFacade;

			protected override void Execute(Response response, ExecutorInfo info)
			{
				var entity = _adventureFacade.MapEntities.Get(response.MapEntityId);

				// There is no default branch, since the validator has already thrown for unknown
				// targets.
				switch (response.Target) {
					case TownRestrictionTarget.Player:
						var playerComponent = entity.GetComponent<IPlayerTownRestrictionsComponent>();
						// Only the Add operator passes true; any other operator value passes
						// false, clearing the restriction.
						playerComponent.SetRestriction(response.Restriction, response.Operator == TownRestrictionOperator.Add);
						break;
					case TownRestrictionTarget.Ai:
						var aiComponent= entity.GetComponent<IAITownRestrictionsComponent>();
						aiComponent.SetRestriction(response.Restriction, response.Operator == TownRestrictionOperator.Add);
						break;
				}
			}
		}
	}
}
