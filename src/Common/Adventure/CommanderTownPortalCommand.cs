/*
 * Lets a commander open a portal that leads to spawn points near each town and settlement its team
 * owns. The validator checks the commander, the client, a free spawn point at the commander's
 * position, and that at least one destination exists. For the destination check it reuses the
 * builder's static FindDestinations, so both sides compute destinations the same way. The builder
 * creates a new map entity next to the commander and fills its teleport, team and colour component
 * data. It then queues a creation response after network synchronization and a local Response with
 * the portal position, whose executor signals a special effect there. Throughout, a spawn point of
 * Vector2Int.zero is treated as "none found".
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using UnityEngine;
using Zenject;
using Int2 = Unity.Mathematics.int2;
using ICommandRequest = Fennelia.Networking.ICommandRequest;
using ICommandResponse = Fennelia.Networking.ICommandResponse;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Server.Gamestate;

namespace SongsOfConquest.Common.Adventure
{
    public class CommanderTownPortalCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;

            public Request(int commanderId)
            {
                CommanderId = commanderId;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            /// <summary>
            /// Reason codes for the four validation checks, which run in this order.
            /// </summary>
            public const byte NoSuchCommander = 1;
            public const byte IncorrectClient = 2;
            public const byte NoPlaceToSpawnPortal = 3;
            public const byte NoDestinations = 4;
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);

                if (commander == null)
                    return Fail(NoSuchCommander);

                if (!info.isServerCreatedRequest && !_adventureFacade.Teams.GetContainsClient(commander.TeamId, clientID))
                    return Fail(IncorrectClient);

                // A result of Vector2Int.zero from TryGetSpawnPoint counts as having no free spot.
                if (_adventureFacade.Level.TryGetSpawnPoint(commander.Position, commander.TeamId) == Vector2Int.zero)
                    return Fail(NoPlaceToSpawnPortal);

                if (!ResponseBuilder.FindDestinations(commander, _adventureFacade).Any())
                    return Fail(NoDestinations);

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            /// <summary>
            /// This server facade is passed to FindDestinations, which takes
            /// ICommonAdventureFacade, so it must be assignable to that interface.
            /// </summary>
            [Inject] private IServerAdventureFacade _adventureFacade;
            
            protected override void Build(Request request, int clientID)
            {
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);

                var destinations = FindDestinations(commander, _adventureFacade);
                OpenPortalToDestinations(commander, destinations);                
            }

            /// <summary>
            /// Towns are added before settlements. For each owned entity, the entrance from an
            /// ILocationComponent is used when one is present, otherwise the entity's position. The
            /// team's spawn point near that entrance becomes a destination. Entries equal to
            /// Vector2Int.zero are then removed, so two towns and a settlement where one has no
            /// spawn point yield two destinations. Duplicate destinations are kept.
            /// </summary>
            public static List<Vector2Int> FindDestinations(ICommanderState commander, ICommonAdventureFacade facade)
            {
                var destinations = new List<Vector2Int>();
                destinations.AddRange
                (
                    facade.MapEntities.GetAllOwnedEntitiesWithinCategory(commander.TeamId, MapEntityCategory.Town)
                        .Select(mapEntity =>
                        {
                            var entrance = mapEntity.Position;
                            if (mapEntity.TryGetComponent(out ILocationComponent locationComponent))
                                entrance = locationComponent.CalculateWorldEntrance();
                            return facade.Level.TryGetSpawnPoint(entrance, commander.TeamId);
                        }
                    )
                );

                destinations.AddRange
                (
                    facade.MapEntities.GetAllOwnedEntitiesWithinCategory(commander.TeamId, MapEntityCategory.Settlement)
                        .Select(mapEntity =>
                        {
                            var entrance = mapEntity.Position;
                            if (mapEntity.TryGetComponent(out ILocationComponent locationComponent))
                                entrance = locationComponent.CalculateWorldEntrance();
                            return facade.Level.TryGetSpawnPoint(entrance, commander.TeamId);
                        }
                    )
                );
                destinations.RemoveAll(p => p == Vector2Int.zero);
                return destinations;
            }

            private void OpenPortalToDestinations(ICommanderState commander, List<Vector2Int> destinations)
            {
                // The portal is placed at the spawn point found from the tile one step to the
                // right of the commander, not at the commander's own tile.
                var position = _adventureFacade.Level.TryGetSpawnPoint(commander.Position + Vector2Int.right, commander.TeamId);

                var entityData = new MapEntityFormat((byte) position.x, (byte) position.y, 299);
                
                var townPortalEntity = _adventureFacade.MapEntities.CreateState(entityData, -1);
                
                var teleportComponent = townPortalEntity.GetComponentData<TeleportComponentOverridableData>();
                // Including the entity id gives each portal its own identifier.
                teleportComponent.Identifier = $"TownPortal{townPortalEntity.Id}";
                // The list is copied, so later changes to destinations do not reach the component.
                teleportComponent.Locations = new List<Vector2Int>(destinations);
                
                var team = townPortalEntity.GetComponentData<TeamComponentOverridableData>();
                team.OwningTeam.SetTeamId(commander.TeamId);
                
                var colorIndexData = townPortalEntity.GetComponentData<ColorIndexComponentOverridableData>();
                var teamState = _adventureFacade.Teams.Get(commander.TeamId);
                // The team's colour is cast to TeamColor so the portal shows the owning team's
                // colour.
                colorIndexData.Color = (TeamColor) teamState.Color;
                
                // The creation response is processed after network synchronization. The Response
                // that follows is processed locally and only drives the visual effect.
                Add(new CreateAdventureMapEntityCommand.Response((MapEntityState) townPortalEntity), ResponseProcessType.AfterNetworkSynchronized);

                Add(new Response()
                {
                    Location = position
                }, ResponseProcessType.Local);
            }
        }

        public class Response : ICommandResponse
        {
            public Vector2Int Location;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject(Id = ContextIdentifier.Adventure)] private ICartographyConverter _converter;
            [Inject] private SpecialAffectSignals _specialEffects;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The grid location is converted to a world position for the effect signal.
                var position = _converter.PointToWorld(response.Location.ToInt2());
                _specialEffects.Signal(44, position);
            }
        }
    }
}
