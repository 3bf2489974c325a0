/*
 * Moves a commander to a map entity and repairs it with a pooled CommanderRepairBuildingAction.
 * Reinitialize builds that action and hands it, together with the entity's interaction points, to
 * the shared move-and-interact base. The option is thrown away unless the entity is pillaged and
 * safe for the commander, and it gets rank 70 when the commander is already adjacent.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
	public class
		CommanderMoveAndRepairBuildingOption : MoveAndInteractOption,
			IReinitializable<ICommanderState, IMapEntity>, IAiOptionDebugDetails
	{
		[Inject]
		private IAiTerrain _aiTerrain;

		private IMapEntity _mapEntity;

		public override int InitialPoolCount => 6;

		public void Reinitialize(ICommanderState commander, IMapEntity mapEntity)
		{
			_mapEntity = mapEntity;
			
			// The repair action is taken from the pool and set up before the base Reinitialize
			// call, which receives it as the interaction.
			var repairAction = AiPool.Action.Take<CommanderRepairBuildingAction>();
			repairAction.Reinitialize(commander, _mapEntity);
			
			Reinitialize(commander, _mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints, repairAction);
		}

		public override void Reset()
		{
			base.Reset();
			// Clears the entity so a pooled instance holds no target until it is reinitialized.
			_mapEntity = null;
		}

		protected override void AdditionalConsiderations()
		{
			// Both checks return ThrowAway when they fail, so either one alone drops the option.
			Consider("Is Pillaged", _ => _mapEntity.GetIsPillaged() ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway);
			Consider("Is safe", input => input.IsSafe(Commander, _mapEntity) ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway);
			Consider(
				"Base score and rank",
				_ =>
				{
					var calc = TakeCalculation();
					calc.Score = (float) AiUtilityScore.Always;
					return calc;
				});

			Consider(
				"Is standing next to",
				_ =>
				{
					// The score stays indifferent unless the commander is adjacent. In that case
					// the score becomes Always and the rank 70.
					var calc = UtilityCalculation.Indifferent;
					if (IsStandingNextTo)
					{
						calc = TakeCalculation();
						calc.Score = (float) AiUtilityScore.Always;
						calc.Rank = 70;
					}

					return calc;
				});
		}

		protected override IRegion<AdventureRegionData> GetOptionRegion()
		{
			 return _aiTerrain.GetRegion(_mapEntity);
		}

		public override Vector2Int? Position => _mapEntity.Position;

		public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
		public override byte Icon => (byte) AiOptionIcons.Repair;
		public override string Name =>
			$"Move {PrettyDebug(Commander)} towards ({PrettyDebug(_mapEntity)}) and repair it";
	}
}
