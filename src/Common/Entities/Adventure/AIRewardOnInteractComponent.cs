/*
 * Offers the AI at most one candidate action for a reward entity. When the interacting commander
 * would get at least one reward, a pooled commander-interact action is pointed at this map entity
 * and returned. Otherwise, or when the pool gives nothing back, the AI gets an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Rewards;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public class AIRewardOnInteractComponent : CommonRewardOnInteractComponent, IAIMapEntityComponent
    {
	    [Inject]
		private ICommonAdventureFacade _facade;
		[Inject]
		private IAiPool _aiPool;

		public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
		{
			var commander = _facade.Commanders.Get(interactorId);
			var rewardData = GetRuntimeRewardData(commander);

			// Only rewards are checked, so an entity with penalties alone yields no AI action.
			if (!rewardData.Any())
			{
				return Enumerable.Empty<IAiAction>();
			}


			var action = _aiPool.Action.Take<CommanderInteractAction>();
			if (action == null)
			{
				return Enumerable.Empty<IAiAction>();
			}

			var entity = AdventureFacade.MapEntities.Get(Entity.Id);
			action.Reinitialize(commander, entity, new EmptyMapEntityResult(),
				CommonComponentType);
			return new[] { action };
		}
    }
}
