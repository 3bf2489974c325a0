/*
 * Collects the AI actions a map entity offers to one interactor. If the entity is visible and the
 * interactor may interact, the components are visited in GetSortedComponents order; each is asked
 * whether it allows interaction, and the actions of those that do are gathered until one signals
 * stop.
 */
using SongsOfConquest.Common.GameActions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Common.Entities
{
    public class AIMapEntity : AbstractMapEntity, IAIMapEntity
    {
        public AIMapEntity(IMapEntityState state) : base(state)
        {
        }

        public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
        {
            if (!IsVisibleInGame || !CanInteract(interactorId, false))
            {
                return Enumerable.Empty<IAiAction>();
            }

            var actions = new List<IAiAction>();

            foreach (var component in GetSortedComponents())
            {
                var result = component.CanInteract(interactorId);
                ShouldInteractOrStop(result, out var interact, out var stop);
                if (interact)
                {
                    var outcomes = ((IAIMapEntityComponent) component).GetInteractionActions(interactorId);
                    actions.AddRange(outcomes);
                }

                // The stop check runs after the actions are collected, so a component that allows
                // interaction and also stops still adds its actions.
                if (stop) break;
            }

            return actions;
        }
    }
}
