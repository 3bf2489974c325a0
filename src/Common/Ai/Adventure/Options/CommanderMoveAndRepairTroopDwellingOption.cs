/*
 * Moves a commander to a map entity and repairs its troop dwelling through a pooled
 * CommanderRepairTroopDwellingAction. Reinitialize builds that action from the entity's
 * ITroopDwellingComponent and passes it, with the entity's interaction points, to the
 * move-and-interact base. The added consideration returns a freshly taken calculation without
 * setting its score, rank or multiplier.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
	public class
		CommanderMoveAndRepairTroopDwellingOption : MoveAndInteractOption,
			IReinitializable<ICommanderState, IMapEntity>, IAiOptionDebugDetails
	{
		[Inject]
		private IAiTerrain _aiTerrain;

		private IMapEntity _mapEntity;

		public override int InitialPoolCount => 6;

		public void Reinitialize(ICommanderState commander, IMapEntity mapEntity)
		{
			_mapEntity = mapEntity;

			// The entity must provide both an ITroopDwellingComponent for the repair and an
			// IInteractableComponent for the interaction points.
			var repairAction = AiPool.Action.Take<CommanderRepairTroopDwellingAction>();
			repairAction.Reinitialize(commander, _mapEntity.GetComponent<ITroopDwellingComponent>());
			Reinitialize(commander, _mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints,
				repairAction);
		}

		public override void Reset()
		{
			base.Reset();
			// Clears the entity so a pooled instance holds no target until it is reinitialized.
			_mapEntity = null;
		}

		protected override void AdditionalConsiderations()
		{
			Consider("Set rank to medium",
				_ =>
				{
					var calc = TakeCalculation();
					return calc;
				});
		}

		protected override IRegion<AdventureRegionData> GetOptionRegion()
		{
			// The region is looked up from the target entity itself, not from the move
			// destination.
			return _aiTerrain.GetRegion(_mapEntity);
		}

		public override Vector2Int? Position => _mapEntity.Position;

		public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
		public override byte Icon => (byte) AiOptionIcons.Repair;

		public override string Name =>
			$"Move {PrettyDebug(Commander)} towards ({PrettyDebug(_mapEntity)}) and repair it";
	}
}
