/*
 * Drops several artifacts that share one owner into a single artifact-collection map entity at a
 * given tile. RequestValidator requires a non-empty id list in which every id resolves to an
 * artifact and all artifacts have one shared owner. If that owner is a known commander, every
 * artifact must pass its unequip check, and the request must have been created by the server.
 * ResponseBuilder then queues creation of the collection entity holding the ids, a broadcast
 * Response and per-artifact formation resort requests, and ResponseExecutor clears each artifact's
 * owner and slot.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking.Commands;
using Fennelia.Networking;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class DropArtifactCollectionCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int[] ArtifactIds;
            public Vector2Int SpawnPosition;

            /// <summary>
            /// Because artifactIds is params, callers can list ids inline, and the array is stored
            /// as given.
            /// </summary>
            public Request(Vector2Int spawnPosition, params int[] artifactIds)
            {
                ArtifactIds = artifactIds;
                SpawnPosition = spawnPosition;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            public const byte NoSuchArtifact = 1;
            public const byte NotSameOwner = 3;
            public const byte CantDropBecauseOfCommand = 4;
            public const byte NotServerCreatedRequest = 5;

            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            [Inject]
            private IBacteriaLookup _bacteriaLookup;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                List<IArtifactState> artifacts = new List<IArtifactState>();
                // An empty id list is reported as NoSuchArtifact, which also keeps the
                // artifacts[0] lookup below in range.
                if(request.ArtifactIds.Length == 0)
                {
                    return Fail(NoSuchArtifact);
                }

                // The first id that resolves to no artifact ends validation, so later ids are not
                // looked up.
                foreach (int artifactId in request.ArtifactIds)
                {
                    IArtifactState artifact = _adventureFacade.Artifacts.Get(artifactId);
                    if(artifact == null)
                    {
                        return Fail(NoSuchArtifact);
                    }

                    artifacts.Add(artifact);
                }

                // Owner ids are compared after Distinct: owners 7, 7, 9 give two distinct values
                // and fail, while 7, 7, 7 give one and pass.
                if (artifacts.Select(a => a.OwnerId).Distinct().Count() != 1)
                {
                    return Fail(NotSameOwner);
                }

                ICommanderState commander = _adventureFacade.Commanders.Get(artifacts[0].OwnerId);
                // When the shared owner id matches no commander, the unequip checks are skipped
                // and validation goes on to the server check.
                if (commander != null)
                {
                    // The troops are gathered once into an array and reused for every artifact's
                    // CanUnequip call.
                    ITroopState[] commanderTroops = _adventureFacade.Troops.GetForCommander(commander.Id)
                        .ToArray();
                    foreach (IArtifactState artifact in artifacts)
                    {
                        if(!artifact.CanUnequip(_bacteriaLookup, commander, commanderTroops).CanUnequip)
                        {
                            return Fail(CantDropBecauseOfCommand);
                        }
                    }
                }
                
                // Only server-created requests pass. Because this test comes last, a client
                // request that also fails an earlier check reports that earlier code instead.
                if(!info.isServerCreatedRequest)
                {
                    return Fail(NotServerCreatedRequest);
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
                // The spawn coordinates are cast to bytes for the entity format, while the
                // creation request below receives the full Vector2Int.
                MapEntityFormat format = new MapEntityFormat(
                    (byte)request.SpawnPosition.x,
                    (byte)request.SpawnPosition.y,
                    MapEntityPrefab.ArtifactCollectionPrefab,
                    null,
                    "");

                // The collection's override data carries the same id array as the request and is
                // serialized into the format's components on the next line.
                ArtifactCollectionComponentOverridableData DropData = new()
                {
                    ContainedArtifacts = request.ArtifactIds,
                };

                format.OverrideDataWithComponent(_serializer, DropData);

                Add(new CreateAdventureMapEntityCommand.Request(format.Id, request.SpawnPosition, -1, -1, -1, -1,
                                    format.Components));

                Add(new Response(request.ArtifactIds), ResponseProcessType.Broadcast);

                // Resort requests are produced for each artifact in the order of the id array and
                // are queued after the broadcast Response.
                foreach (int artifactId in request.ArtifactIds)
                {
                    foreach (ICommandRequest resortRequest in artifactId.ResortFormationIndexes(
                                 _adventureFacade,
                                 _bacteriaLookup))
                    {
                        Add(resortRequest);
                    }
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int[] ArtifactIds;

            public Response(int[] artifactIds)
            {
                ArtifactIds = artifactIds;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] private ICommonAdventureFacade _facade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Each dropped artifact stays in the store but is detached, with owner set to -1
                // and no inventory slot, matching the single-drop executor.
                foreach (int artifactId in response.ArtifactIds)
                {
                    IArtifactState artifactState = _facade.Artifacts.Get(artifactId);
                    artifactState.OwnerId = -1;
                    artifactState.EquippedInSlot = InventorySlot.None;
                }
            }
        }
    }
}
