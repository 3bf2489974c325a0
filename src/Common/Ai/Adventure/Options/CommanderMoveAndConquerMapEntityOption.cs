/*
 * Scores moving a commander to a map entity and running a supplied action there to conquer it.
 * Reinitialize stores the entity and hands its interactable component's calculated interaction
 * points and the action to the base option, and Reset clears the entity for pooling. The rules
 * throw away guarded or unsafe targets, give every remaining option an Always score, and raise it
 * to Highest rank once the commander stands next to the entity.
 */
using Zenject;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Regions;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options {
	public class CommanderMoveAndConquerMapEntityOption : MoveAndInteractOption, IReinitializable<ICommanderState, IMapEntity, IAiAction>, IAiOptionDebugDetails {
		[Inject] private IAiTerrain _aiTerrain;

		private IMapEntity _mapEntity;

		public override int InitialPoolCount => 20;

		public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, IAiAction action) {
			// Set before the base call, because the considerations, Position and GetOptionRegion
			// all read _mapEntity.
			_mapEntity = mapEntity;
			Reinitialize(commander, _mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints, action);
		}

		public override void Reset() {
			base.Reset();
			_mapEntity = null;
		}

		protected override void AdditionalConsiderations() {
			// An entity guarded from outside cannot be interacted with directly, so this option is
			// thrown away.
			Consider("Is guarded (cannot interact directly)",
				input => input.MapEntityThreatLevel.Get(Commander, _mapEntity).Outside.IsGuarded
					? UtilityCalculation.ThrowAway
					: UtilityCalculation.Indifferent);
			Consider("Is safe", input => input.IsSafe(Commander, _mapEntity) 
				? UtilityCalculation.Indifferent
				: UtilityCalculation.ThrowAway);
			
			Consider("Base score and rank", _ => {
				var result = TakeCalculation();
				result.Score = AiUtilityScore.Always;
				return result;
			});
			
			// Indifferent unless the commander already stands next to the entity, in which case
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
		/// The option's region is the one holding the target entity.
		/// </summary>
		protected override IRegion<AdventureRegionData> GetOptionRegion() {
			return _aiTerrain.GetRegion(_mapEntity);
		}

		public override string Name => "Move " + PrettyDebug(Commander) + " towards " + PrettyDebug(_mapEntity) + " and conquer it";
		public override byte Icon => IconResource.Sword;

		public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

		public override Vector2Int? Position => _mapEntity.Position;
	}
}
