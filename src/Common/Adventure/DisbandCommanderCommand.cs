/*
 * Disbands a commander by turning it into a queue of follow-up requests. The validator accepts
 * only a living, existing commander whose team contains the requesting client, unless the server
 * created the request. The builder first adds a server-authority response carrying the commander
 * id. It then drops each artifact the commander owns onto a nearby plot, or destroys it when no
 * plot is found, handling equipped artifacts before unequipped ones. Finally it removes each of
 * the commander's troops and queues a kill request. The response executor changes no state; the
 * follow-up requests do the work.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class DisbandCommanderCommand : ICommandContainer
    {
        /// <summary>
        /// Carries only the id of the commander to disband; every other value is looked up from the
        /// facade while validating and building.
        /// </summary>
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
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;

            // Logic
            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // An unknown id gives null, and a commander whose internal state is already Dead
                // is rejected the same way.
                ICommanderState commanderState = _adventureFacade.Commanders.Get(request.CommanderId);
                if (commanderState == null || commanderState.InternalState == Gamestate.Commander.CommanderInternalState.Dead)
                {
                    return Fail();
                }

                // Server-created requests skip the ownership check; a client request passes only
                // if that client belongs to the commander's team.
                bool isControlledByClient = info.isServerCreatedRequest || _adventureFacade.Teams.GetContainsClient(commanderState.TeamId, clientID);
                return new ValidationResult(isControlledByClient);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            // Injected
            [Inject] private ICommonAdventureFacade _adventureFacade;

            // Logic
            protected override void Build(Request request, int clientID)
            {
                // Added before any follow-up request, so it leads the queue; its executor is
                // empty.
                Add(new Response(request.CommanderId), ResponseProcessType.ServerAuthority);

                // Read once, then filtered twice below, so each owned artifact goes through
                // exactly one of the two loops.
                IArtifactState[] artifacts = _adventureFacade.Artifacts.GetForOwner(request.CommanderId);
                ICommanderState commanderState = _adventureFacade.Commanders.Get(request.CommanderId);
                // Plots given to earlier artifacts in this same build, passed to every spawn-point
                // search and grown after each successful drop.
                List<Vector2Int> plotsToDrop = new List<Vector2Int>();
                
                // Equipped artifacts are searched for first, so they get first pick of plots when
                // the search for a later artifact fails.
                IEnumerable<IArtifactState> equippedArtifacts = artifacts.Where((a) => a.IsEquipped);
                foreach (IArtifactState equippedArtifact in equippedArtifacts)
                {
                    // The search is centred on the commander's current position, uses the level
                    // elevation there and the commander's team, and returns the chosen plot
                    // through dropPositon.
                    bool didFindDropPlot = DropArtifactOnGroundCommand.TryGetArtifactSpawnPoint(
                        commanderState.Position,
                        plotsToDrop,
                        _adventureFacade.Level.GetElevation(commanderState.Position),
                        out var dropPositon,  100, _adventureFacade, commanderState.TeamId
                    );
                    if(didFindDropPlot)
                    {
                        Add(new DropArtifactOnGroundCommand.Request(equippedArtifact.Id, dropPositon));
                        // Recorded only on success; a destroyed artifact claims no plot.
                        plotsToDrop.Add(dropPositon);
                    }
                    else
                    {
                        // If we didn't find a spot, we destroy the artifacts
                        Add(new DestroyArtifactCommand.Request(equippedArtifact.Id));
                    }
                }

                // Same drop-or-destroy rule as the equipped pass, but it sees every plot already
                // taken by equipped artifacts.
                IEnumerable<IArtifactState> unequippedArtifacts = artifacts.Where((a) => !a.IsEquipped);
                foreach (IArtifactState artifactState in unequippedArtifacts)
                {
                    bool didFindDropPlot = DropArtifactOnGroundCommand.TryGetArtifactSpawnPoint(
                        commanderState.Position,
                        plotsToDrop,
                        _adventureFacade.Level.GetElevation(commanderState.Position),
                        out var dropPositon, 100, _adventureFacade, commanderState.TeamId
                    );

                    if(didFindDropPlot)
                    {
                        Add(new DropArtifactOnGroundCommand.Request(artifactState.Id, dropPositon));
                        plotsToDrop.Add(dropPositon);
                    }
                    else
                    {
                        // If we didn't find a spot, we destroy the artifacts
                        Add(new DestroyArtifactCommand.Request(artifactState.Id));
                    }
                }

                // Destroy all Troops
                IEnumerable<ITroopState> troops = _adventureFacade.Troops.GetForCommander(commanderState.Id);
                foreach (ITroopState troopState in troops)
                {
                    // Every troop listed for the commander gets its own removal request, queued
                    // after all artifact requests.
                    Add(new RemoveTroopCommand.Request(troopState.Id));
                }

                // Queued last, after every artifact and troop request built above.
                Add(new KillCommanderCommand.Request(commanderState.Id));
            }

        }

        /// <summary>
        /// Holds only the commander id, copied from the request.
        /// </summary>
        public class Response : ICommandResponse
        {
            public int CommanderId;

            public Response(int commanderId)
            {
                CommanderId = commanderId;
            }
        }

        /// <summary>
        /// Nothing is applied here; the queued drop, destroy, remove and kill requests change the
        /// state.
        /// </summary>
        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            // Logic
            protected override void Execute(Response response, ExecutorInfo info)
            {
            }
        }
    }
}
