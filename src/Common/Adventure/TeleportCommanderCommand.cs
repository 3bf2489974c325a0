/*
 * Moves a living commander to a tile that TryGetSpawnPoint finds around a target location. The
 * validator and the builder both search with the same offset order, so with unchanged state they
 * resolve the same tile. The builder first releases a commander stored in a building, broadcasts
 * the resolved tile, then queues a trigger request that involves both the landing tile and the
 * target. The executor updates statistics and then splits. The server moves and explores at once.
 * Clients either snap the camera or play hide and show effects around a delayed camera move.
 */
using SongsOfConquest.Common.Entities.Adventure;

using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.Gamestate.Facade;
using UnityEngine;
using Zenject;
using Unity.Mathematics;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Server;

namespace SongsOfConquest.Common.Adventure
{
    public class TeleportCommanderCommand : ICommandContainer
    {
        /// <summary>
        /// Neighbour offsets in search order: left, right, the two lower diagonals, the two upper
        /// diagonals, then straight down and straight up.
        /// </summary>
        private static readonly Vector2Int[] DefaultTeleportSearchOrder = new[]
        {
            Vector2Int.left, Vector2Int.right, Vector2Int.down + Vector2Int.left, Vector2Int.down + Vector2Int.right,
            Vector2Int.up + Vector2Int.left, Vector2Int.up + Vector2Int.right, Vector2Int.down, Vector2Int.up
        };

        /// <summary>
        /// Location is the target the search starts from, not necessarily the final tile. Source
        /// decides whether beacon statistics count, and SuppressEffect selects the instant client
        /// path.
        /// </summary>
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public TeleportSource Source;
            public Vector2Int Location;
            public bool SuppressEffect;
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                var commander = _adventureFacade.Commanders.Get(request.CommanderId);

                if (commander == null || !commander.IsAlive)
                {
                    return Fail();
                }

                var spawnPointPos = _adventureFacade.Level.TryGetSpawnPoint(request.Location,
                    DefaultTeleportSearchOrder, commander.TeamId);

                // TryGetSpawnPoint returning Vector2Int.zero is read as no tile found, and the
                // request fails.
                if (spawnPointPos == Vector2Int.zero)
                {
                    return Fail();
                }

                // The ownership-free checks above run everywhere, but the result is true only for
                // a request the server created and validated on the server.
                return new ValidationResult(info.isServerCreatedRequest && info.isValidatingOnServer);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject(Id = ContextIdentifier.Adventure)] ITriggerSystem _triggerSystem;
            /// <summary>
            /// Recomputes the landing tile instead of receiving it from the validator. Any building
            /// release happens before the response is queued.
            /// </summary>
            protected override void Build(Request request, int clientID)
            {
                ICommanderState commander = _adventureFacade.Commanders.Get(request.CommanderId);

                var spawnPointPos = _adventureFacade.Level.TryGetSpawnPoint(request.Location,
                    DefaultTeleportSearchOrder, commander.TeamId);

                if (commander.IsStoredInBuilding())
                {
                    FixStoredState(commander);
                }
                
                // The response carries the resolved tile, not the requested Location. The trigger
                // request after it is given both.
                Add(new Response()
                {
                    CommanderId = request.CommanderId,
                    Source = request.Source,
                    ToLocation = spawnPointPos,
                    SuppressEffect = request.SuppressEffect
                }, ResponseProcessType.ToAll);
                
                // Immediately trigger from the beacon
                Add(_triggerSystem.CreateTriggerRequest(
                    commander.Id,
                    spawnPointPos,
                    request.Location
                ));
            }

            /// <summary>
            /// A claimable building in Convert status is first switched to Occupy, then ejection is
            /// attempted. A building without a claimable component, or in another status, goes
            /// straight to the ejection attempt.
            /// </summary>
            private void FixStoredState(ICommanderState commander)
            {
                var entity = _adventureFacade.MapEntities.Get(commander.StoredBuildingId);
                if (entity.TryGetComponent<IClaimableComponent>(out var claimableComponent))
                {
                    if (claimableComponent.Status == MapEntityClaimState.Convert)
                    {
                        SetOccupy(entity);
                    }
                }
                TryEject(entity);
            }

            /// <summary>
            /// EjectCommander is called only when CanEjectCommander reports success; otherwise
            /// nothing happens here.
            /// </summary>
            private void TryEject(IMapEntity entity)
            {
                if (_adventureFacade.Commands.CanEjectCommander(entity.Id).success)
                {
                    _adventureFacade.Commands.EjectCommander(entity.Id);
                }
            }
            
