/*
 * Removes a commander from the adventure state. Server-created requests always pass validation. A
 * client request needs an existing commander not stored in a building, on the client's team, and
 * with no CommanderCantDie lose condition naming it. The builder reads artifacts and position
 * first, then queues bacteria removal, the Response, artifact drops at the saved position and, in
 * some cases, a turn-style resort. The executor clears any building storage link before removing
 * the commander.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using static SongsOfConquest.Common.Map.MapFormat;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class RemoveCommanderCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public int CommanderId;
            public bool IsKilled;
            public bool DropArtifacts;

            /// <summary>
            /// By default removal counts as a kill and drops the commander's artifacts.
            /// </summary>
            public Request(int commanderId, bool isKilled = true, bool dropArtifacts = true)
            {
                CommanderId = commanderId;
                IsKilled = isKilled;
                DropArtifacts = dropArtifacts;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Server-created requests skip every check below, including the lose condition.
                if (info.isServerCreatedRequest)
                {
                    return Succeed();
                }

                ICommanderState commander = _adventureFacade.Commanders.Get(request.CommanderId);
                // Missing commanders and commanders stored in a building cannot be removed by a
                // client.
                if(commander == null || commander.IsStoredInBuilding())
                {
                    return Fail();
                }

                if (_adventureFacade.Teams.GetContainsClient(commander.TeamId, clientID))
                {
                    // The lookup matches the commander's team, the CommanderCantDie type and the
                    // commander's reference. Any match blocks the removal.
                    AdventureMapMetadata.LoseCondition whoCantDieCondition = _adventureFacade.Level.GetMap().Metadata.LoseConditionDefinitions.
                        FirstOrDefault(x => x.Team == commander.TeamId && x.Type == LoseConditionType.CommanderCantDie && x.Commander == commander.Reference);

                    if (whoCantDieCondition == null)
                    {
                        return Succeed();
                    }

                    return Fail();
                }
                // Clients cannot remove commanders of teams they are not part of.
                return Fail();
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            ICommonAdventureFacade _adventureFacade;

            protected override void Build(Request request, int clientID)
            {
                // Artifacts and position are read before the removal is queued, so the drops below
                // still have them.
                IArtifactState[] artifacts = _adventureFacade.Artifacts.GetForOwner(request.CommanderId);
                ICommanderState commander = _adventureFacade.Commanders.Get(request.CommanderId);
                UnityEngine.Vector2Int commanderPosition = commander.Position;

                // Bacterias owned by the commander are removed by id together with the
                // ICommanderState owner type.
                Add(new RemoveAdventureBacteriasFromOwnerCommand.Request(request.CommanderId, typeof(ICommanderState)));

                Add(new Response(request.CommanderId, commander.TeamId, request.IsKilled), ResponseProcessType.SpecialTiming);

                if (request.DropArtifacts)
                {
                    // More than one artifact is dropped as a collection, exactly one is dropped on
                    // its own, and none drops nothing.
                    if (artifacts.Length > 1)
                    {
                        Add(new DropArtifactCollectionCommand.Request(commanderPosition, artifacts.Select(a => a.Id).ToArray()));
                    }
                    else if (artifacts.Length == 1)
                    {
                        int artifactId = artifacts[0].Id;
                        Add(new DropArtifactOnGroundCommand.Request(artifactId, commanderPosition));
                    }
                }

                // A turn-style resort is considered only under AdaptiveSimultaneous, for an empty
                // commander of a neutral team.
                if (_adventureFacade.Teams.CurrentTurnStyle == TurnStyle.AdaptiveSimultaneous
                    && commander.GetIsEmpty() && _adventureFacade.Teams.Get(commander.TeamId).GetIsNeutral())
                {
                    // The resort is queued only when more than one current team is a human player.
                    if (_adventureFacade.Teams.CurrentTeams.Count(t => t.IsHumanPlayer()) > 1)
                    {
                        Add(new UpdateAndResortTurnStyleCommand.Request(TurnStyle.AdaptiveSimultaneous));
                    }
                }
            }
        }

        public class Response : ICommandResponse
        {
            public int CommanderId;
            public int TeamId;
            public bool WasKilled;

            public Response(int commanderId, int teamId, bool wasKilled = true)
            {
                CommanderId = commanderId;
                TeamId = teamId;
                WasKilled = wasKilled;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject] ICommonAdventureFacade _adventureFacade;
            protected override void Execute(Response response, ExecutorInfo info)
            {
                ICommanderState commanderState = _adventureFacade.Commanders.Get(response.CommanderId);
                // A stored commander is first unlinked from its building so the building does not
                // keep pointing at a removed commander.
                if (commanderState.IsStoredInBuilding())
                {
                    IMapEntity mapEntity = _adventureFacade.MapEntities.Get(commanderState.StoredBuildingId);
                    if (mapEntity != null && mapEntity.TryGetComponent(out ICommanderStorageComponent storage))
                    {
                        //this is always null for enemies and this command is executed for everyone
                        if (storage.StoredCommanderId == commanderState.Id)
                        {
                            // -1 marks the storage as holding no commander.
                            storage.StoredCommanderId = -1;
                        }
                    }
                    // The commander's own link is cleared whether or not the building was found.
                    commanderState.StoredBuildingId = -1;
                }

                // Removal comes last, after the storage links are cleared.
                _adventureFacade.Commanders.Remove(commanderState.Id);
            }
        }
    }
}
