/*
 * Server-independent AI side of commander storage in a building. Whether a commander may interact
 * depends on the store-commander action's CanExecute. It offers the AI planner no interaction
 * actions of its own.
 */
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;


namespace SongsOfConquest.Common.Entities.Adventure
{
	public class AICommanderStorageComponent : CommonCommanderStorageComponent, IAIMapEntityComponent
	{
		[Inject] private IAiPool _aiPool;

		public override MapEntityValidationResult CanInteract(int interactorId)
		{
			// The action is built fresh for each check from the current commander and building
			// state, so the answer follows the live game state. A failing check gives
			// InvalidHovering rather than a hard rejection.
			var resultType = GenerateStoreCommanderAction(interactorId).CanExecute ? MapEntityValidationResult.ResultType.Valid : MapEntityValidationResult.ResultType.InvalidHovering;

			return new MapEntityValidationResult
			{
				Result = resultType,
				ComponentType = GetType()
			};
		}

		public IEnumerable<IAiAction> GetInteractionActions(int interactorId)
		{
			return Enumerable.Empty<IAiAction>();
		}

		private StoreCommanderInBuildingAction GenerateStoreCommanderAction(int interactorId)
		{
			// The action object is taken from the injected AI pool and reinitialized, so none of
			// its earlier state carries over.
			var storeCommanderAction = _aiPool.Action.Take<StoreCommanderInBuildingAction>();
			var buildingState = AdventureFacade.MapEntities.Get(Entity.Id);
			storeCommanderAction.Reinitialize(AdventureFacade.Commanders.Get(interactorId), buildingState);

			return storeCommanderAction;
		}
	}
}
