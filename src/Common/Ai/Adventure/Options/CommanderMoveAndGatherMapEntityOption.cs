/*
 * Scores moving a commander to a map entity and running a supplied interaction there, such as
 * picking it up. Reinitialize stores the entity and passes its calculated interaction points and
 * the action to the base option, and Reset clears the entity for pooling. Beyond the guarded and
 * safety checks, two rules filter targets by intrinsic value, pickup range and whether the
 * commander has a transit position. Survivors get an Always score, with Highest rank when
 * adjacent. The nested Details class draws this option's debug panel.
 */
using Fennelia.Pathfinding;
using Fennelia.UtilityAI;
using SongsOfConquest.Client;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Options {
	public class CommanderMoveAndGatherMapEntityOption : MoveAndInteractOption, IReinitializable<ICommanderState, IMapEntity, IAiAction>, IAiOptionDebugDetails {
		[Inject] private IAiTerrain _aiTerrain;

		private IMapEntity _mapEntity;

		public override int InitialPoolCount => 64;
		
		public void Reinitialize(ICommanderState commander, IMapEntity mapEntity, IAiAction action) {
			_mapEntity = mapEntity;
			Reinitialize(commander, _mapEntity.GetComponent<IInteractableComponent>().CalculatedInteractionPoints, action);
		}

		public override void Reset() {
			base.Reset();
			_mapEntity = null;
		}

		protected override void AdditionalConsiderations() {
			Consider("Is guarded (cannot interact directly)",
				input => input.MapEntityThreatLevel.Get(Commander, _mapEntity).Outside.IsGuarded ? UtilityCalculation.ThrowAway : UtilityCalculation.Indifferent);
			
			Consider("Is safe", input => input.IsSafe(Commander, _mapEntity) 
				? UtilityCalculation.Indifferent
				: UtilityCalculation.ThrowAway);

			// An entity without intrinsic value is kept only if the move ends next to it. One with
			// value is dropped when it has a finite pickup range and the commander is beyond it.
			// Example: a range of 3 with the commander 5 tiles away in a straight line gives 5 − 1
			// = 4 > 3, so it is thrown away. int.MaxValue means no limit.
			Consider("Throw away non-intrinsic and cannot reach",
				input => {
					var team = input.AdventureFacade.Teams.Get(Commander.TeamId);
					if (!input.HasIntrinsicValue(_mapEntity, team)) {
						if (!MoveAction.IsStandingNextTo) {
							return UtilityCalculation.ThrowAway;
						}
					} else {
						var maxDistanceToPickup = _mapEntity.GetMaxDistanceToPickUp();
						if (maxDistanceToPickup < int.MaxValue &&
						    Vector2Int.Distance(Commander.Position, _mapEntity.Position) - 1 > maxDistanceToPickup) {
							return UtilityCalculation.ThrowAway;
						}
					}

					return UtilityCalculation.Indifferent;
				});
			
			// Together with the previous rule, an entity without intrinsic value survives only
			// when the commander has a transit position and the move ends adjacent to it.
			Consider("Throw away if no intrinsic value and no current destination",
				input => {
					var region = input.CommanderRegion.Get(Commander);
					var team = input.AdventureFacade.Teams.Get(Commander.TeamId);
					return input.HasIntrinsicValue(_mapEntity, team) || region.TransitPosition.HasValue
						? UtilityCalculation.Indifferent
						: UtilityCalculation.ThrowAway;
				});
			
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

		protected override IRegion<AdventureRegionData> GetOptionRegion() {
			return _aiTerrain.GetRegion(_mapEntity);
		}

		public override string Name => "Move " + PrettyDebug(Commander) + " towards (" + PrettyDebug(_mapEntity) + ") and interact with it";
		public override byte Icon => IconResource.House;

		public override Vector2Int? Position => _mapEntity.Position;

		public IDetails DebugDetails => new Details(this);

		/// <summary>
		/// Draws a title, the option's score and rank, then the interact action's own debug details
		/// if it offers any, otherwise just its type name, and finally the list of considerations.
		/// </summary>
		public class Details : IDetails {
			private readonly CommanderMoveAndGatherMapEntityOption _withMapEntityOption;
			private readonly string _message;

			public DetailsFrame Frame => DetailsFrame.BottomRight;
			public bool IsSecondary { get; set; }
			
			public Details(CommanderMoveAndGatherMapEntityOption withMapEntityOption) {
				_withMapEntityOption = withMapEntityOption;
			}

			public void Draw(IDetailsDrawer drawer, ILocalizationHandler loc) {
				drawer.AddText("Move towards and interact", FontType.Regular, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.Neutral);
				drawer.AddEntry(null, "Score", _withMapEntityOption.Score.ToString());
				drawer.AddEntry(null, "Rank", _withMapEntityOption.Rank.ToString());

				if (_withMapEntityOption.InteractAction is IAiOptionDebugDetails debugDetails) {
					debugDetails.DebugDetails.Draw(drawer, loc);
				} else {
					drawer.AddText(_withMapEntityOption.InteractAction.GetType().Name, FontType.SubTitle, HorizontalAlignment.Center, VerticalAlignment.Middle, FontColor.Neutral);
				}

				NormalisedScoreAiDebugDetails.DrawConsiderations(_withMapEntityOption, drawer, loc);
			}
		}
	}
}
