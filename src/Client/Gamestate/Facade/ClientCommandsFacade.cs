/*
 * Turns command responses that the client command processor reports as executed into typed client
 * events, and sends the client's own requests and validation checks to that processor. Initialize
 * registers the base class's HandleResponseDelegate with the processor's OnResponseExecuted event,
 * and Dispose removes it. The OnResponseExecuted override matches each response by type and raises
 * one or more of the Action properties. Where a response carries only ids, it looks up commanders,
 * troops or map entities from the current game state first. A few cases also check the local
 * team's state through the team facade and may show a tutorial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Adventure.FightOrFlight;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Skills;
using Zenject;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Client.Logging.EventPayloads;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    /// <summary>
    /// Adds client-side event callbacks to CommonCommandsFacade; IInitializable lets Zenject call
    /// Initialize once the object is constructed.
    /// </summary>
    public class ClientCommandsFacade : CommonCommandsFacade, IClientCommandsFacade, IInitializable
    {
        /// <summary>
        /// These callbacks are settable Action properties, so assigning one replaces every earlier
        /// handler; subscribers add with += to keep others. Both ints here are the commander id and
        /// then the building's map entity id.
        /// </summary>
        public Action<int, int> OnCommanderStoredInBuilding { get; set; }
        public Action<int, int> OnCommanderEjectedFromBuilding { get; set; }
        public Action<ResourceUpdatedPayload> OnResourceUpdated { get; set; }
        public Action<ICommanderState, List<SkillReference>> OnCommanderSkillSelection { get; set; }
        public Action<CommanderGainedXpPayload> OnCommanderGainedXP { get; set; }
        public Action<ICommanderState, SkillReference> OnCommanderSkillAdded { get; set; }
        /// <summary>
        /// Argument order is attacker, defender, battle map, then the attacking and defending troop
        /// ids.
        /// </summary>
        public Action<ICommanderState, ICommanderState, MapFormat, int[], int[]> OnCommanderAttackInitiated { get; set; }
        public Action<ICommanderState> OnCommanderReachedMaxLevel { get; set; }
        /// <summary>
        /// OnBattleShown receives the attacking and defending commander ids, while OnBattleHidden
        /// receives the attacker and defender team ids.
        /// </summary>
        public Action<int, int> OnBattleShown { get; set; }
        public Action<int, int> OnBattleHidden { get; set; }
        public Action<HostileFledPayload> OnHostileFled { get; set; }
        public Action<int> OnMapEntityLevelUp { get; set; }
        public Action<int> OnMapEntityLevelUpWalls { get; set; }
        public Action<int, MapEntityClaimState> OnMapEntitySiegeStateChanged { get; set; }
        /// <summary>
        /// For the raze, occupy and loot callbacks, the first int is the map entity id and the
        /// second is the interacting commander id.
        /// </summary>
        public Action<int, int> OnMapEntityRazeStarted { get; set; }
        public Action<int, int> OnMapEntityOccupy { get; set; }
        public Action<int, int> OnMapEntityLoot { get; set; }
        public Action<OnMapEntityConvertPayload> OnMapEntityConvertStarted { get; set; }
        /// <summary>
        /// Passes the artifact id and whether it was newly picked up; only rearrange responses can
        /// pass true.
        /// </summary>
        public Action<int, bool> OnArtifactChanged { get; set; }
        public Action<ArtifactMarketUpdatedPayoad> OnArtifactMarketUpdated { get; set; }
        public Action<ClientDisconnectedPayload> OnClientDisconnected { get; set; }
        public Action<ForceInteractMapEntityCommand.Response> OnForceInteractWithMapEntity { get; set; }
        /// <summary>
        /// Raised only when a resort actually switches the round's turn style.
        /// </summary>
        public Action OnTurnStyleUpdated { get; set; }


        /// <summary>
        /// One processor serves as both the channel for outgoing requests and the source of
        /// executed responses.
        /// </summary>
        private IClientCommandProcessor _commandProcessor;
        private IClientTeamFacade _teamFacade;
        private ITutorialManager _tutorialManager;

        /// <summary>
        /// Only stores dependencies; no responses are handled until Initialize subscribes.
        /// </summary>
        public ClientCommandsFacade(IAdventureState adventureState, IClientCommandProcessor commandProcessor,
            IObjectSerializer objectSerializer, IClientTeamFacade teamFacade, ITutorialManager tutorialManager) : base(
            objectSerializer, adventureState)
        {
            _commandProcessor = commandProcessor;
            _teamFacade = teamFacade;
            _tutorialManager = tutorialManager;
        }

        public void Initialize()
        {
            // Without this subscription none of the events below are ever raised.
            _commandProcessor.OnResponseExecuted += HandleResponseDelegate;
        }

        public void Dispose()
        {
            // Removes the same handler so a disposed facade stops reacting to later responses.
            _commandProcessor.OnResponseExecuted -= HandleResponseDelegate;
        }
        
        protected override void OnResponseExecuted(ICommandResponse r)
        {
            switch (r)
            {
                case AttackCommanderCommand.Response res:
                    OnCommanderAttackInitiated?.Invoke(CommanderFromId(res.AttackingCommanderId),
                        CommanderFromId(res.DefendingCommanderId), res.Map, res.AttackingTroopIds,
                        res.DefendingTroopIds);
                    break;
                case AddResourceCommand.Response res:
                    // Additions keep their original origin and positive amount.
                    OnResourceUpdated.SafeInvoke(new ResourceUpdatedPayload(res.ResourceType, res.TeamId,
                        res.Amount, res.ResourceOrigin));
                    break;
                case WithdrawResourceCommand.Response res:
                    // A withdrawal is reported as a negative amount with the Expense origin;
                    // withdrawing 50 of a resource reports -50.
                    OnResourceUpdated.SafeInvoke(new ResourceUpdatedPayload(res.ResourceType, res.TeamId,
                        -res.Amount, ResourceOrigin.Expense));
                    break;
                case AddTroopCommand.Response res:
                    OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload
                    {
                        ParentId = res.Troop.ParentId,
                        ParentType = res.Troop.ParentType
                    });
                    break;
                case UpgradeTroopsInPoolCommand.Response res:
                    // The upgraded pool belongs to a map entity, so the refresh targets that
                    // entity rather than a troop parent from the response.
                    OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload()
                    {
                        ParentId = res.MapEntityId,
                        ParentType = TroopParentType.MapEntity
                    });
                    break;
                case RemoveTroopCommand.Response res:
                    OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload
                    {
                        ParentId = res.ParentId,
                        ParentType = res.ParentType
                    });
                    break;
                case IncreaseTroopSizeCommand.Response res:
                    // Several affected troops can share one owner, so parents are collected into a
                    // set and each one is refreshed once. For example, three troops, two under
                    // commander 5 and one under entity 9, give two events. The order of those
                    // events is not fixed.
                    var parentDataSet = new HashSet<(int ParentId, TroopParentType ParentType)>();
                    
                    foreach (var troopId in res.TroopIds)
                    {
                        // The parent comes from each troop's current state, not from the response.
                        var troop = TroopFromId(troopId);
                        parentDataSet.Add((troop.ParentId, troop.ParentType));
                    }

                    foreach (var tuple in parentDataSet)
                    {
                        OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload
                        {
                            ParentId = tuple.ParentId,
                            ParentType = tuple.ParentType
                        });
                    }

                    break;
                // Both commanders' armies changed, so each gets its own refresh.
                case SwapAllTroopsCommand.Response res:
                    OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload
                    {
                        ParentId = res.Commander1Id,
                        ParentType = TroopParentType.Commander
                    });
                    OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload
                    {
                        ParentId = res.Commander2Id,
                        ParentType = TroopParentType.Commander
                    });
                    break;
                case SwapTroopsCommand.Response res:
                    // The two sides of a swap can be different kinds of parent, so each keeps its
                    // own type.
                    OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload
                    {
                        ParentId = res.ParentId1,
                        ParentType = res.ParentType1
                    });
                    OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload
                    {
                        ParentId = res.ParentId2,
                        ParentType = res.ParentType2
                    });
                    break;
                case CommanderSkillSelectionCommand.Response res:
                    var commander = CommanderFromId(res.CommanderId);
                    // Hands the UI the commander and the skills offered for this choice.
                    OnCommanderSkillSelection.SafeInvoke(commander, res.SkillsToChooseFrom);
                    break;
                case AddCommanderXPCommand.Response res:
                    var commanderData = CommanderFromId(res.CommanderId);
                    // PreviousXp treats the commander's Experience as already including the gain.
                    // If Experience is 1200 after gaining 200, PreviousXp is 1000.
                    OnCommanderGainedXP?.Invoke(new CommanderGainedXpPayload
                    {
                        Commander = commanderData,
                        PreviousXp = commanderData.Stats.Experience - res.ExperienceGained,
                        XpGained = res.ExperienceGained,
                        LevelsGained = res.LevelsGained,
                        SkillPointsGained = res.SkillpointsGained,
                        Source = res.Source
                    });
                    
                    // The limit is checked after every XP gain. A commander at level 10 with a
                    // limit of 10 therefore triggers the max-level callback again on each later
                    // gain. When hasMax is false, the level is never compared.
                    var (hasMax, maxLevel) = _teamFacade.CommanderLevelLimit(commanderData.TeamId);
                    if (hasMax && commanderData.Level >= maxLevel)
                    {
                        OnCommanderReachedMaxLevel?.Invoke(commanderData);
                    }
                    break;
                case AddSkillCommand.Response res:
                    var c = CommanderFromId(res.CommanderId);
                    OnCommanderSkillAdded.SafeInvoke(c, res.Skill);
                    break;
                case UpdateAndResortTurnStyleCommand.Response res:
                    // A resort that keeps the style only reorders the queue; that is reported as a
                    // turn queue update, not here.
                    if (res.OldRoundData.TurnStyle != res.NewRoundData.TurnStyle)
                    {
                        OnTurnStyleUpdated.SafeInvoke();
                    }
                    break;
                case ShowBattleCommand.Response res:
                    OnBattleShown.SafeInvoke(res.AttackingCommanderId, res.DefendingCommanderId);
                    break;
                case HideBattleCommand.Response res:
                    OnBattleHidden.SafeInvoke(res.AttackerTeamId, res.DefenderTeamId);
                    break;
                case HostileFleeCommand.Response res:
                    // The payload keeps both commander ids and the experience reward from the
                    // flight.
                    OnHostileFled.SafeInvoke(new HostileFledPayload(res.AttackingCommanderId, res.FleeingCommanderId,
                        res.ExperienceReward));
                    break;
                case ClaimMapEntityCommand.Response res:
                    // Only Occupy, Raze and Convert raise an event here; any other new state
                    // passes through silently.
                    switch (res.NewState)
                    {
                        case MapEntityClaimState.Occupy:
                            OnMapEntityOccupy.SafeInvoke(res.MapEntityId, res.InteractorId);
                            break;
                        case MapEntityClaimState.Raze:
                            OnMapEntityRazeStarted.SafeInvoke(res.MapEntityId, res.InteractorId);
                            break;
                        case MapEntityClaimState.Convert:
                            OnMapEntityConvertStarted.SafeInvoke(new OnMapEntityConvertPayload
                            {
                                MapEntityId = res.MapEntityId,
                                CommanderId = res.InteractorId
                            });
                            break;
                    }

                    // The first-conquest tutorial needs all four conditions: the action is a
                    // reclaim, the entity was not previously Claimed, the current turn is local,
                    // and the team taking it is local and human.
                    if (res.Action == ClaimMapEntityAction.Reclaim && res.PreviousState != MapEntityClaimState.Claimed &&
                        _teamFacade.IsCurrentLocal && _teamFacade.GetIsLocalAndHuman(res.NewTeamId))
                    {
                        _tutorialManager.ShowTutorial(TutorialType.SettlementFirstConquest, false);
                    }

                    break;
                case ChangeMapEntitySiegeCommand.Response res:
                    // Reports the map entity and the siege state it moved into.
                    OnMapEntitySiegeStateChanged.SafeInvoke(res.MapEntityId, res.NewState);
                    break;
                case SiegeLootCommand.Response res:
                    OnMapEntityLoot.SafeInvoke(res.MapEntityId, res.AttackingCommanderId);
                    break;
                case LevelUpMapEntityCommand.Response res:
                    // Raised with the map entity id.
                    OnMapEntityLevelUp.SafeInvoke(res.MapEntityId);
                    break;

                case LevelUpMapEntityWallsCommand.Response res:
                    OnMapEntityLevelUpWalls?.Invoke(res.MapEntityId);
                    break;
                case RearrangeArtifactCommand.Response res:
                    // Each individual artifact move is reported, one event per change.
                    foreach (var change in res.Changes)
                    {
                        OnArtifactChanged.SafeInvoke(change.artifactId, change.isNewPickup);
                    }

                    // The rearrange tutorial appears only on the local turn, only when more than
                    // one artifact moved, and only if at least one of them is a new pickup.
                    if (_teamFacade.IsCurrentLocal && res.Changes.Length > 1 && res.Changes.Any(c => c.isNewPickup))
                    {
                        _tutorialManager.ShowTutorial(TutorialType.RearrangeArtifact, false);
                    }


                    break;
                case GiveArtifactCommand.Response res:
                    // Transfers between holders are never reported as new pickups.
                    foreach (var change in res.Changes)
                    {
                        OnArtifactChanged.SafeInvoke(change.artifactId, false);
                    }

                    break;
                case DropArtifactOnGroundCommand.Response res:
                    OnArtifactChanged.SafeInvoke(res.ArtifactId, false);
                    break;
                case BuyArtifactFromMarketCommand.Response res:
                    // A purchase raises the market update first and then the artifact change, so
                    // market listeners run before artifact listeners.
                    var updatePaylaodBuy = new ArtifactMarketUpdatedPayoad()
                    {
                        InteractingCommanderId = res.CommanderId,
                        MapEntityId = res.ArtifactMarket,
                        ArtifactId = res.Artifact,
                        UpdateType = ArtifactMarketUpdatedPayoad.MarketUpdateType.Buy
                    };
                    OnArtifactMarketUpdated.SafeInvoke(updatePaylaodBuy);
                    OnArtifactChanged.SafeInvoke(res.Artifact, false);
                    break;
                case SellArtifactToMarketCommand.Response res:
                    // A sale mirrors a purchase, with the commander id taken from the Commander
                    // field and the update type set to Sell.
                    var updatePaylaodSell = new ArtifactMarketUpdatedPayoad()
                    {
                        InteractingCommanderId = res.Commander,
                        MapEntityId = res.ArtifactMarket,
                        ArtifactId = res.Artifact,
                        UpdateType = ArtifactMarketUpdatedPayoad.MarketUpdateType.Sell
                    };
                    OnArtifactMarketUpdated.SafeInvoke(updatePaylaodSell);
                    OnArtifactChanged.SafeInvoke(res.Artifact, false);
                    break ;
                case MessageCommand.Response res:
                    // The response carries only ids, so the header, text, sound and camera target
                    // are read from the trigger entity's message component when the response is
                    // handled.
                    var triggerEntity = _commonMapEntityManager.Get(res.TriggerEntityId);
                    var messageComponent = triggerEntity.GetComponent<IMessageTriggerComponent>();

                    // Message responses are reported through the shared trigger event as an
                    // entity-area trigger of type Message. This lets listeners handle them like
                    // other triggers.
                    OnTrigger?.Invoke(new OnTriggerPayload
                    {
                        Source = TriggerExecutedCommand.TriggerSource.EntityAreaTrigger,
                        InteractingCommanderId = res.InteractingCommanderId,
                        InteractingCommanderTeamId = res.InteractingCommanderTeamId,
                        TriggerEntityId = res.TriggerEntityId,
                        TriggerData = new TriggerData
                        {
                            Type = TriggerType.Message,
                            MessageData = new MessageTriggerData
                            {
                                MessageType = messageComponent.MessageType,
                                Header = messageComponent.Header,
                                Message = messageComponent.Message,
                                SoundKey = messageComponent.SoundKey,
                                Camera = messageComponent.CameraFocusPointIdentifier,
                            }
                        },
                    });
                    break;
                case FadeToBlackCommand.Response res:
                    // No data is passed; listeners only start the fade.
                    OnFadeToBlack?.Invoke();
                    break;
                case ChangeTroopFormationCommand.Response res:
                    // The troops' current parent is always refreshed.
                    OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload
                    {
                        ParentId = res.ParentId,
                        ParentType = res.ParentType
                    });
                    // If the formation change moved troops to a different parent id, the parent
                    // they left is refreshed too.
                    if (res.PreviousParentId != res.ParentId)
                    {
                        OnTroopsUpdated.SafeInvoke(new OnTroopsUpdatedPayload
                        {
                            ParentId = res.PreviousParentId,
                            ParentType = res.PreviousParentType
                        });
                    }

                    break;
                case StoreCommanderInBuildingCommand.Response res:
                    OnCommanderStoredInBuilding.SafeInvoke(res.CommanderId, res.MapEntityId);
                    break;
                case EjectCommanderFromBuildingCommand.Response res:
                    // Ejection mirrors storing, passing the commander id and then the building's
                    // map entity id.
                    OnCommanderEjectedFromBuilding.SafeInvoke(res.CommanderId, res.MapEntityId);
                    break;
                case ForceInteractMapEntityCommand.Response res:
                    // The whole response is passed on, so listeners read its fields directly.
                    OnForceInteractWithMapEntity.SafeInvoke(res);
                    break;
                case OnClientDisconnectedCommand.Response res:
                    // Wraps the team ids reported as disconnected into one payload.
                    OnClientDisconnected.SafeInvoke(new ClientDisconnectedPayload(res.TeamIds));
                    break;
                case TriggerSeriesCompletedCommand.Response res:
                    // Signals completion without any data.
                    OnTriggerSeriesCompleted.SafeInvoke(); 
                    break;
            }
        }

        public void MakeDisconnectedTeamDecision(int teamId, DisconnectedTeamDecisionType decisionType)
        {
            // Goes through ProcessRequest, so this decision is sent like any other request.
            ProcessRequest(new MakeDisconnectedTeamDecisionCommand.Request(teamId, decisionType));
        }
        
        protected override ValidationResult ValidateRequest(ICommandRequest request)
        {
            // Validation is delegated to the client command processor, so the client checks a
            // request against the same processor that will send it.
            return _commandProcessor.ValidateRequest(request);
        }

        protected override void ProcessRequest(ICommandRequest request)
        {
            // Returns nothing. Any client events come from responses later handled in
            // OnResponseExecuted.
            _commandProcessor.SendRequest(request);
        }
    }
}
