/*
 * Moves a commander to a map entity and stores the commander inside it with a pooled
 * StoreCommanderInBuildingAction. Reinitialize builds the action and passes it, with the entity's
 * interaction points, to the move-and-interact base. The only consideration scores Always and
 * applies a 1.75 multiplier when the target should be defended. Position and region come from the
 * move action's destination rather than from the entity.
 */
using System;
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
		CommanderMoveAndStoreOption : MoveAndInteractOption,
			IReinitializable<ICommanderState, IMapEntity, bool>, IAiOptionDebugDetails
	{
		[Inject]
		private IAiTerrain _aiTerrain;

		private IMapEntity _mapEntity;
		private bool _shouldBeDefended;

		public override int InitialPoolCount => 1;

		/// <summary>
		/// shouldBeDefended defaults to false and is reset to false in Reset, so only callers that
		/// pass true get the boosted multiplier.
		/// </summary>
		public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, bool shouldBeDefended = false)
		{
			_mapEntity = mapEntity;
			_shouldBeDefended = shouldBeDefended;
			
			var storeAction = AiPool.Action.Take<StoreCommanderInBuildingAction>();
			storeAction.Reinitialize(commander, _mapEntity);
			
			Reinitialize(commander, _mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints, storeAction);
		}

		public override void Reset()
		{
			base.Reset();
			_mapEntity = null;
			_shouldBeDefended = false;
		}

		protected override void AdditionalConsiderations()
		{
			Consider(
				"Base score and rank",
				_ =>
				{
					var calc = TakeCalculation();

					calc.Score = (float) AiUtilityScore.Always;
					
					if (_shouldBeDefended)
					{
						// With the flag set, the Always score is weighted by 1.75, which favours
						// this option over an otherwise equal one.
						calc.Multiplier = 1.75f;
					}

					return calc;
				});
		}

		protected override IRegion<AdventureRegionData> GetOptionRegion()
		{
			// The region is found from the move destination. When there is no destination, a
			// warning is logged and null is returned.
			if (MoveAction.Position != null)
			{
				return _aiTerrain.GetRegion(MoveAction.Position.Value, desiredRoomId: -1);
			}
			
			UnityEngine.Debug.LogWarning($"Could not find which region {Name} has its target in");
			return null;
		}

		public override string Name => $"Move and store {PrettyDebug(Commander)} at {Position}";

		public override byte Icon => (byte) AiOptionIcons.Move;
		/// <summary>
		/// The position is the move action's destination, so it is null whenever the move action
		/// has no position.
		/// </summary>
		public override Vector2Int? Position => MoveAction.Position;
		public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
	}
}
