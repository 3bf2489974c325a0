/*
 * Removes one named trigger from the adventure state. The builder deletes the matching serialized
 * trigger containers, then walks every map entity and every commander. Area-trigger entities get a
 * destroy request and auto-trigger entities get a disable request. Interactable entities and
 * enabled commander triggers with a matching identifier become removal definitions, gathered into
 * one response. That response is added, for clients only, when it holds at least one definition.
 * Its executor removes the trigger from each interactable, or disables the commander triggers of
 * the matching type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Newtonsoft.Json;
using UnityEngine;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Adventure;
using Zenject;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Common.Triggers;
using SongsOfConquest.Server.Gamestate;
using static SongsOfConquest.Common.TriggerExecutedCommand;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class RemoveTriggerCommand:ICommandContainer
    {
        public class Request:ICommandRequest
        {
            public  string TriggerId;
            
            public Request (string triggerId)
            {
                TriggerId = triggerId;
            }
        }

        public class RequestValidator:AbstractCommandRequestValidator<Request>
        {
            protected override ValidationResult Validate (Request request, int clientID, ValidationInfo info)
            {
                // Only requests created by the server pass, so a client can never submit this
                // command itself.
                return new ValidationResult (info.isServerCreatedRequest);
            }
        }

        public class ResponseBuilder : AbstractCommandResponseBuilder<Request>
        {
            [Inject]
            private ICommonAdventureFacade _facade;
            [Inject]
            private ITriggerProvider _triggerProvider;
            protected override void Build (Request request, int clientID)
            {
                Response response = new Response();

                // RemoveAll drops every container with this identifier, not just the first. If
                // none match, the list is left as it was.
                _triggerProvider.SerializedTriggerContainers.RemoveAll(
                    x => x.triggerIdentifier == request.TriggerId);
                
                // The checks run in a fixed order, and the first one that applies ends handling
                // for that entity through continue. An entity with an attackable component never
                // reaches the auto-trigger check, even when none of its commander triggers match.
                foreach (IMapEntity entity in _facade.MapEntities.All)
                {
                    //Destroy map entities that trigger interactions consume
                    if (entity.TryGetComponent(out IAreaTriggerComponent areaTriggerComponent) &&
                        areaTriggerComponent.TriggerIdentifier == request.TriggerId)
                    {
                        // A consumed area-trigger entity is destroyed through its own queued
                        // command rather than through a removal definition.
                        Add (new DestroyMapEntityCommand.Request(entity.Id));
                        continue;
                    }
                    if (entity.TryGetComponent(out IInteractableComponent interactableComponent) &&
                        interactableComponent.TriggerIdentifier == request.TriggerId)
                    {
                        // The entity id is stored as SourceId, so the executor can look the entity
                        // up again and clear its interactable trigger.
                        response.RemovalDefinitions.Add (new RemoveTriggerDefinition()
                        {
                            Source = TriggerSource.EntityInteraction,
                            SourceId = entity.Id
                        });
                        continue;
                    }
                    
                    //Map entity triggers
                    if (entity.TryGetComponent(out IAttackableComponent attackableComponent))
                    {
                        // Every trigger is passed on, and AddRemovalDef filters them by enabled
                        // state and identifier. A commander with three triggers, one of them
                        // enabled and matching, adds one definition.
                        foreach (CommanderTriggerData trigger in attackableComponent.Triggers)
                        {
                            AddRemovalDef (trigger, entity.Id);
                        }

                        continue;
                    }

                    // The entity must also be enabled, so an already disabled auto-trigger entity
                    // gets no second disable request.
                    if (entity.TryGetComponent(out IAutoTriggerComponent autoTriggerComponent) &&
                        entity.IsEnabled &&
                        autoTriggerComponent.TriggerIdentifier == request.TriggerId)
                    {
                        Add (new DisableMapEntityCommand.Request(entity.Id));
                        continue;
                    }
                }
                
                //Commander triggers
                foreach (ICommanderState commanderState in _facade.Commanders.All)
                {
                    // Commanders with no triggers are skipped before the loop.
                    if(commanderState.Triggers.Length == 0)
                        continue;

                    foreach (CommanderTriggerData trigger in commanderState.Triggers)
                    {
                        // The commander id becomes SourceId, and the executor resolves it through
                        // Commanders.Get.
                        AddRemovalDef (trigger, commanderState.Id);
                    }
                }

                // Destroy and disable requests are queued whatever happens here; only the response
                // depends on finding definitions.
                if (response.RemovalDefinitions.Count > 0)
                    Add(response, ResponseProcessType.ClientsOnly);

                // The local function reads request and response from the enclosing Build call, so
                // it works only inside it.
                void AddRemovalDef (CommanderTriggerData trigger, int id)
                {
                    if (trigger.State != CommanderTriggerState.Enabled ||
                        trigger.TriggerIdentifier != request.TriggerId)
                        return;
                    // Any trigger type other than the four listed is recorded as an area trigger.
                    TriggerSource source = trigger.Type switch
                    {
                        CommanderTriggerType.Area => TriggerSource.CommanderAreaTrigger,
                        CommanderTriggerType.PreBattle => TriggerSource.CommanderPreBattleTrigger,
                        CommanderTriggerType.PostBattle => TriggerSource.CommanderPostBattleTrigger,
                        CommanderTriggerType.PostDeath => TriggerSource.CommanderPostDeathTrigger,
                        _ => TriggerSource.CommanderAreaTrigger,
                    };
                    response.RemovalDefinitions.Add (new RemoveTriggerDefinition()
                    {
                        Source = source,
                        SourceId = id
                    });
                }
            }
        }

        [Serializable]
        public class RemoveTriggerDefinition
        {
            public TriggerExecutedCommand.TriggerSource Source;
            public int SourceId;
        }
        
        public class Response :ICommandResponse
        {
            /// <summary>
            /// The list starts out empty so the builder can add to it without a null check.
            /// </summary>
            public List<RemoveTriggerDefinition> RemovalDefinitions = new List<RemoveTriggerDefinition>();
        }

        public class ResponseExecutor:AbstractCommandResponseExecutor<Response>
        {
            [Inject]
            private ICommonAdventureFacade _adventureFacade;
            protected override void Execute (Response response, ExecutorInfo info)
            {
                foreach (RemoveTriggerDefinition definition in response.RemovalDefinitions)
                {
                    switch (definition.Source)
                    {
                        case TriggerSource.EntityInteraction:
                            IMapEntity entity = _adventureFacade.MapEntities.Get (definition.SourceId);
                            // The entity is looked up by the id taken in the builder, and the
                            // trigger is cleared through its interactable component.
                            entity.GetComponent<IInteractableComponent>().RemoveTrigger();
                            break;
                        case TriggerSource.CommanderAreaTrigger:
                            // Every Area-type trigger on the commander is disabled. The definition
                            // carries only the source type, not the trigger identifier.
                            _adventureFacade.Commanders.Get (definition.SourceId).Triggers
                                .Where (x => x.Type == CommanderTriggerType.Area)
                                .ForEach (x => x.State = CommanderTriggerState.Disabled);
                            break;
                        case TriggerSource.CommanderPreBattleTrigger:
                            _adventureFacade.Commanders.Get (definition.SourceId).Triggers
                                .Where (x => x.Type == CommanderTriggerType.PreBattle)
                                .ForEach (x => x.State = CommanderTriggerState.Disabled);
                            break;
                        case TriggerSource.CommanderPostBattleTrigger:
                            _adventureFacade.Commanders.Get (definition.SourceId).Triggers
                                .Where (x => x.Type == CommanderTriggerType.PostBattle)
                                .ForEach (x => x.State = CommanderTriggerState.Disabled);
                            break;
                        case TriggerSource.CommanderPostDeathTrigger:
                            _adventureFacade.Commanders.Get (definition.SourceId).Triggers
                                .Where (x => x.Type == CommanderTriggerType.PostDeath)
                                .ForEach (x => x.State = CommanderTriggerState.Disabled);
                            break;
                        default:
                            // A source outside the five handled cases throws, for example a
                            // TriggerSource value added without a case here.
                            throw new InvalidOperationException ($"Cannot remove trigger with type:{definition.Source}. Needs code!");
                    }
                }
            }
        }
    }
}
