/*
 * Applies a list of changes to every stop sign on the map that carries a given identifier, then
 * marks the affected map cache points dirty. Only the server may send it. The builder resolves the
 * identifier to entity ids once, so the response carries ids and each executor looks the entities
 * up directly instead of searching again.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class SyncStopSignCommand : ICommandContainer
    {
        public const byte NoStopSignFound = 1;

        public class Request : ICommandRequest
        {
            /// <summary>
            /// Matched by value against each stop sign component's Identifier, not used as an
            /// entity id.
            /// </summary>
            public string identifier;
            public List<StopSignChange> changes;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Requests from clients fail here whatever they contain.
                if (!info.isServerCreatedRequest)
                {
                    return Fail();
                }

                // Stop signs are matched by identifier, so one request can change every sign that
                // shares it; a server request fails only when no sign at all carries that identifier.
                var foundStopSigns = FindAllStopSigns(_adventureFacade, request.identifier);

                if (foundStopSigns == null || foundStopSigns.Length == 0)
                {
                    return Fail(NoStopSignFound);
                }
                return Succeed();
            }

            /// <summary>
            /// Scans every entity with a stop sign component and keeps those whose Identifier
            /// equals the given string; an empty array means no match. The validator and the
            /// builder both call this, so they apply the same matching rule.
            /// </summary>
            public static IMapEntity[] FindAllStopSigns(ICommonAdventureFacade adventureFacade, string identifier)
            {
                return adventureFacade.MapEntities.GetAllEntitiesWithComponent<IStopSignComponent>()
                    .Where(x => x.GetComponent<IStopSignComponent>().Identifier == identifier).ToArray();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                var foundMapEntities = RequestValidator.FindAllStopSigns(_adventureFacade, request.identifier);

                Add(new Response
                {
                    mapEntityIds = foundMapEntities.Select(x => x.Id).ToArray(),
                    changes = request.changes
                });
            }
        }

        public class Response : ICommandResponse
        {
            public int[] mapEntityIds;
            public List<StopSignChange> changes;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // An id whose entity can no longer be found is skipped instead of failing the
                // whole response.
                foreach (var entityId in response.mapEntityIds)
                {
                    var mapEntity = _adventureFacade.MapEntities.Get(entityId);
                    if (mapEntity == null) continue;

                    var stopSign = mapEntity.GetComponent<IStopSignComponent>();

                    // Changes are applied one by one in list order to each sign.
                    foreach (var change in response.changes)
                    {
                        stopSign.ApplyChange(change);
                    }

                    // An entity with blocking points marks all of those points dirty; any other
                    // entity marks only its own position.
                    if (mapEntity.TryGetComponent(out ILocationComponent location) && location.CalculatedBlockingPoints.Length > 0)
                    {
                        _adventureFacade.Level.SetMapEntityCachePointsAsDirty(location.CalculatedBlockingPoints);
                    }
                    else
                    {
                        _adventureFacade.Level.SetMapEntityCachePointAsDirty(mapEntity.Position);
                    }
                }
            }
        }
    }
}
