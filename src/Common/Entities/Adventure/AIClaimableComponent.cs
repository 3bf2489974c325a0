/*
 * Builds the list of actions an AI commander can take on a claimable map entity. The list holds
 * one pooled commander-interact action, set up for this entity and commander. It is empty when the
 * entity has no interactable component or when the pool returns nothing.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [UsedImplicitly]
    public class AIClaimableComponent : CommonClaimableComponent, IAIMapEntityComponent
    {
        [Inject] private IAiPool _aiPool;
        
        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            var commander = AdventureFacade.Commanders.Get(interactorId);
            var actions = new List<IAiAction>();
            var entity = AdventureFacade.MapEntities.Get(Entity.Id);
            // Without an interactable component there is nothing to drive, so the error is logged
            // and the empty list is returned.
            if (!entity.HasComponent<IInteractableComponent>())
            {
                UnityEngine.Debug.LogError($"Entity: {entity.NameKey} does not have an interactable component!");
                return actions;
            }
            var teamAction = _aiPool.Action.Take<CommanderInteractAction>();
            // Take can return null, so the list may end up empty even when the entity is valid.
            if (teamAction != null)
            {
                // Re-initialize the action to ensures the parameters are correct.
                teamAction.Reinitialize(commander, entity, new EmptyMapEntityResult(), CommonComponentType);
                actions.Add(teamAction);
            }
            return actions;
        }
    }
}
