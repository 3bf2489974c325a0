/*
 * Keeps the AI blackboard and the saved list of blackboard objects in the adventure state in step,
 * and prunes or flags blackboard entries when game events make them stale. Initialize subscribes
 * to facade command events and to region pre-deletion. BlackboardConfigure hooks the blackboard's
 * add and remove events, so chosen entry types are copied into
 * _adventureState.Ai.BlackboardObjects and removed entries are dropped from it. After a state
 * sync, UnpackSavedObjectsToRuntime empties that list and re-adds its entries to the blackboard.
 * Dispose detaches every handler that Initialize and BlackboardConfigure attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
    public class AiAdventureBlackboardObjectLifecycleKnowledgeSource : AbstractAiBlackboardObjectLifecycleKnowledgeSource, IInitializable, IDisposable
    {
        /// <summary>
        /// Its Ai.BlackboardObjects list is the saved copy that AddForSerialization and
        /// RemoveFromSerialization keep aligned with the blackboard.
        /// </summary>
        [Inject] private IAdventureState            _adventureState;
        [Inject] private ICommonAdventureFacade     _adventureFacade;
        [Inject] private IRegionManager<AdventureRegionData>  _regionManager;
        /// <summary>
        /// Used only to rebuild SelectedRegionBlackboardObject entries after a state sync.
        /// </summary>
        [Inject] private CommanderRegionDecisionInput _commanderRegionDecisionInput;
        
        public void Initialize()
        {
            _adventureFacade.Commands.OnNewRound += HandleNewRound;
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
            _adventureFacade.Commands.OnCommanderRemoved += HandleCommanderRemoved;
            _adventureFacade.Commands.OnSyncAdventureStateComplete += HandleSyncAdventureStateComplete;
            _regionManager.OnRegionPreDelete += HandleRegionPreDelete;
            _adventureFacade.Commands.OnCommand += HandleCommand;
            
            //Find the regions that don't exist anymore and prepare to reconfigure
            Blackboard.GetObjects<SelectedRegionBlackboardObject>().ForEach(r =>
            {
                // Flags an entry only when its region id still resolves to a disposed region; a
                // null value fails the property pattern, and ids absent from All leave the entry
                // untouched.
                if (_regionManager.Data.All.TryGetValue(r.RegionId, out var value) && value is { IsDisposed: true })
                {
                    //in case the region is totally gone, we don't care
                    //in case the region is dirty, that means we might be able to find the next region. Hence, we reconfigure
                    r.IsDirty = true;
                }
            });
        }

        protected override void BlackboardConfigure(IBlackboard blackboard)
        {
            // Each add and remove on the blackboard passes through these two handlers, which is
            // what keeps the saved list aligned with it.
            blackboard.OnObjectAdded += HandleObjectsAdded;
            blackboard.OnObjectRemoved += HandleObjectsRemoved;
        }

        private void HandleSyncAdventureStateComplete(OnSyncAdventureStateCompletePayload payload)
        {
            UnpackSavedObjectsToRuntime();
        }

        private void HandleCommanderRemoved(OnCommanderRemovedPayload payload)
        {
            // Matches on MuleCommanderId only; each removal raises OnObjectRemoved, so the entry
            // also leaves the saved list.
            Blackboard.GetObjects<MuleBlackboardObject>()
                      .Where(bo => bo.MuleCommanderId == payload.CommanderId)
                      .ForEach(b => Blackboard.RemoveObject(b));    
        }

        private void HandleRegionPreDelete(OnRegionPreDeletePayload payload)
        {
            // The entry is flagged, not removed, and keeps its old RegionId; it is flagged before
            // the region is deleted.
            Blackboard.GetObjects<SelectedRegionBlackboardObject>()
                      .Where(r => r.RegionId == payload.RegionId)
                      .ForEach(r => r.IsDirty = true);
        }

        private void HandleMagicGateChanged(SetMagicGateStatusCommand.Response payload)
        {
            Blackboard.GetObjects<WantDoorOpenedBlackboardObject>().ForEach(bo =>
            {
                // The response's mapEntityId is compared with the stored door hash, and the status
                // it reports is not checked, so any status response for that gate clears the wish.
                if (bo.DoorHash == payload.mapEntityId)
                {
                    Blackboard.RemoveObject(bo);
                }
            });
        }
        
        private void HandleObjectsRemoved(BlackboardObjectsRemovedPayload payload)
        {
            //this is why it's good to use the associated functions everywhere
            RemoveFromSerialization(payload.RemovedObject);
        }
        
        private void HandleObjectsAdded(BlackboardObjectsAddedPayload payload)
        {
            // Only the five listed types are saved; other types are neither saved nor maintained
            // here.
            switch (payload.AddedObject)
            {
                case WantDoorOpenedBlackboardObject d: AddForSerialization(d); break;
                case BuildingBlackboardObject b: AddForSerialization(b); break;
                case MuleBlackboardObject m: AddForSerialization(m); break;
                case CommanderRecruitArmyBlackboardObject cra: AddForSerialization(cra); break;
                case SelectedRegionBlackboardObject sr: AddForSerialization(sr); break;
                
                // Exhaustion entries are not saved; they go to the base class's
                // AddMaintainedObject with 1.
                case CommanderExhaustedBlackboardObject ce: AddMaintainedObject(ce, 1); break;
            }
        }

        private void HandleNewRound(OnNewRoundPayload payload)
        {
            NewRoundTick();
        }

        private void HandleNewTurn(OnNewTurnPayload payload)
        {
            // Cleanup runs only on turns that belong to exactly one team; a turn shared by several
            // teams skips it.
            if (payload.NewTurn.Teams.Count == 1)
            {
                var teamId = payload.NewTurn.Teams[0].TeamId;
                var teamState = _adventureFacade.Teams.Get(teamId);
                // An AI team's building entries are cleared when its own turn starts, so each one
                // lasts until that team's next turn.
                if (teamState.IsAiPlayer())
                {
                    Blackboard.GetObjects<BuildingBlackboardObject>()
                              .Where(bo => bo.TeamId == teamId)
                              .ForEach(b => Blackboard.RemoveObject(b));
                }
            }
        }

        private void HandleCommand(ICommandResponse response)
        {
            switch (response)
            {
                // Gate status responses are the only command responses handled here; all others
                // are ignored.
                case SetMagicGateStatusCommand.Response v: HandleMagicGateChanged(v); break;
            }
        }

        private void UnpackSavedObjectsToRuntime()
        {
            // The snapshot is taken before clearing because restored entries return to the saved
            // list through HandleObjectsAdded when the blackboard reports them added; without the
            // clear they would be saved twice.
            var objectsBeforeUnpack = new List<IBlackboardObject>(_adventureState.Ai.BlackboardObjects);
            _adventureState.Ai.BlackboardObjects.Clear();

            foreach (var objectBeforeUnpack in objectsBeforeUnpack)
            {
                switch (objectBeforeUnpack)
                {
                    // Only gate wishes are dropped here, from both blackboard and save; other door
                    // types reach the default case and are restored as they are.
                    case WantDoorOpenedBlackboardObject { DoorType: DoorType.Gate }:
                    {
                        //magic gates need to be refreshed from the map. It will become stale immediately
                        //We will replenish the blackboard once we receive the result of the gate's status command
                        break;
                    }
                    case SelectedRegionBlackboardObject selectedRegionData:
                    {
                        //find the region related to this entry
                        selectedRegionData.IsDirty = true;
                        // Setting IsDirty first means that a successfully restored entry will
                        // still be reconfigured.
                        var wielder = _adventureFacade.Commanders.Get(selectedRegionData.CommanderId);

                        // When the commander is gone or the restore fails, the entry is not
                        // re-added, so it also drops out of the save.
                        if (wielder != null && _commanderRegionDecisionInput.TryRestoreRegionBlackboardObject(selectedRegionData, wielder))
                        {
                            //add new SelectedRegionBlackboardObject back to blackboard
                            Blackboard.AddObject(objectBeforeUnpack);
                        }
                        else
                        {
                            UnityEngine.Debug.LogWarning($"Failed to restore serialized selected region for commander with ID:{selectedRegionData.CommanderId}. " +
                                $"Reason: {selectedRegionData.Reason} in region that previously had ID: {selectedRegionData.RegionId}");
                        }
                        break;
                    }
                    default:
                    {
                        // Entries are re-added as they are; only the types listed in
                        // HandleObjectsAdded are copied back into the saved list.
                        Blackboard.AddObject(objectBeforeUnpack);
                        break;
                    }
                }
            }
        }

        private void AddForSerialization(IBlackboardObject obj)
        {
            _adventureState.Ai.BlackboardObjects.Add(obj);
        }

        private void RemoveFromSerialization(IBlackboardObject obj)
        {
            // Called for every removed object, including types that were never saved.
            _adventureState.Ai.BlackboardObjects.Remove(obj);
        }
        
        public void Dispose()
        {
            _adventureFacade.Commands.OnNewRound -= HandleNewRound;
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
            _adventureFacade.Commands.OnCommanderRemoved -= HandleCommanderRemoved;
            _adventureFacade.Commands.OnSyncAdventureStateComplete -= HandleSyncAdventureStateComplete;
            _regionManager.OnRegionPreDelete -= HandleRegionPreDelete;
            _adventureFacade.Commands.OnCommand -= HandleCommand;
            // These two were attached in BlackboardConfigure and are released through the
            // Blackboard property.
            Blackboard.OnObjectAdded -= HandleObjectsAdded;
            Blackboard.OnObjectRemoved -= HandleObjectsRemoved;
        }
    }
}
