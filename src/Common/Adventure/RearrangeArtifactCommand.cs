/*
 * Moves an artifact within its owning commander's inventory. The validator checks that the
 * artifact exists, is assigned and has an owning commander, and that the inventory accepts the
 * move. It also checks that every artifact the move unequips can be unequipped, and that the
 * caller may act for the team. The builder recomputes the move, adds a Response listing each
 * affected artifact's new slot and position, then adds the formation re-sort requests. The
 * executor applies those changes and records equip statistics for the current round;
 * PickupArtifactCommand reuses this Response to apply its own inventory changes.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class RearrangeArtifactCommand : ICommandContainer
    {
        // Reasons for failure
        public const byte CantRearrangeBecauseOfCommand = 10;
        
        public class Request : ICommandRequest
        {
            public int ArtifactId;
            public InventorySlot TargetSlot;
            /// <summary>
            /// Position within the target slot, passed straight to the inventory's TryMove.
            /// </summary>
            public int PositionIndex;

            public Request(int artifactId, InventorySlot targetSlot, int positionIndex)
            {
                ArtifactId = artifactId;
                TargetSlot = targetSlot;
                PositionIndex = positionIndex;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            [Inject]
            private IArtifactInventory _inventory;
            [Inject]
            private IBacteriaLookup _bacteriaLookup;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                IArtifactState artifact = _adventureFacade.Artifacts.Get(request.ArtifactId);
                if (artifact == null)
                {
                    return Fail();
                }
                if (!artifact.IsAssigned)
                {
                    return Fail();
                }
                ICommanderState commander = _adventureFacade.Commanders.Get(artifact.OwnerId);
                if (commander == null)
                {
                    return Fail();
                }
                // The move is tried here only to decide validity. Its change list drives the
                // unequip checks below.
                ArtifactInventoryResult result = _inventory.TryMove(commander.Id, artifact.Id, request.TargetSlot, request.PositionIndex);
                if (result.response != ArtifactInventoryResponse.Success)
                {
                    return Fail();
                }
                // Only changes ending in InventorySlot.None are checked, since those take an
                // artifact off. Moves between equipped slots skip the unequip check.
                foreach (ArtifactInventoryResult.Entry change in result.changes)
                {
                    if (change.slot != InventorySlot.None)
                    {
                        continue;
                    }
                    IArtifactState unequippedArtifact = _adventureFacade.Artifacts.Get(change.artifactId);
                    IEnumerable<ITroopState> troopsForCommander = _adventureFacade.Troops.GetForCommander(commander.Id);
                    // The check receives the commander and all its troops. A single refusal fails
                    // the whole move with CantRearrangeBecauseOfCommand.
                    CanUnequipResult status = unequippedArtifact.CanUnequip(_bacteriaLookup, commander, troopsForCommander);
                    if (!status.CanUnequip)
                    {
                        return Fail(CantRearrangeBecauseOfCommand);
                    }
                }
                
                ITeamState team = _adventureFacade.Teams.Get(commander.TeamId);

                // AI teams and server-created requests pass outright. Any other request must come
                // from a client that belongs to the commander's team.
                if (team.IsAiPlayer())
                {
                    return new ValidationResult(true);
                }

                if (info.isServerCreatedRequest)
                {
                    return new ValidationResult(true);
                }

                return new ValidationResult(_adventureFacade.Teams.GetContainsClient(team.Id, clientID));
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            [Inject]
            private IArtifactInventory _inventory;
            [Inject]
            private IBacteriaLookup _bacteriaLookup;

            protected override void Build(Request request, int clientID)
            {
                IArtifactState artifact = _adventureFacade.Artifacts.Get(request.ArtifactId);
                if (artifact == null)
                {
                    // Build expects a validated request, so a missing artifact throws here instead
                    // of producing an empty response.
                    throw new NullReferenceException($"Could not find an artifact with id {request.ArtifactId}");
                }
                int commanderId = artifact.OwnerId;
                ICommanderState commander = _adventureFacade.Commanders.Get(commanderId);
                // The move is computed again rather than reused from validation, and its change
                // list becomes the Response.
                ArtifactInventoryResult result = _inventory.TryMove(commander.Id, request.ArtifactId, request.TargetSlot, request.PositionIndex);
                Add(new Response
                {
                    Changes = result.changes
                });
                // Formation re-sort requests are added after the Response for the moved artifact.
                foreach (ICommandRequest command in ArtifactStateExtensions.ResortFormationIndexes(request.ArtifactId, _adventureFacade, _bacteriaLookup))
                {
                    Add(command);
                }
            }
        }

        public class Response : ICommandResponse
        {
            public ArtifactInventoryResult.Entry[] Changes;
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;

            protected override void Execute(Response response, ExecutorInfo info)
            {
                // Each change sets both slot and position, so an entry with slot None also resets
                // PositionIndex to the value the inventory reported.
                foreach (ArtifactInventoryResult.Entry change in response.Changes)
                {
                    IArtifactState artifact = _adventureFacade.Artifacts.Get(change.artifactId);
                    artifact.EquippedInSlot = change.slot;
                    artifact.PositionIndex = change.positionIndex;
                    
                    // Every change that leaves an assigned artifact equipped is logged as an
                    // ArtifactEquipped entry under the current round, including moves from one
                    // equipped slot to another.
                    if (artifact.IsAssigned && artifact.IsEquipped)
                    {
                        ICommanderState commander = _adventureFacade.Commanders.Get(artifact.OwnerId);
                        ITeamState team = _adventureFacade.Teams.Get(commander.TeamId);
                        
                        var artifactReference = new ArtifactReference
                        {
                            type = artifact.Type,
                            equippedInSlot = artifact.EquippedInSlot,
                            positionIndex = artifact.PositionIndex
                        };
                    
                        team.Statistics.GetRoundData(_adventureFacade.Teams.CurrentRound).ArtifactsEquipped.Add(new ArtifactEquipped(commander.Reference, artifactReference));
                    }
                }
            }
        }
    }
}
