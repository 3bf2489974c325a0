/*
 * Behaviours of a town wall gate. The shared CanInteract makes a commander from a team not in
 * partnership with the gate's owner stop at the gate and interact. If the battlefield is occupied,
 * that commander instead stops without interacting and gets a message key; partners fall through
 * to the base rule. The client reports the interaction to the server before running the base
 * interaction. The server forwards the result to the attackable component of the gate's parent
 * entity, and the AI offers one pooled interact action.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonTownWallGateComponent : AbstractAdventureMapEntityComponent<TownWallGateComponentOverridableData, EmptyMapEntityComponentStaticData, ITownWallGateComponent>,
        ITownWallGateComponent
    {
        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            var parentOwnerId = AdventureFacade.MapEntities.GetOwningTeamId(Entity.Id);
            var interactorTeamId = AdventureFacade.Commanders.Get(interactorId).TeamId;
            if (!AdventureFacade.Teams.IsInPartnership(parentOwnerId, interactorTeamId))
            {
                var resultType = MapEntityValidationResult.ResultType.InteractAndStop;
                string localizationKey = null;
                // An occupied battlefield turns the default InteractAndStop into IgnoreAndStop and
                // attaches the localization key shown to the player.
                if (AdventureFacade.Teams.IsBattlefieldOccupied())
                {
                    resultType = MapEntityValidationResult.ResultType.IgnoreAndStop;
                    localizationKey = "Adventure/SimTurns/BattlefieldIsOccupied";
                }

                return new MapEntityValidationResult()
                {
                    Result = resultType,
                    ComponentType = GetType(),
                    LocalizationKey = localizationKey
                };
            }

            return base.CanInteract(interactorId);
        }
    }

    public class ClientTownWallGateComponent : CommonTownWallGateComponent, IClientMapEntityComponent
    {
        public override void Interact(int interactorId, Vector2Int interactionPoint)
        {
            // report to server that the gate has been opened
            SendInteractionResult(interactorId, interactionPoint);

            // The interaction result is sent before the base interaction runs.
            base.Interact(interactorId, interactionPoint);
        }
    }

    public class ServerTownWallGateComponent : CommonTownWallGateComponent, IServerMapEntityComponent
    {
        #region Tap

        public void HandleInteractResult(int interactorId, IMapEntityResult result)
        {
            // The gate must have a parent entity whose IAttackableComponent also implements
            // IServerMapEntityComponent, because the as-cast yields null otherwise.
            var component = AdventureFacade.MapEntities.GetParentEntity(Entity).GetComponent<IAttackableComponent>() as IServerMapEntityComponent;
            component.HandleInteractResult(interactorId, result);
        }

        public void HandleTriggerResult(int interactorId, IAbstractCommandResponseBuilder responseBuilder)
        {
        }

        #endregion
    }

    public class AITownWallGateComponent : CommonTownWallGateComponent, IAIMapEntityComponent
    {
        [Inject] private IAiPool _aiPool;

        private IMapEntity _parentTown;

        public override void Initialize()
        {
            _parentTown = AdventureFacade.MapEntities.GetParentEntity(Entity.Id);
        }

        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            var interactor = AdventureFacade.Commanders.Get(interactorId);

            // If Take returns null the pool has nothing to hand out, and the AI receives an empty
            // sequence, so no interaction is planned.
            var action = _aiPool.Action.Take<CommanderInteractAction>();
            if (action != null)
            {
                // Binds the pooled action to this commander and this gate, with an empty result,
                // before it is returned.
                action.Reinitialize(interactor, Entity, new EmptyMapEntityResult(), CommonComponentType);
                return new[] {action};
            }

            return Enumerable.Empty<IAiAction>();
        }
    }
}
