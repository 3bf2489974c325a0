/*
 * Scores moving a commander to a troop dwelling and pillaging it. Unlike the options that receive
 * their action, Reinitialize takes a pooled pillage action itself, binds it to the entity's troop
 * dwelling component, and passes it with the entity's interaction points to the base option. Reset
 * clears the entity for pooling. Unsafe targets are thrown away, every other option scores Always,
 * and standing next to the dwelling lifts it to Highest rank.
 */
using Zenject;
using Fennelia.UtilityAI;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options {
	public class CommanderMoveAndPillageTroopDwellingOption : MoveAndInteractOption, IReinitializable<ICommanderState, IMapEntity>, IAiOptionDebugDetails {
		[Inject] private IAiTerrain _aiTerrain;

		private IMapEntity _mapEntity;

		public override int InitialPoolCount => 6;

		public void Reinitialize(ICommanderState commander, IMapEntity mapEntity) {
			_mapEntity = mapEntity;
			// The entity must carry both a troop dwelling component and an interactable component,
			// since both are fetched here without a check.
			var pillageTroopDwellingAction = AiPool.Action.Take<CommanderPillageTroopDwellingAction>();
			pillageTroopDwellingAction.Reinitialize(commander, _mapEntity.GetComponent<ITroopDwellingComponent>());

			Reinitialize(commander, _mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints, pillageTroopDwellingAction);
		}

		public override void Reset() {
			base.Reset();
			_mapEntity = null;
		}

		protected override void AdditionalConsiderations() {
			Consider("Is safe", input => input.IsSafe(Commander, _mapEntity) 
				? UtilityCalculation.Indifferent
				: UtilityCalculation.ThrowAway);
			
			Consider("Base score and rank", _ => {
				var result = TakeCalculation();
				result.Score = AiUtilityScore.Always;
				return result;
			});
			
			// Indifferent unless the commander already stands next to the dwelling, in which case
			// the rank becomes Highest.
			Consider("Is standing next to", _ => {
				var result = UtilityCalculation.Indifferent;
				if (IsStandingNextTo) {
					result = TakeCalculation();
					result.Score = AiUtilityScore.Always;
					result.Rank = AiUtilityRank.Highest;
				}

				return result;
			});
		}

		/// <summary>
		/// The option's region is the one containing the dwelling.
		/// </summary>
		protected override IRegion<AdventureRegionData> GetOptionRegion() {
			return _aiTerrain.GetRegion(_mapEntity);
		}

		public override Vector2Int? Position => _mapEntity.Position;

		public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
		public override byte Icon => IconResource.Sword;
		public override string Name => "Move " + PrettyDebug(Commander) + " towards (" + PrettyDebug(_mapEntity) + ") and pillage it";
	}
}
