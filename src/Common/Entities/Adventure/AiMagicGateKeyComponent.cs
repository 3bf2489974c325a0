/*
 * Offers the AI a single pooled commander-interaction action for a magic gate key. The action is
 * set up for the given commander and this entity; if the pool yields nothing, no actions are
 * offered.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities.Adventure;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class AiMagicGateKeyComponent : CommonMagicGateKeyComponent, IAIMapEntityComponent
    {
        [Inject] private Common.Ai.IAiPool _aiPool;
        public IEnumerable<Fennelia.UtilityAI.IAiAction> GetInteractionActions(int interactorId)
        {
            var action = _aiPool.Action.Take<CommanderInteractAction>();
            // A null from the pool means no action is available, so the method falls through to an
            // empty sequence instead of failing.
            if (action != null)
            {
                var commander = AdventureFacade.Commanders.Get(interactorId);
                var entity = AdventureFacade.MapEntities.Get(Entity.Id);
                action.Reinitialize(commander, entity, new EmptyMapEntityResult(), CommonComponentType);
                return new Fennelia.UtilityAI.IAiAction[] {action};
            }

            return Enumerable.Empty<Fennelia.UtilityAI.IAiAction>();
        }
    }
}
