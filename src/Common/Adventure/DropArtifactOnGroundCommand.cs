/*
 * Drops one artifact from a commander onto a map tile as an artifact pickup entity, and provides a
 * search for a free tile near a point. A client request must name an existing artifact whose owner
 * is a commander on the client's team or on an AI team. The artifact must also pass its unequip
 * check, and the target tile must be a valid static move destination with no map entity.
 * Server-created requests skip every check after existence. ResponseBuilder queues the pickup
 * entity, a broadcast Response and formation resort requests, and ResponseExecutor detaches the
 * artifact. TryGetArtifactSpawnPoint is static and reads only the facade it is given.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking.Commands;
using Fennelia.Networking;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class DropArtifactOnGroundCommand : ICommandContainer
    {
        /// <summary>
        /// Neighbour order for the spawn search: the tile below comes first, then the lower
        /// diagonals, the two sides, and the upper row last. Because the search is breadth-first,
        /// this order decides which of several equally near free tiles is returned.
        /// </summary>
        private static Vector2Int[] _artifactSpawnSearchOrder = new Vector2Int[]
        {
            Vector2Int.down,
            Vector2Int.down + Vector2Int.left,
            Vector2Int.down + Vector2Int.right,
            Vector2Int.left,
            Vector2Int.right,
            Vector2Int.up + Vector2Int.left,
            Vector2Int.up,
            Vector2Int.up + Vector2Int.right,
        };

        public class Request : ICommandRequest
        {
            public int ArtifactId;
            public Vector2Int DropPosition;

            public Request(int artifactId, Vector2Int dropPosition)
            {
                ArtifactId = artifactId;
                DropPosition = dropPosition;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            private const byte NoSuchArtifact = 1;
            private const byte NoOwner = 2;
            private const byte WrongClient = 3;
            private const byte InvalidDropPosition = 4;
            
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            [Inject]
            private IBacteriaLookup _bacteriaLookup;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                IArtifactState artifact = _adventureFacade.Artifacts.Get(request.ArtifactId);
                if (artifact == null)
                {
                    return Fail(NoSuchArtifact);
                }

                // A server-created request is accepted once the artifact exists, without owner,
                // client, unequip or drop-position checks.
                if (info.isServerCreatedRequest)
                {
                    return Succeed();
                }

                ICommanderState commander = _adventureFacade.Commanders.Get(artifact.OwnerId);
                if (commander == null)
                {
                    return Fail(NoOwner);
                }

                ITeamState team = _adventureFacade.Teams.Get(commander.TeamId);
                if (!team.IsAiPlayer() && !_adventureFacade.Teams.GetContainsClient(team.Id, clientID))
                {
                    return Fail(WrongClient);
                }
                
                if(!artifact.CanUnequip(
                    _bacteriaLookup, 
                    commander, 
                    _adventureFacade.Troops.GetForCommander(commander.Id)).CanUnequip)
                {
                    // The failure code comes from the container-level constant below, not from
                    // this validator's own private codes.
                    return Fail(CantDropBecauseOfCommand);
                }

                // The drop tile is judged from the commander's team's view, and a tile already
                // holding a map entity is rejected even when it is a valid move destination.
                if (!_adventureFacade.Level.IsValidMoveDestinationStatic(commander.TeamId, request.DropPosition)
                    || _adventureFacade.MapEntities.ExistsAt(commander.TeamId, request.DropPosition))
                {
                    return Fail(InvalidDropPosition);
                }

                return Succeed();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private IObjectSerializer _serializer;
            [Inject] private IBacteriaLookup _bacteriaLookup;
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                MapEntityFormat format = new MapEntityFormat(
                    (byte)request.DropPosition.x,
                    (byte)request.DropPosition.y,
                    MapEntityPrefab.ArtifactPickupPrefab,
                    null,
                    "");

                // The pickup is marked as dropped from a commander and refers to the existing
                // artifact state through its id.
                ArtifactPickupComponentOverridableData DropData = new()
                {
                    PickupType = ArtifactPickupComponentOverridableData.ArtifactPickupType.DroppedFromCommander,
                    DroppedArtifactStateId = request.ArtifactId
                };

                format.OverrideDataWithComponent(_serializer, DropData);

                Add(new CreateAdventureMapEntityCommand.Request(
                                    format.Id, 
                                    request.DropPosition,  
                                    -1, 
                                    -1, 
                                    -1, 
                                    -1,
                                    format.Components));

                Add(new Response(request.ArtifactId, request.DropPosition), ResponseProcessType.Broadcast);
                // Formation resort requests for the artifact are queued after the broadcast
                // Response.
                foreach (ICommandRequest resortRequest in request.ArtifactId.ResortFormationIndexes(
                             _adventureFacade,
                             _bacteriaLookup))
                {
                    Add(resortRequest);
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int ArtifactId;
            public Vector2Int DropPosition;

            public Response(int artifactId, Vector2Int dropPosition)
            {
                ArtifactId = artifactId;
                DropPosition = dropPosition;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // The artifact state is not removed; only its owner (set to -1) and equipped slot
                // are reset, so the pickup entity can still refer to it by id.
                IArtifactState artifactState = _facade.Artifacts.Get(response.ArtifactId);
                artifactState.OwnerId = -1;
                artifactState.EquippedInSlot = InventorySlot.None;
            }
        }

        /// <summary>
        /// Failure code for a refused unequip, declared on the container so it is public.
        /// </summary>
        public const byte CantDropBecauseOfCommand = 10;
        
        /// <summary>
        /// Breadth-first search from spawnPoint for the nearest acceptable tile, expanding through
        /// the eight neighbours in _artifactSpawnSearchOrder. spawnPoint itself is tested first. A
        /// tile is accepted when no commander found for it stands exactly on it and it is not in
        /// pointsToIgnore. It must also hold no map entity for the team, be a valid static move
        /// destination, and have an elevation within one of originElevation.
        /// </summary>
        public static bool TryGetArtifactSpawnPoint(
            Vector2Int spawnPoint,
            List<Vector2Int> pointsToIgnore,
            byte originElevation,
            out Vector2Int artifactSpawnPoint, 
            int maxCount,
            ICommonAdventureFacade facade,
            int teamIdThatWantsToDrop)
        {
            Queue<Vector2Int> candidates = new Queue<Vector2Int>();
            candidates.Enqueue(spawnPoint);
            HashSet<Vector2Int> checkedPoints = new HashSet<Vector2Int>();
            // maxCount caps dequeues, including skipped duplicates. With maxCount 1 only
            // spawnPoint is tested, and with maxCount 9 the start tile and its eight neighbours,
            // the full 3x3 square, are examined.
            int currentCount = 0;
            while (candidates.Count > 0)
            {
                currentCount++;
                if (currentCount > maxCount)
                {
                    break;
                }

                Vector2Int point = candidates.Dequeue();
                // A tile can be queued several times, since it is marked checked only after
                // expansion. Later copies are skipped here but have already counted toward
                // maxCount.
                if (checkedPoints.Contains(point))
                {
                    continue;
                }

                ICommanderState commanderOnPoint = facade.Commanders.GetAtPoint(teamIdThatWantsToDrop, point);

                // A commander blocks the tile only when the returned commander's Position equals
                // this exact point.
                if (commanderOnPoint == null || commanderOnPoint.Position != point)
                {
                    // The elevation difference is computed as an int. For example, an origin of 2
                    // accepts elevations 1 to 3 and rejects 0 or 4.
                    if (!pointsToIgnore.Contains(point)
                        && !facade.MapEntities.ExistsAt(teamIdThatWantsToDrop, point)
                        && facade.Level.IsValidMoveDestinationStatic(teamIdThatWantsToDrop, point)
                        && Mathf.Abs(originElevation - facade.Level.GetElevation(point)) <= 1)
                    {
                        artifactSpawnPoint = point;
                        return true;
                    }
                }
                
                // Neighbours are enqueued even when this tile was rejected, and no bounds are
                // checked here. The queue therefore keeps growing, and maxCount is what ends a
                // search that finds nothing.
                foreach (Vector2Int offset in _artifactSpawnSearchOrder)
                {
                    Vector2Int candidatePoint = point + offset;
                    if (!checkedPoints.Contains(candidatePoint))
                    {
                        candidates.Enqueue(candidatePoint);
                    }
                }

                checkedPoints.Add(point);
            }

            // On failure the out value is Vector2Int.zero, and only the false return marks it as
            // no result.
            artifactSpawnPoint = Vector2Int.zero;
            return false;
        }
    }
}
