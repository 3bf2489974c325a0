/*
 * Connects game commands to their listeners. Each public action method builds one command request
 * and passes it to ProcessRequest, and its matching check builds the same request and passes it to
 * ValidateRequest. Both of these are left to subclasses. HandleResponseDelegate takes each
 * executed command response, matches it by type in one if-else chain and raises the typed events
 * for that kind of response. Every response that does not throw then goes to OnResponseExecuted,
 * OnCommand and OnAnyCommand, in that order. Commander, troop and team lookups read the adventure
 * state by id, and map entities come from the injected map entity manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.Bacterias;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using SongsOfConquest.Common.Ai.Adventure.Commands;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Common.Events.Battle;
using ArtifactTypes = SongsOfConquest.ArtifactTypes;

namespace SongsOfConquest.Common.Gamestate.Facade
{
    /// <summary>
    /// Abstract base that only builds requests and fans out responses. HandleResponseDelegate is
    /// protected, so no event here fires unless a subclass routes executed responses into it. How a
    /// request is checked or carried out is up to the subclass's ValidateRequest and
    /// ProcessRequest.
    /// </summary>
    public abstract class CommonCommandsFacade : ICommonCommandsFacade
    {
        /// <summary>
        /// Used only to turn an IMapEntityResult into a string before it is placed in an
        /// interaction result request.
        /// </summary>
        private IObjectSerializer _objectSerializer;
        /// <summary>
        /// Source for every lookup by id in this class: commanders, troops and teams are searched
        /// here by linear scan.
        /// </summary>
        private IAdventureState _adventureState;

        /// <summary>
        /// Filled by Zenject field injection after the constructor has run, so it must not be used
        /// from the constructor. It is read by MapEntityFromId and by the entity creation branch of
        /// HandleResponseDelegate.
        /// </summary>
        [Inject] protected ICommonMapEntityManager _commonMapEntityManager;

        /// <summary>
        /// Stores the two constructor dependencies. The map entity manager is not among them and
        /// arrives later through injection.
        /// </summary>
        public CommonCommandsFacade(IObjectSerializer objectSerializer, IAdventureState adventureState)
        {
            _objectSerializer = objectSerializer;
            _adventureState = adventureState;
        }

        /// <summary>
        /// Raised last for every response that reaches the end of HandleResponseDelegate, matched
        /// or not, and carries no data.
        /// </summary>
        public Action OnAnyCommand { get; set; }
        /// <summary>
        /// Receives the raw response after the typed events and the subclass hook have run, for
        /// listeners that switch on the response type themselves.
        /// </summary>
        public Action<ICommandResponse> OnCommand { get; set; }
        /// <summary>
        /// Raised once per distinct troop container whose troops changed, never once per troop. It
        /// fires for bacteria modifier changes and for troop size increases.
        /// </summary>
        public Action<OnTroopsUpdatedPayload> OnTroopsUpdated { get; set; }
        public Action OnRecruitmentPoolUpdated { get; set; }
        /// <summary>
        /// Tuple of interactor id and map entity id, copied from an interaction result response.
        /// </summary>
        public Action<(int interactorId, int mapEntityId)> OnInteractionResult { get; set; }

        public Action<ICommanderState> OnCommanderAdded { get; set; }
        public Action<int> OnCommanderRevived { get; set; }
        /// <summary>
        /// Arguments are the from-team id, the to-team id and the reason taken from the response,
        /// in that order.
        /// </summary>
        public Action<int, int, SetNonAggressionPactStatusCommand.Reason> OnNonAggressionPactUpdated { get; set; }
        /// <summary>
        /// Carries the artifact id and the tile it was dropped on.
        /// </summary>
        public Action<int, Vector2Int> OnDropArtifactOnGround { get; set; }

        public Action<OnCommanderRemovedPayload> OnCommanderRemoved { get; set; }

        public Action<ConvertCommanderCommand.Response> OnCommanderConverted { get; set; }
        /// <summary>
        /// Raised with the target id of each bacteria change set whose target type is a commander
        /// state.
        /// </summary>
        public Action<int> OnCommanderStatisticsChanged { get; set; }
        public Action<OnAttackCancelledPayload> OnAttackCancelled { get; set; }
        public Action<OnHostileOffersToJoinPayload> OnHostileOffersToJoin { get; set; }
        public Action<DisbandJoiningHostileCommanderPayload> OnDisbandJoiningHostileCommander { get; set; }

        public Action<ICommanderState> OnCommanderInternalStateChanged { get; set; }
        public Action<TeleportCommanderCommand.Response> OnCommanderTeleported { get; set; }
        /// <summary>
        /// Raised with the target id of each bacteria change set whose target type is a team state.
        /// </summary>
        public Action<int> OnTeamStatisticsChanged { get; set; }

        /// <summary>
        /// On an end-turn response this is raised after OnNewRound, when that one fires, and before
        /// the round data reset.
        /// </summary>
        public Action<OnNewTurnPayload> OnNewTurn { get; set; }
        public Action<OnNewRoundPayload> OnNewRound { get; set; }

        public Action OnBattleInitiated { get; set; }
        public Action<IBattleResult> OnBattleResult { get; set; }
        public Action<OnBattleFinalizedPayload> OnBattleFinalized { get; set; }

        public Action<OnCommanderMovedPayload> OnCommanderMoved { get; set; }
        public Action<int, bool> OnCommanderVisibility { get; set; }
        /// <summary>
        /// Raised after every commander move and also for an explicit movement decrease, so
        /// listeners see both ways movement points drop.
        /// </summary>
        public Action<ICommanderState> OnCommanderMovementDecreased { get; set; }

        public Action<RandomEventResult> OnRandomEvent { get; set; }

        public Action<OnResearchPurchasedPayload> OnResearchPurchased { get; set; }
        /// <summary>
        /// Raised both after a research purchase and when research state is set directly, with the
        /// research id and its enabled flag.
        /// </summary>
        public Action<int, bool> OnResearchStateChanged { get; set; }

        /// <summary>
        /// Shared by two response types: building pillage and troop dwelling pillage both produce
        /// this payload.
        /// </summary>
        public Action<OnBuildingPillagedPayload> OnBuildingPillaged { get; set; }

        /// <summary>
        /// Raised on an end turn with every team of the new turn marked not ready, and on a round
        /// data update with the response's own mappings.
        /// </summary>
        public Action<OnRoundDataUpdated> OnRoundDataUpdated { get; set; }
        public Action<OnTurnQueueUpdatedPayload> OnTurnQueueUpdated { get; set; }
        public Action OnMapSettingsUpdated { get; set; }
        public Action<OnBuildingStateChangedPayload> OnBuildingStateChanged { get; set; }
        public Action<OnConstructionStartedPayload> OnConstructionStarted { get; set; }
        /// <summary>
        /// Raised instead of OnConstructionUpdated when the progress response reports zero or fewer
        /// turns left.
        /// </summary>
        public Action<OnConstructionCompletedPayload> OnConstructionCompleted { get; set; }
        public Action<OnDisconnectedTeamDecisionMadePayload> OnDisconnectedTeamDecisionMade { get; set; }
        public Action<OnHostMigratedPayload> OnHostMigrated { get; set; }
        /// <summary>
        /// Raised once for each client in a sync state change response, each time with the same
        /// state.
        /// </summary>
        public Action<OnClientSyncStateChangedPayload> OnClientSyncStateChanged { get; set; }
        /// <summary>
        /// Raised only when the AI mode response targets the Both or Interpretation realm. Other
        /// realms produce no event.
        /// </summary>
        public Action<OnAiModeChangedPayload> OnAiModeChanged { get; set; } 
        public Action OnGameOver { get; set; }
        public Action<OnSyncAdventureStateCompletePayload> OnSyncAdventureStateComplete{ get; set; }
        public Action OnSyncAdventureStateAllClientsComplete{ get; set; }
        public Action<OnConstructionUpdatedPayload> OnConstructionUpdated { get; set; }
        public Action<OnConstructionCancelledPayload> OnConstructionCancelled { get; set; }
        
        /// <summary>
        /// Carries exactly one trigger data entry, picked by index from all the trigger data
        /// gathered for the response's trigger source.
        /// </summary>
        public Action<OnTriggerPayload> OnTrigger { get; set; }
        public Action OnTriggerSeriesCompleted { get; set; }
        public Action OnFadeToBlack { get; set; }
        public Action<AdventureGameResult> OnWinConditionComplete { get; set; }
        public Action<int> OnTeamKilled { get; set; }
        /// <summary>
        /// Raised only when the map entity manager already holds an entity with the created id.
        /// </summary>
        public Action<int> OnMapEntityCreated { get; set; }
        public Action<OnMapEntityDestroyedPayload> OnMapEntityDestroyed { get; set; }
        public Action<int> OnMapEntityEnabled { get; set; }
        public Action<int> OnMapEntityDisabled { get; set; }
        public Action<OnMapEntityClaimedPayload> OnMapEntityClaimed { get; set; }
        public Action<OnTeamLostPayload> OnTeamLost { get; set; }

        public Action<OnMapEntityConvertCompletedPayload> OnMapEntityConvertCompleted { get; set; }
        public Action<OnMapEntityRazeCompletedPayload> OnMapEntityRazeCompleted { get; set; }
        /// <summary>
        /// Raised with the team id both when income is registered and when it is unregistered, so
        /// listeners recompute rather than add or subtract.
        /// </summary>
        public Action<int> OnIncomeChanged { get; set; }
        public Action<MagicGateNotificationCommand.Response> OnMagicGateStatusChanged { get; set; }

        /// <summary>
        /// Turns one executed command response into typed events. Exactly one branch of the type
        /// chain runs, or none for unknown response types. The subclass hook and the two generic
        /// events follow in every case. The trigger branch can throw, and then the trailing three
        /// calls are skipped for that response.
        /// </summary>
        protected void HandleResponseDelegate(ICommandResponse r)
        {
            // A bacteria modifier change can touch commanders, troops and teams at once. Each
            // change set names its target by type name and id.
            if (r is ChangeAdventureBacteriaModifierCommand.Response change)
            {
                // Collects troop containers instead of raising per troop, so a container holding
                // several changed troops is announced once after the loop.
                List<(int parentId, TroopParentType parentType)> troopParentsToUpdateUI = new List<(int parentId, TroopParentType parentType)>();

                foreach (var changeSet in change.ChangeSets)
                {
                    // Type.GetType returns null for a name it cannot resolve.
                    // IsAssignableFrom(null) is false, so such a change set matches no branch
                    // below and is skipped without an event or a log.
                    var type = Type.GetType(changeSet.TargetTypeName);

                    // Checks run commander first, then troop, then team, so a type that implements
                    // more than one of these interfaces is handled only as the first match.
                    if (typeof(ICommanderState).IsAssignableFrom(type))
                    {
                        OnCommanderStatisticsChanged.SafeInvoke(changeSet.TargetId);
                    }
                    else if (typeof(ITroopState).IsAssignableFrom(type))
                    {
                        // Troops are matched by id in the adventure state. The troop itself is not
                        // announced, only its parent container.
                        var troop = _adventureState.Troops.FirstOrDefault(x => x.Id == changeSet.TargetId);
                        if (troop != null)
                        {
                            troopParentsToUpdateUI.Add((troop.ParentId, troop.ParentType));
                        }
                        else
                        {
                            // A missing troop is logged and skipped. The remaining change sets and
                            // the parent events for the troops that were found still go out.
                            Debug.LogError($"Failed to find troop to apply bacteria change set! Troop Id:{changeSet.TargetId}");
                        }
                    }
                    else if (typeof(ITeamState).IsAssignableFrom(type))
                    {
                        OnTeamStatisticsChanged.SafeInvoke(changeSet.TargetId);
                    }
                }

                // Distinct compares the value tuples on both fields. For example, troops changed
                // under (7, Commander), (7, Commander) and (12, Building) give two events, one for
                // commander 7 and one for building 12.
                var distinctParents = troopParentsToUpdateUI.Distinct();
                foreach (var (parentId, parentType) in distinctParents)
                {
                    OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload() { ParentId = parentId, ParentType = parentType });
                }
            }
            else if (r is IncreaseTroopSizeCommand.Response increaseTroopSize)
            {
                // Only the first listed troop id is looked up, so a single update is raised for
                // that troop's parent container.
                var anyTroopId = increaseTroopSize.TroopIds.First();
                var troop = _adventureState.Troops.Find(x => x.Id == anyTroopId);
                OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload() { ParentId = troop.ParentId, ParentType = troop.ParentType });
            }
            else if (r is RemoveFromRecruitmentPoolCommand.Response)
            {
                OnRecruitmentPoolUpdated.SafeInvoke();
            }
            else if (r is EndAdventureTurnCommand.Response endTurn)
            {
                // The new-round event goes out before the new-turn event, so round listeners have
                // updated before turn listeners run.
                if (endTurn.IsNewRound)
                {
                    OnNewRound.SafeInvoke(new OnNewRoundPayload()
                    {
                        IsNewChapter = endTurn.IsNewChapter
                    });
                }

                // Carries both old and new turn data and round numbers, so listeners can tell a
                // turn change within a round from one that crosses rounds.
                OnNewTurn.SafeInvoke(new OnNewTurnPayload()
                {
                    OldTurn = endTurn.OldTurn,
                    NewTurn = endTurn.NewTurn,
                    NewTurnNumber = endTurn.NewTurnNumber,
                    OldRoundNumber = endTurn.OldRoundNumber,
                    NewRoundNumber = endTurn.NewRoundNumber
                });

                // Every team in the new turn is reset to not ready. For example, a new turn with
                // teams 1, 2 and 3 gives three mappings, each with SetTeamAsNotReady, sent in a
                // single event.
                OnRoundDataUpdated.SafeInvoke(new OnRoundDataUpdated()
                {				
                    Mappings = endTurn.NewTurn.Teams.Select(team => new UpdateRoundDataMapping()
                    {
                        TeamId = team.TeamId,
                        RoundDataAction = UpdateRoundDataAction.SetTeamAsNotReady
                    }).ToArray()
                });
            }
            else if (r is UpdateRoundDataCommand.Response updateRoundData)
            {
                // Passes the response's mappings through unchanged, so ready and not-ready changes
                // requested through SetReadyToEndTurn reach listeners here.
                OnRoundDataUpdated.SafeInvoke(new OnRoundDataUpdated()
                {
                    Mappings = updateRoundData.Mappings
                });
            }
            else if (r is UpdateMapSettingsCommand.Response updateMapSettings)
            {
                OnMapSettingsUpdated.SafeInvoke();
            }
            else if (r is UpdateAndResortTurnStyleCommand.Response updateAndResortTurnStyle)
            {
                // Gives listeners both the old and the new round data so they can compare turn
                // order before and after the resort.
                OnTurnQueueUpdated.SafeInvoke(new OnTurnQueueUpdatedPayload()
                {
                    OldRound = updateAndResortTurnStyle.OldRoundData,
                    NewRound = updateAndResortTurnStyle.NewRoundData
                });
            }
            else if (r is SpawnCommanderCommand.Response spawnCommander)
            {
                // Passes the spawned commander state from the response directly, without a lookup
                // in the adventure state.
                OnCommanderAdded.SafeInvoke(spawnCommander.commander);
            }
            else if (r is RemoveCommanderCommand.Response removeCommander)
            {
                OnCommanderRemoved.SafeInvoke(new OnCommanderRemovedPayload()
                {
                    CommanderId = removeCommander.CommanderId,
                    WasKilled = removeCommander.WasKilled
                });
            }
            else if (r is ChangeCommanderInternalStateCommand.Response changeInternalState)
            {
                // The commander is resolved from the adventure state by id. If it is not there,
                // FirstOrDefault yields null and that null is passed to listeners.
                OnCommanderInternalStateChanged.SafeInvoke(CommanderFromId(changeInternalState.CommanderId));
            }
            else if (r is InitiateBattleCommand.Response)
            {
                OnBattleInitiated.SafeInvoke();
            }
            else if (r is BattleResultCommand.Response battleResult)
            {
                OnBattleResult.SafeInvoke(battleResult.Result);
            }
            else if (r is FinalizeBattleCommand.Response finalizeBattleCommand)
            {
                OnBattleFinalized.SafeInvoke(new OnBattleFinalizedPayload()
                {
                    AttackerTeamId = finalizeBattleCommand.AttackerTeamId,
                    DefenderTeamId = finalizeBattleCommand.DefenderTeamId,
                    WinningCommanderId = finalizeBattleCommand.WinningCommanderId,
                    LosingCommanderId = finalizeBattleCommand.LosingCommanderId,
                    QuickBattle = finalizeBattleCommand.QuickBattle
                });
            }
            else if (r is MoveCommanderCommand.Response moveCommander)
            {
                // Looked up once and shared by both events. The moved event goes first, then the
                // movement decrease for the same commander.
                var commander = CommanderFromId(moveCommander.Id);
                // Uses a null-conditional Invoke, so nothing runs when no listener is attached.
                // The payload includes the path and whether the move was stopped.
                OnCommanderMoved?.Invoke(new OnCommanderMovedPayload()
                {
                    commander = commander,
                    path = moveCommander.Path,
                    wasStopped = moveCommander.WasStopped
                });
                OnCommanderMovementDecreased?.Invoke(commander);
            }
            else if (r is DecreaseCommanderMovementCommand.Response revealCommander)
            {
                // Resolved from the adventure state like the other commander events, so listeners
                // get the current state object or null.
                var commander = CommanderFromId(revealCommander.CommanderId);
                OnCommanderMovementDecreased.SafeInvoke(commander);
            }
            else if (r is ReviveCommanderCommand.Response reviveCommander)
            {
                // Only the revived commander's id is passed. Listeners read the rest from the
                // state.
                OnCommanderRevived.SafeInvoke(reviveCommander.CommanderId);
            }
            else if (r is SetNonAggressionPactStatusCommand.Response nonAggressionPact)
            {
                // The reason from the response is forwarded, so listeners can tell pact changes
                // made through this facade, which always use Player, from other sources.
                OnNonAggressionPactUpdated.SafeInvoke(nonAggressionPact.FromTeamId, nonAggressionPact.ToTeamId, nonAggressionPact.Reason);
            }
            else if (r is DropArtifactOnGroundCommand.Response dropArtifactOnGroundCommand)
            {
                // Forwards the artifact id and the drop tile from the response.
                OnDropArtifactOnGround.SafeInvoke(dropArtifactOnGroundCommand.ArtifactId, dropArtifactOnGroundCommand.DropPosition);
            }
            else if (r is ConvertCommanderCommand.Response convertCommander)
            {
                // The whole response object is handed to listeners instead of a payload built
                // here.
                OnCommanderConverted?.Invoke(convertCommander);
            }
            else if (r is RandomEventCommand.Response randomEvent)
            {
                // Packs the team, seed, recipient id, recipient type name and event reference into
                // one result, so listeners replay the event from the seed and not from other data.
                RandomEventResult result = new RandomEventResult(randomEvent.TeamId, randomEvent.EventSeed, randomEvent.RecipientId, randomEvent.RecipientTypeName, randomEvent.EventReference);
                OnRandomEvent.SafeInvoke(result);
            }
            else if (r is BuyResearchCommand.Response purchaseResponse)
            {
                // The purchase event carries the research state object and the map entity where it
                // was bought.
                OnResearchPurchased?.Invoke(new OnResearchPurchasedPayload()
                {
                    Reseach = purchaseResponse.ResearchState,
                    MapEntityId = purchaseResponse.MapEntityId
                });
                // A purchase also raises the plain state change event, using the id and enabled
                // flag of the purchased research state, so state listeners need not also subscribe
                // to purchases.
                OnResearchStateChanged?.Invoke(purchaseResponse.ResearchState.Id, purchaseResponse.ResearchState.IsEnabled);
            }
            else if (r is SetResearchStateCommand.Response setResearchState)
            {
                // Direct research state changes reach listeners only through the state change
                // event, not through the purchase event.
                OnResearchStateChanged?.Invoke(setResearchState.ResearchId, setResearchState.IsEnabled);
            }
            else if (r is CancelAttackCommand.Response cancelAttack)
            {
                // Both commander ids of the cancelled attack are copied into the payload.
                OnAttackCancelled.SafeInvoke(new OnAttackCancelledPayload()
                {
                    AttackingCommanderId = cancelAttack.AttackingCommanderId,
                    DefendingCommanderId = cancelAttack.DefendingCommanderId
                });
            }
            else if (r is HostileOffersToJoinCommand.Response offerToJoin)
            {
                // The payload keeps the offer type along with the attacking and defending
                // commander ids.
                OnHostileOffersToJoin.SafeInvoke(new OnHostileOffersToJoinPayload()
                {
                    AttackingCommanderId = offerToJoin.AttackingCommanderId,
                    DefendingCommanderId = offerToJoin.DefendingCommanderId,
                    Type = offerToJoin.Type
                });
            }
            else if (r is DisbandJoiningHostileCommanderCommand.Response disbandJoining)
            {
                // Names the commander that was joining and the one that would have received it.
                OnDisbandJoiningHostileCommander.SafeInvoke(new DisbandJoiningHostileCommanderPayload()
                {
                    JoiningCommanderId = disbandJoining.JoiningCommanderId,
                    ReceivingCommanderId = disbandJoining.ReceivingCommanderId
                });
            }
            else if (r is SendInteractionResultCommand.Response interactionResult)
            {
                // Builds the tuple from the interactor id and the map entity id in the response.
                OnInteractionResult?.Invoke(new ValueTuple<int, int>(interactionResult.InteractorId, interactionResult.MapEntityId));
            }
            else if (r is PillageBuildingCommand.Response pillageBuilding)
            {
                // For buildings, the pillaged flag is derived by comparing the new building state
                // with Pillaged. Any other new state reports false.
                OnBuildingPillaged.SafeInvoke(new OnBuildingPillagedPayload() {
                    CommanderId = pillageBuilding.CommanderId,
                    EntityId = pillageBuilding.MapEntityId,
                    NewIsPillagedState = pillageBuilding.NewBuildingState == BuildingState.Pillaged,
                    GoldGained = pillageBuilding.GoldGained
                });
            }
            else if (r is PillageTroopDwellingCommand.Response pillageBuilding1)
            {
                // Troop dwelling responses carry the pillaged flag directly, so it is copied
                // without any comparison.
                OnBuildingPillaged.SafeInvoke(new OnBuildingPillagedPayload() {
                    CommanderId = pillageBuilding1.CommanderId,
                    EntityId = pillageBuilding1.MapEntityId,
                    NewIsPillagedState = pillageBuilding1.NewIsPillagedState,
                    GoldGained = pillageBuilding1.GoldGained
                });
            }
            else if (r is ChangeBuildingStateCommand.Response changeBuildingState)
            {
                // Forwards the entity id and the new building state as they are.
                OnBuildingStateChanged?.Invoke(new OnBuildingStateChangedPayload()
                {
                    EntityId = changeBuildingState.MapEntityId,
                    NewBuildingState = changeBuildingState.NewBuildingState
                });
            }
            else if (r is BuildOnBuildSiteCommand.Response buildOnSite)
            {
                // Only the entity id is sent. Listeners read blueprint and progress from the
                // state.
                OnConstructionStarted?.Invoke(new OnConstructionStartedPayload()
                {
                    EntityId = buildOnSite.EntityId,
                });
            }
            else if (r is UpdateConstructionProgressCommand.Response updateConstructionProgressCommand)
            {
                // The remaining turns decide which event fires. For example, 2 or 1 turns left
                // raise OnConstructionUpdated, while 0 or any negative value raises
                // OnConstructionCompleted. The two events never fire together for one response.
                if (updateConstructionProgressCommand.TurnsUntilConstructed <= 0)
                {
                    OnConstructionCompleted?.Invoke(new OnConstructionCompletedPayload()
                    {
                        EntityId = updateConstructionProgressCommand.EntityId,
                    });
                }
                else
                {
                    OnConstructionUpdated?.Invoke(new OnConstructionUpdatedPayload()
                    {
                        EntityId = updateConstructionProgressCommand.EntityId,
                    });  
                }
            }
            else if (r is CancelConstructionCommand.Response cancelConstructionCommand)
            {
                // Cancellation reports just the entity id.
                OnConstructionCancelled?.Invoke(new OnConstructionCancelledPayload()
                {
                    EntityId = cancelConstructionCommand.EntityId
                });
            }
            else if (r is TriggerExecutedCommand.Response triggerExecuted)
            {
                // Gathers every trigger data entry that belongs to the source. The response's
                // TriggerIndex then picks one of them, so the order in which entries are appended
                // decides what each index means.
                List<TriggerData> triggerData = new List<TriggerData>();
                
                switch (triggerExecuted.Source)
                {
                    // Entity area triggers combine two lists: first the entity's area trigger
                    // component data, if it has that component, then the area entry from its
                    // attackable component or the response's serialized fallback. For example, two
                    // component entries followed by one attackable entry put that last entry at
                    // index 2.
                    case TriggerExecutedCommand.TriggerSource.EntityAreaTrigger:
                    {
                        if (MapEntityFromId(triggerExecuted.TriggerEntityId)
                            .TryGetComponent(out IAreaTriggerComponent trigger))
                        {
                            triggerData.AddRange(trigger.TriggerData);
                        }
                        // Appends area data from the attackable component, or the serialized
                        // fallback, after the component entries. It adds nothing when the entity
                        // has no attackable component.
                        if (GetEntityTriggerData(triggerExecuted, CommanderTriggerType.Area, out var data))
                        {
                            triggerData.AddRange(data.TriggerData);
                        }
                        break;
                    }

                    case TriggerExecutedCommand.TriggerSource.EntityInteraction:
                        // GetComponent is used instead of TryGetComponent, so an entity that
                        // triggers through interaction has to carry an interactable component.
                        var mapEntityInteractionTriggers = MapEntityFromId(triggerExecuted.TriggerEntityId)
                            .GetComponent<IInteractableComponent>()
                            .TriggerData;
                        triggerData.AddRange(mapEntityInteractionTriggers);
                        break;

                    case TriggerExecutedCommand.TriggerSource.CommanderAreaTrigger:
                    {
                        // Commander-sourced triggers use the triggering commander's own entry of
                        // the matching type. If there is none, they use the data serialized in the
                        // response. If both are missing, nothing is added.
                        var commanderAreaTriggers = GetCommanderTriggerData(triggerExecuted, CommanderTriggerType.Area);
                        if (commanderAreaTriggers != null)
                        {
                            triggerData.AddRange(commanderAreaTriggers.TriggerData);
                        }

                        break;
                    }

                    // Same lookup as the area case but for pre-battle triggers. Only one commander
                    // entry, the first of that type, can be added.
                    case TriggerExecutedCommand.TriggerSource.CommanderPreBattleTrigger:
                    {
                        var commanderPreBattleTriggers = GetCommanderTriggerData(triggerExecuted, CommanderTriggerType.PreBattle);
                        if (commanderPreBattleTriggers != null)
                        {
                            triggerData.AddRange(commanderPreBattleTriggers.TriggerData);
                        }

                        break;
                    }

                    // Post-battle commander triggers follow the same first-match-or-serialized
                    // rule.
                    case TriggerExecutedCommand.TriggerSource.CommanderPostBattleTrigger:
                    {
                        var commanderPostBattleTriggers = GetCommanderTriggerData(triggerExecuted, CommanderTriggerType.PostBattle);
                        if (commanderPostBattleTriggers != null)
                        {
                            triggerData.AddRange(commanderPostBattleTriggers.TriggerData);
                        }

                        break;
                    }

                    // Post-death triggers use the same rule. The commander may already be gone
                    // from the state, and then only the serialized data can supply entries.
                    case TriggerExecutedCommand.TriggerSource.CommanderPostDeathTrigger:
                    {
                        var commanderPostDeathTriggers = GetCommanderTriggerData(triggerExecuted, CommanderTriggerType.PostDeath);
                        if (commanderPostDeathTriggers != null)
                        {
                            triggerData.AddRange(commanderPostDeathTriggers.TriggerData);
                        }

                        break;
                    }

                    // Entity-sourced battle triggers read the entity's attackable component. An
                    // entity without one adds nothing here, even when serialized data is present.
                    case TriggerExecutedCommand.TriggerSource.EntityPreBattleTrigger:
                    {
                        if (GetEntityTriggerData(triggerExecuted, CommanderTriggerType.PreBattle, out var data))
                        {
                            triggerData.AddRange(data.TriggerData);
                        }
                        
                        break;
                    }

                    // Post-battle entity triggers follow the same attackable-component rule as
                    // pre-battle.
                    case TriggerExecutedCommand.TriggerSource.EntityPostBattleTrigger:
                    {
                        if (GetEntityTriggerData(triggerExecuted, CommanderTriggerType.PostBattle, out var data))
                        {
                            triggerData.AddRange(data.TriggerData);
                        }
                        
                        break;
                    }
                    
                    // Post-death entity triggers use the same rule. The list stays empty when the
                    // entity has no attackable component.
                    case TriggerExecutedCommand.TriggerSource.EntityPostDeathTrigger:
                    {
                        if (GetEntityTriggerData(triggerExecuted, CommanderTriggerType.PostDeath, out var data))
                        {
                            triggerData.AddRange(data.TriggerData);
                        }
                        break;
                    }
                    
                    // Any source not listed above stops handling with an exception, before any
                    // trigger event is raised.
                    default:
                        throw new InvalidOperationException($"Source:{triggerExecuted.Source}is not supported as a trigger source.");
                }

                // An empty result throws here, before the index below is used, so listeners never
                // receive a trigger without data.
                if (triggerData == null || triggerData.Count == 0)
                {
                    throw new Exception($"Trigger source {triggerExecuted.Source} yielded no trigger data. This should not happen.");
                }

                // The chosen entry is triggerData[TriggerIndex], so the index must fall inside the
                // combined list built above. The ids, positions, team ids and random seed are
                // copied from the response as they are.
                OnTrigger?.Invoke(new OnTriggerPayload()
                {
                    Source = triggerExecuted.Source,
                    InteractingCommanderId = triggerExecuted.InteractingCommanderId,
                    InteractingCommanderTeamId = triggerExecuted.InteractingCommanderTeamId,
                    TriggerEntityId = triggerExecuted.TriggerEntityId,
                    TriggerCommanderId = triggerExecuted.TriggerCommanderId,
                    TriggerCommanderPosition = triggerExecuted.TriggerCommanderPosition,
                    TriggerCommanderTeamId = triggerExecuted.TriggerCommanderTeamId,
                    TriggerData = triggerData[triggerExecuted.TriggerIndex],
                    RandomSeed = triggerExecuted.RandomSeed
                });
            }
            else if (r is TriggerSeriesCompletedCommand.Response triggerSeriesCompleted)
            {
                // Signals the end of a trigger series without any payload.
                OnTriggerSeriesCompleted?.Invoke();
            }
            else if (r is TeleportCommanderCommand.Response commanderTeleported)
            {
                // The whole teleport response goes to listeners.
                OnCommanderTeleported?.Invoke(commanderTeleported);
            }
            else if (r is WinConditionCompletedCommand.Response gameWon)
            {
                // The result is built from the win condition, the winning partnership id and the
                // custom text in the response.
                OnWinConditionComplete.SafeInvoke(new AdventureGameResult(gameWon.Condition, gameWon.WinningPartnershipId, gameWon.CustomText));
            }
            else if (r is KillTeamCommand.Response teamKilled)
            {
                // Passes only the id of the killed team.
                OnTeamKilled.SafeInvoke(teamKilled.teamId);
            }
            else if (r is ClaimMapEntityCommand.Response claimEntity)
            {
                // The payload keeps both previous and new owner and state, so listeners can react
                // to the transition and not just to the end state.
                OnMapEntityClaimed.SafeInvoke(new OnMapEntityClaimedPayload()
                {
                    Action = claimEntity.Action,
                    InteractorId = claimEntity.InteractorId,
                    MapEntityId = claimEntity.MapEntityId,
                    NewState = claimEntity.NewState,
                    NewTeamId = claimEntity.NewTeamId,
                    PreviousOwnerTeamId = claimEntity.PreviousOwnerTeamId,
                    PreviousState = claimEntity.PreviousState
                });
            }
            else if (r is CreateAdventureMapEntityCommand.Response createEntity)
            {
                // A create response can name an entity the manager does not hold. Then no creation
                // event is raised, and the generic events below still fire.
                if (_commonMapEntityManager.Exists(createEntity.State.Id))
                {
                    OnMapEntityCreated.SafeInvoke(createEntity.State.Id);
                }
            }
            else if (r is DestroyMapEntityCommand.Response destroyEntity)
            {
                // Forwards owner, type, category and reason, because after destruction listeners
                // can no longer look these up from the entity.
                OnMapEntityDestroyed.SafeInvoke(new OnMapEntityDestroyedPayload()
                {
                    DestroyedMapEntityId = destroyEntity.MapEntityId,
                    OwningTeamId = destroyEntity.OwningTeamId,
                    MapEntityType = destroyEntity.Type,
                    MapEntityCategory = destroyEntity.MapEntityCategory,
                    Reason = destroyEntity.Reason
                });
            }
            else if (r is EnableMapEntityCommand.Response enableEntity)
            {
                // Forwards only the entity id.
                OnMapEntityEnabled.SafeInvoke((enableEntity.MapEntityId));
            }
            else if (r is DisableMapEntityCommand.Response disableEntity)
            {
                // Forwards only the entity id.
                OnMapEntityDisabled.SafeInvoke((disableEntity.MapEntityId));
            }
            else if (r is LoseConditionFulfilledCommand.Response teamLost)
            {
                // The payload keeps the losing team, the lose condition text and the custom text.
                OnTeamLost.SafeInvoke(new OnTeamLostPayload()
                {
                    TeamId = teamLost.TeamId,
                    LoseConditionText = teamLost.LoseConditionText,
                    CustomText = teamLost.CustomText
                });
            }
            else if (r is AdventureGameOverCommand.Response gameOver)
            {
                // Game over carries no data.
                OnGameOver.SafeInvoke();
            }
            else if (r is SyncAdventureStateCompleteCommand.Response syncComplete)
            {
                // Reports the id of the client whose adventure state sync finished.
                OnSyncAdventureStateComplete.SafeInvoke(new OnSyncAdventureStateCompletePayload(){ClientId = syncComplete.ClientToSync});
            }
            else if (r is SyncAdventureStateAllClientsCompleteCommand.Response continueAfterAllSync)
            {
                // Raised once the response says every client has synced. It carries no payload.
                OnSyncAdventureStateAllClientsComplete.SafeInvoke();
            }
            else if (r is SetAiModeCommand.Response aiModeChanged)
            {
                // The realm filter means a response for any realm other than Both or
                // Interpretation still reaches the generic events but not OnAiModeChanged.
                if ((aiModeChanged.SettingRealm == SetAiModeCommand.Realm.Both ||
                     aiModeChanged.SettingRealm == SetAiModeCommand.Realm.Interpretation))
                {
                    OnAiModeChanged.SafeInvoke(new OnAiModeChangedPayload(){TeamId = aiModeChanged.TeamId});
                }
            }
            else if (r is MakeDisconnectedTeamDecisionCommand.Response teamDecision)
            {
                // Forwards the team and the decision made for it.
                OnDisconnectedTeamDecisionMade.SafeInvoke(new OnDisconnectedTeamDecisionMadePayload()
                    {
                        TeamId = teamDecision.TeamId,
                        Decision = teamDecision.Decision
                    });
            }
            else if (r is OnHostMigratedCommand.Response hostMigrated)
            {
                // Reports the client id of the new host.
                OnHostMigrated.SafeInvoke(new OnHostMigratedPayload()
                {
                    NewHostClientId = hostMigrated.NewHostClientId
                });
            }
            else if (r is RebuildConvertedBuildingsCommand.Response convertComplete)
            {
                // Conversion and razing build payloads with the same four fields but go to
                // separate events.
                OnMapEntityConvertCompleted.SafeInvoke(new OnMapEntityConvertCompletedPayload()
                {
                    NewTeamId = convertComplete.NewTeamId,
                    EntityId = convertComplete.EntityId,
                    PreviousOwnerId = convertComplete.PreviousOwnerId,
                    PreviousMainBuildingType = convertComplete.PreviousMainBuildingType
                });
            }
            else if (r is RazeCompletedCommand.Response razeComplete)
            {
                // Forwards the new team, the entity, the previous owner and the previous main
                // building type.
                OnMapEntityRazeCompleted.SafeInvoke(new OnMapEntityRazeCompletedPayload()
                {
                    NewTeamId = razeComplete.NewTeamId,
                    EntityId = razeComplete.EntityId,
                    PreviousOwnerId = razeComplete.PreviousOwnerId,
                    PreviousMainBuildingType = razeComplete.PreviousMainBuildingType
                });
            }
            else if (r is ChangeClientSyncStateCommand.Response syncStateChange)
            {
                // One event per syncing client. An empty list raises none.
                foreach (var clientId in syncStateChange.SyncingClients)
                {
                    OnClientSyncStateChanged?.Invoke(new OnClientSyncStateChangedPayload(){ClientId = clientId, StateType = syncStateChange.State});
                }
            }
            else if (r is RegisterIncomeCommand.Response registerIncome)
            {
                // Registering income raises the shared income event for the team.
                OnIncomeChanged.SafeInvoke(registerIncome.TeamId);
            }
            else if (r is UnregisterIncomeCommand.Response unregisterIncome)
            {
                // Unregistering income raises the same event as registering, with the team id.
                OnIncomeChanged.SafeInvoke(unregisterIncome.TeamId);
            }
            else if (r is MagicGateNotificationCommand.Response magicGateNotification)
            {
                // The whole magic gate response goes to listeners.
                OnMagicGateStatusChanged?.Invoke(magicGateNotification);
            }

            // Order is fixed: the subclass hook, then OnCommand, then OnAnyCommand. Listeners on
            // the generic events therefore run after the typed events and the subclass's own
            // handling.
            OnResponseExecuted(r);
            OnCommand.SafeInvoke(r);
            OnAnyCommand.SafeInvoke();
        }

        /// <summary>
        /// Subclass hook called for every response after the typed events and before the generic
        /// ones.
        /// </summary>
        protected abstract void OnResponseExecuted(ICommandResponse r);

        /// <summary>
        /// Builds the same request as Move and returns only the success flag, so the check and the
        /// move describe the same command.
        /// </summary>
        public bool CanMove(int commanderId, Vector2Int destination)
        {
            var validationResult = ValidateRequest(new MoveCommanderCommand.Request(commanderId, destination));
            return validationResult.success;
        }

        /// <summary>
        /// Carries out the move through the subclass. The resulting response later raises
        /// OnCommanderMoved and OnCommanderMovementDecreased.
        /// </summary>
        public void Move(int commanderId, Vector2Int destination)
        {
            ProcessRequest(new MoveCommanderCommand.Request(commanderId, destination));
        }

        /// <summary>
        /// Passes the decrease amount through unchanged.
        /// </summary>
        public void DecreaseMovement(int commanderId, float amountToDecrease)
        {
            ProcessRequest(new DecreaseCommanderMovementCommand.Request(commanderId, amountToDecrease));
        }

        /// <summary>
        /// Maps the flag to SetTeamAsReady or SetTeamAsNotReady, the same mapping SetReadyToEndTurn
        /// uses, and validates that update.
        /// </summary>
        public bool CanSetReadyToEndTurn(int teamId, bool isReadyToEndTurn)
        {
            var action = isReadyToEndTurn ? UpdateRoundDataAction.SetTeamAsReady: UpdateRoundDataAction.SetTeamAsNotReady;
            var request = new UpdateRoundDataCommand.Request(teamId, action);
            var validationResult = ValidateRequest(request);
            return validationResult.success;
        }

        /// <summary>
        /// Sends the new settings. Listeners learn of the change through OnMapSettingsUpdated.
        /// </summary>
        public void SetMapSettings(MapSettings newSettings)
        {
            ProcessRequest(new UpdateMapSettingsCommand.Request(newSettings));
        }

        /// <summary>
        /// Sends a round data update for one team. Its response reaches listeners as
        /// OnRoundDataUpdated with the response's mappings.
        /// </summary>
        public void SetReadyToEndTurn(int teamId, bool isReadyToEndTurn)
        {
                var action = isReadyToEndTurn
                    ? UpdateRoundDataAction.SetTeamAsReady
                    : UpdateRoundDataAction.SetTeamAsNotReady;
                ProcessRequest(new UpdateRoundDataCommand.Request(teamId, action));
        }
        
        /// <summary>
        /// Validates an attack with NoDecisionMade handling and the same fixed trailing arguments
        /// (false, false, null) that Attack sends.
        /// </summary>
        public bool CanAttack(int attackingCommanderId, int defendingCommanderId, bool isQuickBattle = false)
        {
            var request = new AttackCommanderCommand.Request(attackingCommanderId: attackingCommanderId, defendingCommanderId: defendingCommanderId, fightOrFlightHandling: AttackCommanderCommand.FightOrFlightHandling.NoDecisionMade, false, false, null);
            return ValidateRequest(request).success;
        }

        /// <summary>
        /// Fight-or-flight handling defaults to NoDecisionMade, which matches what CanAttack
        /// checks. Other handling values are sent as given.
        /// </summary>
        public void Attack(int attackingCommanderId, int defendingCommanderId,
            AttackCommanderCommand.FightOrFlightHandling fightOrFlightHandling = AttackCommanderCommand.FightOrFlightHandling.NoDecisionMade)
        {
            ProcessRequest(new AttackCommanderCommand.Request(attackingCommanderId: attackingCommanderId, defendingCommanderId: defendingCommanderId, fightOrFlightHandling: fightOrFlightHandling, false, false, null));
        }

        /// <summary>
        /// Sends the cancel request. The response raises OnAttackCancelled.
        /// </summary>
        public void CancelAttack(int attackingCommanderId, int defendingCommanderId)
        {
            ProcessRequest(new CancelAttackCommand.Request(attackingCommanderId, defendingCommanderId));
        }
        
        /// <summary>
        /// The request type is written with its full namespace.
        /// </summary>
        public void AcceptOfferToJoin(int attackingCommanderId, int joiningCommanderId)
        {
            ProcessRequest(new SongsOfConquest.Common.Adventure.FightOrFlight.AcceptOfferToJoinCommand.Request(attackingCommanderId, joiningCommanderId));
        }

        /// <summary>
        /// The joining commander must exist in the adventure state. If it does not, an error is
        /// logged and no request is sent.
        /// </summary>
        public void DisbandJoiningHostileCommander(int attackingCommanderId, int joiningCommanderId)
        {
            var state = _adventureState.Commanders.FirstOrDefault(x => x.Id == joiningCommanderId);
            if (state != null)
            {
                ProcessRequest(new DisbandJoiningHostileCommanderCommand.Request(attackingCommanderId, joiningCommanderId));
            }
            else
            {
                Debug.LogError($"Failed to disband joining hostile commander! It does not exist! Id:{joiningCommanderId}");
            }
        }

        /// <summary>
        /// Starts skill selection for the commander.
        /// </summary>
        public void InitiateSkillSelectionForCommander(int commanderId)
        {
            ProcessRequest(new CommanderSkillSelectionCommand.Request(commanderId));
        }
        /// <summary>
        /// Validates the same skill selection request that InitiateSkillSelectionForCommander sends
        /// and returns the full result.
        /// </summary>
        public ValidationResult CanChoseSkillSkill(int commanderId)
        {
            return ValidateRequest(new CommanderSkillSelectionCommand.Request(commanderId));
        }

        /// <summary>
        /// Returns the full validation result, so callers can read more than the success flag.
        /// </summary>
        public ValidationResult CanLevelUpMapEntity(int mapEntityId)
        {
            return ValidateRequest(new LevelUpMapEntityCommand.Request(mapEntityId));
        }
        
        /// <summary>
        /// Sends the level-up request for the map entity.
        /// </summary>
        public void LevelUpMapEntity(int mapEntityId)
        {
            ProcessRequest(new LevelUpMapEntityCommand.Request(mapEntityId));
        }

        /// <summary>
        /// All placement and post-battle arrays are passed by reference into the request. Nothing
        /// is checked or copied here.
        /// </summary>
        public void ReplayQuickBattleInManualMode(MapFormat map, int attackingCommanderId,
            BattleTroopPlacementDefinition[] attackerPlacements, PostBattleAction[] attackerPostBattleActions, int defendingCommanderId,
            BattleTroopPlacementDefinition[] defenderPlacements)
        {   
            ProcessRequest(new ReplayQuickBattleInManualCommand.Request()
            {
                Map = map,
                AttackingCommanderId = attackingCommanderId,
                AttackerPlacements = attackerPlacements,
                AttackerPostBattleActions = attackerPostBattleActions,
                DefendingCommanderId = defendingCommanderId,
                DefenderPlacements = defenderPlacements
            });
        }

        /// <summary>
        /// Always sends Player as the reason, so the response's reason tells listeners the change
        /// came through this facade.
        /// </summary>
        public void SetNonAggressionPactStatus(int fromTeamId, int toTeamId,
            bool newStatus)
        {
            ProcessRequest(new SetNonAggressionPactStatusCommand.Request(fromTeamId, toTeamId, newStatus, SetNonAggressionPactStatusCommand.Reason.Player));
        }

        /// <summary>
        /// Validates the exact request SetNonAggressionPactStatus would send, Player reason
        /// included.
        /// </summary>
        public ValidationResult CanSetNonAggressionPactStatus(int fromTeamId, int toTeamId, bool newStatus)
        {
            return ValidateRequest(new SetNonAggressionPactStatusCommand.Request(fromTeamId, toTeamId, newStatus, SetNonAggressionPactStatusCommand.Reason.Player));
        }

        /// <summary>
        /// Reads the current pact from the from-team's list and requests the opposite. For example,
        /// if team 1 lists team 3, the request sets false, otherwise true. An unknown from-team
        /// sends nothing.
        /// </summary>
        public void ToggleNonAggressionPactStatus(int fromTeamId, int toTeamId)
        {
            var teamState = _adventureState.Teams.FirstOrDefault(t => t.Id == fromTeamId);
            if (teamState != null)
            {
                var currentNonAggressionPact = teamState.NonAggressionPacts.Contains(toTeamId);
                ProcessRequest(new SetNonAggressionPactStatusCommand.Request(fromTeamId, toTeamId, !currentNonAggressionPact, SetNonAggressionPactStatusCommand.Reason.Player));
            }
        }

        /// <summary>
        /// True when either setting would validate. It does not read the current pact, so a true
        /// result does not say which way a toggle would go.
        /// </summary>
        public bool CanToggleNonAggressionPactStatus(int fromTeamId, int toTeamId)
        {
            return CanSetNonAggressionPactStatus(fromTeamId, toTeamId, true).success || CanSetNonAggressionPactStatus(fromTeamId, toTeamId, false).success;
        }

        /// <summary>
        /// Takes the commander's first trigger of the wanted type. When the commander is missing,
        /// has no triggers or has none of that type, it falls back to the response's serialized
        /// data, which may itself be null.
        /// </summary>
        private CommanderTriggerData GetCommanderTriggerData(TriggerExecutedCommand.Response response,
            CommanderTriggerType triggerType)
        {
            var triggersFromCommander = CommanderFromId(response.TriggerCommanderId)?.Triggers;
            CommanderTriggerData commanderTriggerData = null;
            if (triggersFromCommander != null && triggersFromCommander.Length > 0)
            {
                commanderTriggerData = triggersFromCommander.FirstOrDefault(x => x.Type == triggerType);
            }

            if (commanderTriggerData == null)
            {
                commanderTriggerData = response.SerializedTriggerData;
            }

            return commanderTriggerData;
        }

        /// <summary>
        /// Returns false at once when the entity lacks an attackable component, without looking at
        /// the serialized data. The entity is used without a null check, so the id has to resolve.
        /// </summary>
        private bool GetEntityTriggerData(TriggerExecutedCommand.Response response, CommanderTriggerType triggerType, out CommanderTriggerData data)
        {
            data = null;
            if (!MapEntityFromId(response.TriggerEntityId).TryGetComponent(out IAttackableComponent triggerEntityData))
            {
                return false;
            }

            var triggersFromEntity = triggerEntityData.Triggers;
            CommanderTriggerData triggerData = null;
            if (triggersFromEntity != null && triggersFromEntity.Count > 0)
            {
                triggerData = triggersFromEntity.FirstOrDefault(x => x.Type == triggerType);
            }

            // Entity triggers of the wanted type take priority, and the serialized data is only a
            // fallback. True is returned only when one of them exists.
            data = triggerData ?? response.SerializedTriggerData;
            return data != null;
        }

        /// <summary>
        /// The walls request is built with false, the same as in LevelUpMapEntityWalls, so the
        /// check matches the action.
        /// </summary>
        public ValidationResult CanLevelUpMapEntityWalls(int mapEntityId)
        {
            return ValidateRequest(new LevelUpMapEntityWallsCommand.Request(mapEntityId, false));
        }

        public void LevelUpMapEntityWalls(int mapEntityId)
        {
            ProcessRequest(new LevelUpMapEntityWallsCommand.Request(mapEntityId, false));
        }

        /// <summary>
        /// The blueprint id is a ushort, matching the request's parameter.
        /// </summary>
        public ValidationResult CanBuildOnBuildSite(int buildSiteId, ushort buildingBlueprintId)
        {
            return ValidateRequest(new BuildOnBuildSiteCommand.Request(buildSiteId, buildingBlueprintId));
        }

        public void BuildOnBuildSite(int buildSiteId, ushort buildingBlueprintId)
        {
            ProcessRequest(new BuildOnBuildSiteCommand.Request(buildSiteId, buildingBlueprintId));
        }

        /// <summary>
        /// Overload for buying a commander at a world position. The request takes the reference
        /// first and the team second.
        /// </summary>
        public ValidationResult CanBuyCommander(int teamId, CommanderReference reference, Vector2Int worldPosition)
        {
            return ValidateRequest(new BuyCommanderCommand.Request(reference, teamId, worldPosition));
            
        }

        /// <summary>
        /// Overload that places the purchase at a map entity instead of a tile. There is only a
        /// position-based BuyCommander to match it.
        /// </summary>
        public ValidationResult CanBuyCommander(int teamId, CommanderReference reference, int mapEntityId)
        {
            return ValidateRequest(new BuyCommanderCommand.Request(reference, teamId, mapEntityId));
        }
        
        /// <summary>
        /// Sends the position-based purchase. Its argument order matches the position overload of
        /// CanBuyCommander.
        /// </summary>
        public void BuyCommander(int teamId, CommanderReference reference, Vector2Int worldPosition)
        {
            ProcessRequest(new BuyCommanderCommand.Request(reference, teamId, worldPosition));
            
        }

        /// <summary>
        /// Returns the full result for reviving at the given spawn position.
        /// </summary>
        public ValidationResult CanReviveCommander(int commanderId, Vector2Int spawnPosition)
        {
            return ValidateRequest(new ReviveCommanderCommand.Request(commanderId, spawnPosition));
        }
        
        public void ReviveCommander(int commanderId, Vector2Int spawnPosition)
        {
            ProcessRequest(new ReviveCommanderCommand.Request(commanderId, spawnPosition));
        }

        /// <summary>
        /// The check and SellBuilding build the same request with 0.5f and DestroyReason.Sell, so a
        /// passing check describes the exact sale.
        /// </summary>
        public bool CanSellBuilding(int mapEntityId)
        {
            var request = new SellBuildingCommand.Request(mapEntityId, 0.5f,DestroyReason.Sell);
            var validate = ValidateRequest(request);
            return validate.success;
        }

        public void SellBuilding(int mapEntityId)
        {
            ProcessRequest(new SellBuildingCommand.Request(mapEntityId, 0.5f,DestroyReason.Sell));
        }

        /// <summary>
        /// Returns only the success flag. The cancellation response later raises
        /// OnConstructionCancelled.
        /// </summary>
        public bool CanCancelConstruction(int mapEntityId)
        {
            var request = new CancelConstructionCommand.Request(mapEntityId);
            var validate = ValidateRequest(request);
            return validate.success;
        }

        public void CancelConstruction(int mapEntityId)
        {
            ProcessRequest(new CancelConstructionCommand.Request(mapEntityId));
        }
        /// <summary>
        /// Only the recruitment pool's map entity id goes into the request, in Default purchase
        /// mode. A null pool fails before any validation.
        /// </summary>
        public bool CanBuyTroops(int parentId, TroopParentType parentType, TroopReference[] troops, IRecruitmentPoolComponent recruitmentPool)
        {
            var request = new BuyTroopsCommand.Request(parentId, parentType, troops, recruitmentPool.MapEntity.Id, BuyTroopsCommand.PurchaseMode.Default);
            var validate = ValidateRequest(request);
            return validate.success;
        }

        /// <summary>
        /// Builds the same request as CanBuyTroops.
        /// </summary>
        public void BuyTroops(int parentId, TroopParentType parentType, TroopReference[] troops, IRecruitmentPoolComponent recruitmentPool)
        {
            var request = new BuyTroopsCommand.Request(parentId, parentType, troops, recruitmentPool.MapEntity.Id, BuyTroopsCommand.PurchaseMode.Default);
            ProcessRequest(request);
        }

        /// <summary>
        /// The request takes the research type first, then team, then map entity, not the order of
        /// this method's parameters.
        /// </summary>
        public ValidationResult CanBuyResearch(int mapEntityId, ResearchTypes type, int teamId)
        {
            var request = new BuyResearchCommand.Request(type, teamId, mapEntityId);
            return ValidateRequest(request);
        }
        
        public void BuyResearch(int mapEntityId, ResearchTypes type, int teamId)
        {
            var request = new BuyResearchCommand.Request(type, teamId, mapEntityId);
            ProcessRequest(request);
        }

        /// <summary>
        /// Adds the chosen skill with false as the final argument.
        /// </summary>
        public void ChooseCommanderSkill(int commanderId, SkillReference chosenSkill)
        {
            ProcessRequest(new AddSkillCommand.Request(commanderId, chosenSkill, false));
        }

        /// <summary>
        /// The result is serialized to a string before it is put in the request, so only the
        /// serialized form travels with the command.
        /// </summary>
        public void SendInteractionResult(int interactorId, Vector2Int interactionPoint, Type componentType,
            IMapEntityResult result)
        {
            string serialized = _objectSerializer.Serialize(result);
            var request = new SendInteractionResultCommand.Request(interactorId, interactionPoint, componentType,
                serialized);
            ProcessRequest(request);
        }

        /// <summary>
        /// Serializes the result again on its own, so the string checked here is produced
        /// separately from the one SendInteractionResult sends.
        /// </summary>
        public bool CanSendInteractionResult(int interactorId, Vector2Int interactionPoint, Type componentType,
            IMapEntityResult result)
        {
            string serialized = _objectSerializer.Serialize(result);
            var request = new SendInteractionResultCommand.Request(interactorId, interactionPoint, componentType,
                serialized);
            return ValidateRequest(request).success;
        }

        /// <summary>
        /// Declares troop placements and the quick battle wish together in one request.
        /// </summary>
        public void SetAsReadyForBattle(int commanderId, BattleTroopPlacementDefinition[] troopPlacements, bool wantsQuickBattle)
        {
            ProcessRequest(new DeclareTroopPlacementCommand.Request(commanderId, troopPlacements, wantsQuickBattle));
        }

        /// <summary>
        /// The check and MarketplaceConvert fill the same five fields, so a passing check matches
        /// the conversion that follows.
        /// </summary>
        public bool CanMarketplaceConvert(MarketplaceType type, int teamId, ResourceType from, ResourceType to, int amount)
        {
            var request = new MarketplaceCommand.Request()
            {
                Type = type,
                TeamId = teamId,
                From = from,
                To = to,
                Amount = amount
            };

            var validate = ValidateRequest(request);
            return validate.success;
        }

        public void MarketplaceConvert(MarketplaceType type, int teamId, ResourceType from, ResourceType to, int amount)
        {
            var request = new MarketplaceCommand.Request()
            {
                Type = type,
                TeamId = teamId,
                From = from,
                To = to,
                Amount = amount
            };

            ProcessRequest(request);
        }

        /// <summary>
        /// Validates a split into the given formation slot of the destination parent and returns
        /// only success.
        /// </summary>
        public bool CanSplitTroop(int troopId, int sizeToSplit, int newFormationIndex, int destinationParentId,
            TroopParentType destinationParentType)
        {
            var request = new SplitTroopCommand.Request(troopId, sizeToSplit, newFormationIndex, destinationParentId, destinationParentType);
            var result = ValidateRequest(request);
            return result.success;
        }
        
        public void SplitTroop(int troopId, int sizeToSplit, int newFormationIndex, int destinationParentId,
            TroopParentType destinationParentType)
        {
            var request = new SplitTroopCommand.Request(troopId, sizeToSplit, newFormationIndex, destinationParentId, destinationParentType);
            ProcessRequest(request);
        }

        /// <summary>
        /// Both troops are given with their formation slot and parent, so a swap can cross parents.
        /// </summary>
        public bool CanSwapTroopPlace(int troopId1, int formationIndex1, int parentId1, TroopParentType parentType1, int troopId2, int formationIndex2, int parentId2, TroopParentType parentType2)
        {

            var request = new SwapTroopsCommand.Request(troopId1, formationIndex1, parentId1, parentType1, troopId2, formationIndex2, parentId2, parentType2);
            var result = ValidateRequest(request);
            return result.success;
        }
        public void SwapTroopPlace(int troopId1, int formationIndex1, int parentId1, TroopParentType parentType1, int troopId2, int formationIndex2, int parentId2, TroopParentType parentType2)
        {
            ProcessRequest(new SwapTroopsCommand.Request(troopId1, formationIndex1, parentId1, parentType1, troopId2, formationIndex2, parentId2, parentType2));
        }

        /// <summary>
        /// Merges the troops inside one parent.
        /// </summary>
        public void AutoMergeTroops( int parentId, TroopParentType parentType)
        {
            ProcessRequest(new AutoMergeTroopsCommand.Request(parentId, parentType));
        }

        /// <summary>
        /// Returns the full result for removing one troop.
        /// </summary>
        public ValidationResult CanRemoveTroop(int troopId)
        {
            var request = new RemoveTroopCommand.Request(troopId);
            return ValidateRequest(request);
        }

        public void RemoveTroop(int troopId)
        {
            ProcessRequest(new RemoveTroopCommand.Request(troopId));
        }

        /// <summary>
        /// Validates swapping all troops between two commanders.
        /// </summary>
        public ValidationResult CanSwapTroops(int commander1Id, int commander2Id)
        {
            var request = new SwapAllTroopsCommand.Request(commander1Id, commander2Id);
            return ValidateRequest(request);
        }

        public void SwapTroops(int commander1Id, int commander2Id)
        {
            ProcessRequest(new SwapAllTroopsCommand.Request(commander1Id, commander2Id));
        }

        /// <summary>
        /// The check and MassMoveTroops both send false as the last argument, so they describe the
        /// same move.
        /// </summary>
        public bool CanMassMoveTroops(TroopParentType fromType, int fromParentId, TroopParentType toType, int toParentId)
        {
            var request = new MassMergeAndMoveTroopsCommand.Request(fromType, fromParentId, toType, toParentId, false);
            return ValidateRequest(request).success;
        }

        public void MassMoveTroops(TroopParentType fromType, int fromParentId, TroopParentType toType, int toParentId)
        {
            ProcessRequest(new MassMergeAndMoveTroopsCommand.Request(fromType, fromParentId, toType, toParentId, false));
        }

        /// <summary>
        /// Returns only the success flag for storing the commander in the building.
        /// </summary>
        public bool CanStoreCommander(int commanderId, int mapEntityId)
        {
            return ValidateRequest(new StoreCommanderInBuildingCommand.Request(commanderId, mapEntityId)).success;
        }
        
        public void StoreCommander(int commanderId, int mapEntityId)
        {
            ProcessRequest(new StoreCommanderInBuildingCommand.Request(commanderId, mapEntityId));
        }

        /// <summary>
        /// Needs only the building's id to eject its commander.
        /// </summary>
        public void EjectCommander(int mapEntityId)
        {
            ProcessRequest(new EjectCommanderFromBuildingCommand.Request(mapEntityId));
        }

        public ValidationResult CanEjectCommander(int mapEntityId)
        {
            return ValidateRequest(new EjectCommanderFromBuildingCommand.Request(mapEntityId));
        }

        /// <summary>
        /// The two-argument request sets a town selection.
        /// </summary>
        public void SetRallyPointTownSelection(int rallyPointId, int chosenTownId)
        {
            ProcessRequest(new SetRallyPointTownSelectionCommand.Request(rallyPointId, chosenTownId));
        }

        /// <summary>
        /// The one-argument request clears the rally point's selection.
        /// </summary>
        public void ClearRallyPointTownSelection(int rallyPointId)
        {
            ProcessRequest(new SetRallyPointTownSelectionCommand.Request(rallyPointId));
        }

        /// <summary>
        /// Returns only the success flag for disbanding.
        /// </summary>
        public bool CanDisbandCommander(int commanderId)
        {
            return ValidateRequest(new DisbandCommanderCommand.Request(commanderId)).success;
        }

        public void DisbandCommander(int commanderId)
        {
            ProcessRequest(new DisbandCommanderCommand.Request(commanderId));
        }

        /// <summary>
        /// Raze, convert, occupy and loot each send their own request type with the same two ids.
        /// No checks are offered for these here.
        /// </summary>
        public void SiegeRaze(int attackingCommanderId, int mapEntityId)
        {
            ProcessRequest(new SiegeRazeCommand.Request(attackingCommanderId, mapEntityId));
        }
        
        public void SiegeConvert(int attackingCommanderId, int mapEntityId)
        {
            ProcessRequest(new SiegeConvertCommand.Request(attackingCommanderId, mapEntityId));
        }

        public void SiegeOccupy(int attackingCommanderId, int mapEntityId)
        {
            ProcessRequest(new SiegeOccupyCommand.Request(attackingCommanderId, mapEntityId));
        }

        /// <summary>
        /// Sets the siege claim state on the entity. CanChangeSiege validates the identical
        /// request.
        /// </summary>
        public void ChangeSiege(int mapEntityId, MapEntityClaimState state)
        {
            ProcessRequest(new ChangeMapEntitySiegeCommand.Request(mapEntityId, state));
        }

        public ValidationResult CanChangeSiege(int mapEntityId, MapEntityClaimState state)
        {
            return ValidateRequest(new ChangeMapEntitySiegeCommand.Request(mapEntityId, state));
        }

        public void SiegeLoot(int attackingCommanderId, int mapEntityId)
        {
            ProcessRequest(new SiegeLootCommand.Request(attackingCommanderId, mapEntityId));
        }

        /// <summary>
        /// The quickbar array is passed into the request as is.
        /// </summary>
        public void UpdateSpellbookQuickbar(int commanderId, int[] quickBar)
        {
            ProcessRequest(new UpdateAdventureSpellQuickbarCommand.Request(commanderId, quickBar));
        }

        /// <summary>
        /// Forwards the grudge value against the other team without any range check here.
        /// </summary>
        public void SetTeamAiGrudge(int teamId, int teamIdToGrudgeAgainst, float value)
        {
            ProcessRequest(new AiAlterGrudgeCommand.Request(teamId, teamIdToGrudgeAgainst, value));
        }

        /// <summary>
        /// The default amount of -1 is passed unchanged into the request. Only the pool's map
        /// entity id is used.
        /// </summary>
        public void UpgradeTroops(int troopId, TroopUpgradeType upgradeType, IRecruitmentPoolComponent recruitmentPool, int amount = -1)
        {
            var request = new UpgradeTroopCommand.Request(troopId, upgradeType, recruitmentPool.MapEntity.Id, amount);
            ProcessRequest(request);
        }

        /// <summary>
        /// Upgrades troops held in the pool, addressed by troop reference, team and map entity.
        /// </summary>
        public void UpgradeTroopsInPool(TroopReference troopReference, int teamId, int mapEntityId)
        {
            var request = new UpgradeTroopsInPoolCommand.Request(troopReference, teamId, mapEntityId);
            ProcessRequest(request);
        }

        /// <summary>
        /// Builds the same request as UpgradeTroops, with the same -1 default.
        /// </summary>
        public ValidationResult CanUpgradeTroops(int troopId, TroopUpgradeType upgradeType, IRecruitmentPoolComponent recruitmentPool, int amount = -1)
        {
            var request = new UpgradeTroopCommand.Request(troopId, upgradeType, recruitmentPool.MapEntity.Id, amount);
            return ValidateRequest(request);
        }
        
        /// <summary>
        /// Validates the same request UpgradeTroopsInPool sends.
        /// </summary>
        public ValidationResult CanUpgradeTroopsInPool(TroopReference troopReference, int teamId, int mapEntityId)
        {
            var request = new UpgradeTroopsInPoolCommand.Request(troopReference, teamId, mapEntityId);
            return ValidateRequest(request);
        }

        /// <summary>
        /// Moves an artifact to the given slot and position.
        /// </summary>
        public void RearrangeArtifact(int artifactId, InventorySlot targetSlot, int positionIndex)
        {
            ProcessRequest(new RearrangeArtifactCommand.Request(artifactId, targetSlot, positionIndex));
        }

        /// <summary>
        /// Only the type of the reference is sent, not the reference itself.
        /// </summary>
        public void CreateArtifact(ArtifactReference artifactReference, int ownerId)
        {
            ProcessRequest(new CreateArtifactCommand.Request(artifactReference.type, ownerId));
        }
        
        /// <summary>
        /// Projects all references to their types and sends one request for the whole batch, not
        /// one per artifact.
        /// </summary>
        public void CreateArtifacts(ArtifactReference[] artifactReference, int ownerId)
        {
            ProcessRequest(new CreateArtifactCommand.Request(artifactReference.Select(x => x.type).ToArray(), ownerId));
        }

        public ValidationResult CanRearrangeArtifact(int artifactId, InventorySlot targetSlot, int positionIndex)
        {
            return ValidateRequest(new RearrangeArtifactCommand.Request(artifactId, targetSlot, positionIndex));
        }

        /// <summary>
        /// Gives the artifact to a new owner at the given slot and position. CanGiveArtifact
        /// validates the same request.
        /// </summary>
        public void GiveArtifact(int newOwnerId, int artifactId, InventorySlot targetSlot, int positionIndex)
        {
            ProcessRequest(new GiveArtifactCommand.Request(newOwnerId, artifactId, targetSlot, positionIndex));
        }

        public void DestroyArtifact(int artifactId)
        {
            ProcessRequest(new DestroyArtifactCommand.Request(artifactId));
        }

        public ValidationResult CanDestroyArtifact(int artifactId)
        {
            return ValidateRequest(new DestroyArtifactCommand.Request(artifactId));
        }

        /// <summary>
        /// The response later raises OnDropArtifactOnGround with the artifact and the tile.
        /// </summary>
        public void DropArtifactOnGround(int artifactId, Vector2Int dropPosition)
        {
            ProcessRequest(new DropArtifactOnGroundCommand.Request(artifactId, dropPosition));
        }

        public ValidationResult CanDropArtifactOnGround(int artifactId, Vector2Int dropPosition)
        {
            return ValidateRequest(new DropArtifactOnGroundCommand.Request(artifactId, dropPosition));
        }

        public ValidationResult CanGiveArtifact(int newOwnerId, int artifactId, InventorySlot targetSlot, int positionIndex)
        {
            return ValidateRequest(new GiveArtifactCommand.Request(newOwnerId, artifactId, targetSlot, positionIndex));
        }

        /// <summary>
        /// The parameters are ids despite their names. The check and BuyArtifactFromMarket fill the
        /// same three fields.
        /// </summary>
        public ValidationResult CanBuyArtifactFromMarket(int commander, int artifactMarket, int artifact)
        {
            return ValidateRequest(new SongsOfConquest.Common.Adventure.BuyArtifactFromMarketCommand.Request()
            {
                Commander = commander,
                ArtifactMarket = artifactMarket,
                Artifact = artifact
            });
        }
        
        public void BuyArtifactFromMarket(int commander, int artifactMarket, int artifact)
        {
            ProcessRequest(new SongsOfConquest.Common.Adventure.BuyArtifactFromMarketCommand.Request()
            {
                Commander = commander,
                ArtifactMarket = artifactMarket,
                Artifact = artifact
            });
        }

        /// <summary>
        /// Validates a sale with the same fields SellArtifactToMarket sends.
        /// </summary>
        public ValidationResult CanSellArtifactToMarket(int commander, int artifactMarket, int artifact)
        {
            return ValidateRequest(new SongsOfConquest.Common.Adventure.SellArtifactToMarketCommand.Request()
            {
                Commander = commander,
                ArtifactMarket = artifactMarket,
                Artifact = artifact
            });
        }
        
        public void SellArtifactToMarket(int commander, int artifactMarket, int artifact)
        {
            ProcessRequest(new SongsOfConquest.Common.Adventure.SellArtifactToMarketCommand.Request()
            {
                Commander = commander,
                ArtifactMarket = artifactMarket,
                Artifact = artifact
            });
        }

        /// <summary>
        /// Sends a tutor request between two commanders. CanTutor validates the same request.
        /// </summary>
        public void Tutor(int commander1Id, int commander2Id)
        {
            ProcessRequest(new SongsOfConquest.Common.Adventure.TutorCommand.Request(commander1Id, commander2Id));
        }

        public ValidationResult CanTutor(int commander1Id, int commander2Id)
        {
            return ValidateRequest(new SongsOfConquest.Common.Adventure.TutorCommand.Request(commander1Id, commander2Id));
        }

        /// <summary>
        /// Finalizing takes no arguments. Its response carries the battle outcome to
        /// OnBattleFinalized.
        /// </summary>
        public void FinalizeBattle()
        {
            ProcessRequest(new FinalizeBattleCommand.Request());
        }

        /// <summary>
        /// Subclasses decide how a request is executed. Responses are expected to come back through
        /// HandleResponseDelegate.
        /// </summary>
        protected abstract void ProcessRequest(ICommandRequest request);
        /// <summary>
        /// Subclasses decide how a request is validated. Checks in this class read either the full
        /// result or its success field.
        /// </summary>
        protected abstract ValidationResult ValidateRequest(ICommandRequest request);
        /// <summary>
        /// Linear search by id that returns null when the commander is not in the adventure state.
        /// </summary>
        protected ICommanderState CommanderFromId(int id)
        {
            return _adventureState.Commanders.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Relies on the injected manager, so it cannot be used before injection has finished.
        /// </summary>
        protected IMapEntity MapEntityFromId(int id)
        {
            return _commonMapEntityManager.Get(id);
        }

        /// <summary>
        /// Linear search by id that returns null when the troop is missing.
        /// </summary>
        protected ITroopState TroopFromId(int id)
        {
            return _adventureState.Troops.FirstOrDefault(x => x.Id == id);
        }
        /// <summary>
        /// Sets or clears the broken flag on a map entity through an object-initialized request.
        /// </summary>
        public void SetEntityIsBroken(int mapEntityId, bool isBroken)
        {
            ProcessRequest(new MapEntityIsBrokenCommand.Request
            {
                MapEntityId = mapEntityId,
                IsBroken = isBroken,
            });
        }

        /// <summary>
        /// Passes the team, preferences and game phase, with true as the last argument, into the
        /// request.
        /// </summary>
        public void SetTeamAiPreferences(int teamId, Ai.AiSelectorState.Entry[] preferences, Ai.Adventure.Calculator.AiGamePhase phase)
        {
            // Forced, so the newly picked preferences replace the ones stored for the earlier phase.
            ProcessRequest(new Adventure.Commands.AiSetTeamPreferencesCommand.Request(teamId, preferences, phase, true));
        }
    }
}
