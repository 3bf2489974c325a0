/*
 * Plans moving all troops from one parent, a commander or a map entity, to another. Each source
 * troop first merges into destination troops of the same type and then fills free formation slots.
 * The validator checks that source and destination ids differ, that both exist, and that the
 * sender is the server or a client allowed to make its turn. The builder copies troop ids, sizes
 * and slots into temporary records and simulates the moves on those copies. It writes no game
 * state itself; each planned chunk becomes a SplitTroopCommand request.
 */
using System;
using SongsOfConquest.Common.Gamestate.Facade;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Map;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class MassMergeAndMoveTroopsCommand : ICommandContainer
    {
        public class Request : ICommandRequest
        {
            public TroopParentType SourceParentType;
            public int SourceId;
            public TroopParentType DestinationParentType;
            public int DestinationId;
            /// <summary>
            /// When set, source troops are processed in the reverse of CompareByCost order instead
            /// of by formation slot.
            /// </summary>
            public bool SortByCost;
            
            public Request(TroopParentType fromParentType, int fromId, TroopParentType toParentType, int toId, bool sortByCost = false)
            {
                SourceParentType = fromParentType;
                SourceId = fromId;
                DestinationParentType = toParentType;
                DestinationId = toId;
                SortByCost = sortByCost;
            }
        }

        public class RequestValidator : AbstractCommandRequestValidator<Request>
        {
            [Inject] private ICommonAdventureFacade _adventureFacade;

            protected override ValidationResult Validate(Request request, int clientID, ValidationInfo info)
            {
                // Compares only the ids, so a commander and a map entity that share an id are also
                // rejected.
                if (request.SourceId == request.DestinationId)
                {
                    return Fail();
                }

                // Only Commander and MapEntity parents get an existence check here; the builder
                // throws for any other parent type.
                if ((request.SourceParentType == TroopParentType.Commander && _adventureFacade.Commanders.Get(request.SourceId) == null) ||
                    (request.SourceParentType == TroopParentType.MapEntity && !_adventureFacade.MapEntities.Exists(request.SourceId)))
                {
                    return Fail();
                }
                if ((request.DestinationParentType == TroopParentType.Commander && _adventureFacade.Commanders.Get(request.DestinationId) == null) ||
                    (request.DestinationParentType == TroopParentType.MapEntity && !_adventureFacade.MapEntities.Exists(request.DestinationId)))
                {
                    return Fail();
                }

                return new ValidationResult(info.isServerCreatedRequest || _adventureFacade.Teams.IsClientAllowedToMakeTurn(clientID));
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject] private ICommonAdventureFacade _facade;

            /// <summary>
            /// Mutable copy of a troop's id, size and slot; the planning below changes these
            /// instead of the troop states.
            /// </summary>
            private class TemporaryTroopData {
                public int Id;
                public int Size;
                public int FormationIndex;
            }

            protected override void Build(Request request, int clientID)
            {
                // Source troops are taken in formation order, so earlier slots get first pick of
                // merge room and of free slots.
                var sourceTroopStates =  request.SourceParentType switch
                {
                    TroopParentType.Commander => 
                        _facade.Troops.GetForCommander(request.SourceId)
                        .OrderBy(troop => troop.FormationIndex)
                        .ToArray(),
                    TroopParentType.MapEntity => 
                        _facade.MapEntities.GetStoredTroops(request.SourceId)
                            .OrderBy(troop => troop.FormationIndex)
                            .ToArray(),
                    _ => throw new NotImplementedException($"Missing implementation for {request.SourceParentType}"),
                };
                
                if(request.SortByCost) {
                    // Sorts and then reverses, so troops are handled in the reverse of
                    // CompareByCost order.
                    Array.Sort(sourceTroopStates, _facade.Troops.CompareByCost);
                    sourceTroopStates = sourceTroopStates.Reverse().ToArray();
                }
                
                var destinationTroopStates = request.DestinationParentType switch
                {
                    TroopParentType.Commander => 
                        _facade.Troops.GetForCommander(request.DestinationId)
                            .OrderBy(troop => troop.FormationIndex)
                            .ToArray(),
                    TroopParentType.MapEntity =>
                        _facade.MapEntities.GetStoredTroops(request.DestinationId)
                            .OrderBy(troop => troop.FormationIndex)
                            .ToArray(),
                    _ => throw new NotImplementedException($"Missing implementation for {request.DestinationParentType}"),
                };

                // Nine is the most troops per parent that this planning accepts, for both sides.
                if (sourceTroopStates.Length > 9)
                {
                    throw new Exception($"There are more than {9} source troop states ({request.SourceParentType}). This should not happen!");
                }
                if (destinationTroopStates.Length > 9)
                {
                    throw new Exception($"There are more than {9} destination troop states ({request.DestinationParentType}). This should not happen!");
                }

                // Create temporary states to modify, so we don't modify the gamestate
                var source = new List<TemporaryTroopData>();
                var destination = new List<TemporaryTroopData>();
                // total tracks how many soldiers the source still holds in the plan; it keeps a
                // commander from being emptied.
                int total = 0;
                foreach (var state in sourceTroopStates)
                {
                    TemporaryTroopData temporaryTroopData = new TemporaryTroopData() { Id = state.Id, Size = state.Stats.Size, FormationIndex = state.FormationIndex };
                    source.Add(temporaryTroopData);
                    total += temporaryTroopData.Size;
                }
                foreach (var state in destinationTroopStates)
                {
                    TemporaryTroopData temporaryTroopData = new TemporaryTroopData() { Id = state.Id, Size = state.Stats.Size, FormationIndex = state.FormationIndex };
                    destination.Add(temporaryTroopData);
                }

                // Free formation slots are computed from the real destination troops, before any
                // planned move.
                int[] availableFormations = BattleMapUtility.GetAvailableFormations(BattleMapUtility.GetFormationStatus(destinationTroopStates));
                
                int unlockedSlotsAtDestination = 0;
                
                if (request.DestinationParentType == TroopParentType.Commander)
                {
                    // For a commander, the Command stat gives the number of usable slots.
                    unlockedSlotsAtDestination = _facade.Commanders.Get(request.DestinationId).Stats.Command.GetValue();
                }
                else
                {
                    ITroopStorageComponent troopStorageComponent = _facade.MapEntities.Get(request.DestinationId).GetComponent<ITroopStorageComponent>();
                    if (troopStorageComponent == null)
                    {
                        Debug.LogError("Troop storage component needed for mass move. Cannot continue");
                        // Returning here adds no commands, so nothing moves.
                        return;
                    }

                    unlockedSlotsAtDestination = troopStorageComponent.UnlockedSlots;
                }

                //Only allow unlocked slots
                availableFormations = availableFormations.Where(x => x < unlockedSlotsAtDestination).ToArray();
                
                // Free, unlocked slots in the order GetAvailableFormations returned them; each
                // dequeued slot is taken by one moved chunk.
                var queue = new Queue<int>(availableFormations);
                
                var commands = new List<SplitTroopCommand.Request>();

                // Neutral commanders may be emptied completely; a non-neutral commander source
                // always keeps at least one soldier in the plan.
                bool isNeutral = false;
                if(request.SourceParentType == TroopParentType.Commander)
                {
                    var commanderState = _facade.Commanders.Get(request.SourceId);
                    isNeutral = _facade.Teams.Get(commanderState.TeamId).GetIsNeutral();
                }
                

                foreach (var fromTroop in source)
                {
                    foreach (var toTroop in destination)
                    {
                        // Merging applies only to troops with the same Reference.
                        if (IsSame(fromTroop, toTroop))
                        {
                            //Handle this command and remove the troop size from the source troop
                            var troopState = _facade.Troops.Get(toTroop.Id);
                            // sizeBeforeMerge holds the room left in the destination troop: with a
                            // max size of 20 and 18 soldiers already there, it is 2.
                            int sizeBeforeMerge = _facade.GetMaxTroopSize(troopState.Reference, request.DestinationParentType, request.DestinationId) - toTroop.Size;
                            if (sizeBeforeMerge > 0)
                            {
                                // Example: a non-neutral commander whose only troop has 5 soldiers
                                // merges into a troop with room 2, so 2 move and total drops to 3.
                                // If total were 2 with room 10, moving 2 would empty the
                                // commander, so size drops to 1.
                                int size = math.min(fromTroop.Size, sizeBeforeMerge);
                                //If this will reduce the commander to 0, we do not want that
                                if (!isNeutral && request.SourceParentType == TroopParentType.Commander && total - size <= 0)
                                {
                                    //Reduce the size to the highest possible number. Will be 0 or bigger
                                    size = size - 1;

                                    //If the size is not bigger than 0, then we should not try to create a command for it
                                    if (size <= 0) { continue; }
                                }

                                // The temporary records are updated so later source troops see the
                                // reduced room and the remaining sizes.
                                toTroop.Size += size;
                                fromTroop.Size -= size;
                                total = total - size;
                                
                                // Each merge becomes a split of size soldiers into the slot of the
                                // matching destination troop.
                                commands.Add(new SplitTroopCommand.Request(fromTroop.Id, size, toTroop.FormationIndex, request.DestinationId, request.DestinationParentType));
                            }
                        }
                    }
                    
                    //Move what remains into free formation slots
                    int amountToMove = fromTroop.Size;
                    // A troop larger than one max-size stack takes several free slots, one chunk
                    // each, until it is fully moved or the slots run out; anything left stays at
                    // the source.
                    while (amountToMove > 0 && queue.Count > 0)
                    {
                        var troopState = _facade.Troops.Get(fromTroop.Id);
                        // The max size is taken for this troop's type at the destination parent.
                        int maxTroopSize = _facade.GetMaxTroopSize(troopState.Reference, request.DestinationParentType, request.DestinationId);
                        
                        int size = math.min(amountToMove, maxTroopSize);
                        //If this will reduce the commander to 0, we do not want that
                        if (!isNeutral && request.SourceParentType == TroopParentType.Commander && total - size <= 0)
                        {
                            //Reduce the size to the highest possible number. Will be 0 or bigger
                            size = size - 1;

                            //If the size is not bigger than 0, then we should not try to create a command for it
                            if (size <= 0) { break; }
                        }
                        // A slot is used only after the size check, so a chunk cut to nothing does
                        // not consume one.
                        var availableFormationIndex = queue.Dequeue();

                        fromTroop.FormationIndex = availableFormationIndex;
                        // The moved record joins the destination list, so later source troops with
                        // the same Reference also test it for merging.
                        destination.Add(fromTroop);
                        total -= size;
                        
                        amountToMove -= size;

                        commands.Add(new SplitTroopCommand.Request(fromTroop.Id, size, fromTroop.FormationIndex, request.DestinationId, request.DestinationParentType));
                    }
                }
                
                // Requests are added only after planning completes, in the order they were
                // planned.
                foreach (var command in commands) {
                    Add(command);
                }
            }
            
            /// <summary>
            /// Compares References through the live troop states, since the temporary copies hold
            /// no Reference.
            /// </summary>
            private bool IsSame(TemporaryTroopData fromTroop, TemporaryTroopData troopToMergeWith)
            {
                var fromState = _facade.Troops.Get(fromTroop.Id);
                var toState = _facade.Troops.Get(troopToMergeWith.Id);
                return fromState.Reference == toState.Reference;
            }
        }
    }
}