            private void SetOccupy(IMapEntity building)
            {
                _adventureFacade.Commands.ChangeSiege(building.Id, MapEntityClaimState.Occupy);
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public TeleportSource Source;
            public Vector2Int ToLocation;
            public bool SuppressEffect;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            /// <summary>
            /// Ids passed to SpecialAffectSignals.Signal for the hide and the show effect.
            /// </summary>
            private const ushort HideCommanderEffectId = 44;
            private const ushort ShowCommanderEffectId = 45;

            [Inject(Id = SongsOfConquest.ContextIdentifier.Adventure)]
            private ICartographyConverter _converter;
            [Inject] private SpecialAffectSignals _specialEffects;
            [Inject] private ICommonAdventureFacade _adventureFacade;
            [Inject] private ITime _time;
            [Inject] private IAsyncTaskProcessor _asyncTaskProcessor;
            [Inject] private ICameraSignals _cameraSignals;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                var commander = _adventureFacade.Commanders.Get(response.CommanderId);

                if (response.Source == TeleportSource.Beacon)
                {
                    // Counted before the server/client split, so every game state that executes
                    // the response records the beacon teleport.
                    _adventureFacade.Teams.Get(commander.TeamId).Statistics.BeaconTeleportCount++;
                }
                

                // The server explores and moves with no effects, camera or delay, then returns.
                if (info.isServer)
                {
                    ExploreTarget(commander, response.ToLocation);
                    MoveCommander(commander, response.ToLocation);
                     return;
                }
                // World position of the destination, computed once for the camera calls below with
                // -1 as the second argument.
                float3 worldPosition = _converter.PointToWorld(response.ToLocation.ToInt2(), -1 );
               
                // Instant path: the commander is moved and the area explored, then the camera
                // snaps, with no hide or show effect.
                if (response.SuppressEffect)
                {
                    MoveCommander(commander, response.ToLocation);
                    ExploreTarget(commander, response.ToLocation);
                    _cameraSignals.SnapToPosition(worldPosition);
                }
                else
                {
                    // Order matters: HideCommander reads the old Position, so it must run before
                    // MoveCommander. After a 0.25 second delay the destination is explored and the
                    // camera glides there. ShowCommander then runs at the new Position once that
                    // camera move finishes.
                    HideCommander(commander);
                    MoveCommander(commander, response.ToLocation);
                    _asyncTaskProcessor.Delay(0.25f, _time)
                        .Wait(() =>
                        {
                            ExploreTarget(commander, response.ToLocation);
                            _cameraSignals
                            .MoveToPosition(worldPosition, true)
                            .Wait(() =>
                            {
                                ShowCommander(commander);
                            });
                        });
                }

            }

            /// <summary>
            /// The view radius is truncated by the int cast; for example, 4.7 explores with radius
            /// 4.
            /// </summary>
            private void ExploreTarget(ICommanderState commander, Vector2Int toLocation)
            {
                _adventureFacade.Level.ExplorePoint(commander.TeamId ,toLocation,
                    (int)commander.Stats.ViewRadius.GetValue());
            }

            /// <summary>
            /// Plays the hide effect at the commander's current tile and, if a listener is
            /// attached, reports it as invisible.
            /// </summary>
            private void HideCommander(ICommanderState commander)
            {
                float3 worldPosition = _converter.PointToWorld(commander.Position.ToInt2(), -1 );
                _specialEffects.Signal(HideCommanderEffectId, worldPosition);
                _adventureFacade.Commands.OnCommanderVisibility?.Invoke(commander.Id, false);
            }
            
            /// <summary>
            /// Plays the show effect at the commander's current tile, by now the destination, and
            /// reports it as visible.
            /// </summary>
            private void ShowCommander(ICommanderState commander)
            {
                float3 worldPosition = _converter.PointToWorld(commander.Position.ToInt2(), -1 );
                _specialEffects.Signal(ShowCommanderEffectId, worldPosition);
                _adventureFacade.Commands.OnCommanderVisibility?.Invoke(commander.Id, true);
            }

            /// <summary>
            /// Raises OnCommanderMoved with a two-node path whose nodes are both the destination at
            /// cost 0, with the camera told to ignore it. Only then is the stored position updated.
            /// </summary>
            private void MoveCommander(ICommanderState commander, Vector2Int toLocation)
            {
                var node = new PathNode(toLocation.ToInt2(), 0.0f);
                _adventureFacade.Commands.OnCommanderMoved?.Invoke(new OnCommanderMovedPayload()
                {
                    commander = commander,
                    path = new[] { node, node },
                    wasStopped = false,
                    cameraIgnore = true,
                });

                _adventureFacade.Commanders.UpdatePosition(commander.Id, toLocation);
            }
        }
    }
}
