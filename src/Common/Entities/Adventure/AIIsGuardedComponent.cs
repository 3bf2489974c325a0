/*
 * Gives the AI one interaction option for a guarded map entity. It takes a pooled
 * CommanderInteractAction and rebinds it to the interacting commander, this entity and an empty
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Gamestate;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public class AIIsGuardedComponent : CommonIsGuardedComponent, IAIMapEntityComponent
	{
		[Inject] private ICommonAdventureFacade _facade;
		[Inject] private IAiPool _aiPool;

		public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
		{
			ICommanderState commander = _facade.Commanders.Get(interactorId);
			// The pool can return null. In that case the AI is offered no action and gets an empty
			// sequence.
			var action = _aiPool.Action.Take<CommanderInteractAction>();
			if (action != null)
			{
				IMapEntity mapEntity = AdventureFacade.MapEntities.Get(Entity.Id);
				action.Reinitialize(commander,
					mapEntity,
					new EmptyMapEntityResult(),
					CommonComponentType);
				return new IAiAction[] { action };
			}

			return Enumerable.Empty<IAiAction>();
		}
	}
}
