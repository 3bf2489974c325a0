/*
 * Defines an objective entity that a commander picks up to win. Every variant allows interaction
 * and stops movement at the entity. On the client, interacting looks up the entity's name and a
 * narration, chosen by whether the map's win conditions include finding the entity. It then shows
 * a pickup sequence and sends the interaction result once that sequence finishes. The server then
 * issues the find-the-entity win-condition request and destroys the entity. The AI variant offers
 * a single pooled interact action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class PickupAndWinComponent : AbstractMapEntityComponentBlueprint
    {
        /// <summary>
        /// CreateStaticData copies this into the static data, where the client reads it when it
        /// shows the pickup sequence.
        /// </summary>
        public string SoundKey = "Adventure_TearOfTheTreemother_Interact";
        public override IMapEntityComponentOverridableData CreateOverridableData()
        {
            return new PickupAndWinComponentOverridableData();
        }
        
        public override IMapEntityComponentStaticData CreateStaticData()
        {
            return new PickupAndWinComponentStaticData()
            {
                SoundKey = SoundKey
            };
        }

        public override Type ServerComponentType => typeof(ServerPickupAndWinComponent);
        public override Type ClientComponentType => typeof(ClientPickupAndWinComponent);
        public override Type AIComponentType => typeof(AIPickupAndWinComponent);
    }

    [Serializable]
    public class PickupAndWinComponentOverridableData : IMapEntityComponentOverridableData
    {
    }

    [Serializable]
    public class PickupAndWinComponentStaticData : IMapEntityComponentStaticData
    {
        public string SoundKey;
    }

    public abstract class
        CommonPickupAndWinComponent : AbstractAdventureMapEntityComponent<PickupAndWinComponentOverridableData,
            PickupAndWinComponentStaticData, IPickupAndWinComponent>, IPickupAndWinComponent
    {
        /// <summary>
        /// No restriction is checked: any commander may interact, and movement stops at the entity.
        /// </summary>
        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            return new MapEntityValidationResult()
            {
                Result = MapEntityValidationResult.ResultType.InteractAndStop,
                ComponentType = GetType(),
                LocalizationKey = null
            };
        }
    }

    public class ClientPickupAndWinComponent : CommonPickupAndWinComponent, IClientMapEntityComponent
    {
        [Inject] private IMenuSystemManager _menuSystemManager;
        [Inject] private Localization.ILocalizationHandler _localizationHandler;

        public override void Interact(int interactorId, UnityEngine.Vector2Int interactionPoint)
        {
            var name = _localizationHandler.GetText(Entity.NameKey);
            var narrationText = "";
            var map = AdventureFacade.Level.GetMap();
            // The narration tells the player whether picking this up wins the game. The server
            // still issues the win-condition request and destroys the entity in either case.
            if (map.Metadata.WinConditions.Contains(AdventureWinCondition.FindTheEntity))
            {
                narrationText = "MapEntities/Objective/StoneOfWinning/PickUpAndWin";
            }
            else
            {
                narrationText = "MapEntities/Objective/StoneOfWinning/NotTheWinCondition";
            }

            var narration = _localizationHandler.GetText(narrationText);

            var definition = AdventureFacade.Commanders.GetDefinition(interactorId);
            
            // Both texts pass through TryGetCommanderText of the interacting commander's
            // definition before they are shown.
            name = definition.TryGetCommanderText(name, _localizationHandler);
            narration = definition.TryGetCommanderText(narration, _localizationHandler);

            // The interaction result is sent only when the sequence's wait completes, so the
            // server's win and destroy steps follow the presentation. base.Interact runs right
            // away without waiting.
            _menuSystemManager.AdventureMenusystem.ShowPickupAndWinSequence(name, narration,
                StaticData.SoundKey, interactorId, targetDistance: CameraFocusPointType.Close).Wait(
                () => { SendInteractionResult(interactorId, interactionPoint); });
            base.Interact(interactorId, interactionPoint);
        }

        /// <summary>
        /// Describes the entity before a visit as a pickup with a source-of-power hint, copying the
        /// guard and interaction flags from the payload.
        /// </summary>
        public override IDetails GetPreVisitDetails(MapEntityPreVisitPayload payload)
        {
            return new MapEntityPreVisitDetails()
            {
                NameKey = Entity.NameKey,
                Hint = MapEntityPreVisitDetails.PreVisitHint.SourceOfPower,
                IsGuarded = payload.IsGuarded,
                ShowInteraction = payload.ShowInteraction,
                InteractionType = AdventureInteractionType.Pickup,
            };
        }
    }

    public class AIPickupAndWinComponent : CommonPickupAndWinComponent, IAIMapEntityComponent
    {
        [Inject] private Common.Ai.IAiPool _aiPool;
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            var action = _aiPool.Action.Take<CommanderInteractAction>();
            // With no pooled action, this entity offers the AI no actions.
            if (action != null)
            {
                var entity = AdventureFacade.MapEntities.Get(Entity.Id);
                action.Reinitialize(AdventureFacade.Commanders.Get(interactorId), entity, new EmptyMapEntityResult(), CommonComponentType);
                return new IAiAction[]{action};
            }

            return Enumerable.Empty<IAiAction>();
        }
    }

    public class ServerPickupAndWinComponent : CommonPickupAndWinComponent, IServerMapEntityComponent
    {
        [Inject] private IServerCommandProcessor _commandProcessor;

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            // The win-condition request, carrying the entity id, is processed first, before the
            // next request destroys the entity.
            var conditionRequest = new FindTheEntityWinConditionCommand.Request(interactorId, Entity.Id);
            _commandProcessor.ProcessServerRequest(conditionRequest);
            var request =
                new DestroyMapEntityCommand.Request(Entity.Id, DestroyReason.None);
            _commandProcessor.ProcessServerRequest(request);
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }
    }
}
