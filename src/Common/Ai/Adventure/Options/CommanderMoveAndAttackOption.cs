/*
 * Scores an AI commander's option to move next to another commander and then either fight it or
 * take it in. Reinitialize asks the adventure facade for a fight-or-flight verdict, takes a pooled
 * attack or join action, and passes the defender's zone-of-control tiles to the base option as
 * interaction points. AdditionalConsiderations registers rules that read the shared
 * _defendingCommander and the commander's region plan from the decision input. Most rules return
 * ThrowAway or Indifferent, while the threat rule sets the score and multiplier. Reset clears the
 * defender, so a pooled instance must be reinitialized before it is scored again.
 */
using System;
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Regions;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Options {
	public class CommanderMoveAndAttackOption : MoveAndInteractOption, IReinitializable<ICommanderState, ICommanderState>, IAiOptionDebugDetails {
		/// <summary>
		/// Consulted only when the defender can be taken in for gold, to decide whether the cost
		/// fits the commander's budget.
		/// </summary>
		[Inject] private PriorityBudget _budget;
		
		[Inject] private IAiTerrain _aiTerrain;
		[Inject] private ICommonAdventureFacade _adventureFacade;

		private ICommanderState _defendingCommander;

		public override int InitialPoolCount => 16;

		/// <summary>
		/// Switched off for this option, whose interaction points are the defender's own
		/// zone-of-control tiles.
		/// </summary>
		protected override bool CheckIfZoCCoversInteractionPoints => false;

		/// <summary>
		/// The defender is stored first because TakeAttackAction and TakeJoinAction read
		/// _defendingCommander when they set up the pooled action.
		/// </summary>
		public void Reinitialize(ICommanderState commander, ICommanderState commanderToAttack) {
			_defendingCommander = commanderToAttack;

			var (result, cost) = _adventureFacade.FightOrFlight(commander, _defendingCommander);
			IAiAction actionToTake;

			// Nothing and Flee both lead to an attack. JoinForGold joins only if the budget can
			// cover the returned cost and attacks otherwise, so an unaffordable join still becomes
			// a fight.
			switch (result) {
				case FightOrFlightResult.Nothing:
				case FightOrFlightResult.Flee:
					actionToTake = TakeAttackAction(commander);
					break;
				case FightOrFlightResult.JoinForFree:
					actionToTake = TakeJoinAction(commander);
					break;
				case FightOrFlightResult.JoinForGold:
					actionToTake = _budget.CanSpend(commander, cost)
						? TakeJoinAction(commander)
						: TakeAttackAction(commander);
					break;
				default:
					// Any verdict outside the four handled values throws.
					throw new ArgumentOutOfRangeException();
			}
			
			// Interaction points are the zone-of-control tiles the acting commander's team sees
			// around the defender, converted to grid vectors.
			Reinitialize(commander, _adventureFacade.Commanders.GetZoneOfControlPoints(commander.TeamId, _defendingCommander.Id).Select(x => x.ToVector2Int()).ToArray(), actionToTake);
		}

		public override void Reset() {
			base.Reset();
			_defendingCommander = null;
		}

		protected override void AdditionalConsiderations() {
			// A defender stored inside a building makes the option ThrowAway.
			Consider("Avoid attacking commander directly if stored in building", 
				input => _defendingCommander.IsStoredInBuilding()
					? UtilityCalculation.ThrowAway
					: UtilityCalculation.Indifferent);
			
			Consider("Is safe", 
				input => input.IsSafe(Commander, _defendingCommander) 
					? UtilityCalculation.Indifferent
					: UtilityCalculation.ThrowAway);

			// While the region plan is Offense, Defend or Mule, the attack is kept only if the
			// defender is not empty, blocks the planned path or guards the high-value position.
			// Any other reason is Indifferent.
			Consider("Avoid killing hostiles if going to war, defending or muling",
				input => {
					var region = input.CommanderRegion.Get(Commander);
					switch (region.SelectedReason) {
						case SelectReason.Offense:
						case SelectReason.Defend:
						case SelectReason.Mule:
							if (!_defendingCommander.GetIsEmpty() || IsBlockingPath(input) ||
							    IsGuardingImportantLocation(input)) {
								return UtilityCalculation.Indifferent;
							}

							return UtilityCalculation.ThrowAway;
						default:
							return UtilityCalculation.Indifferent;
					}
				});

			// Every option gets an Always score. For a non-neutral defender the multiplier rises
			// with threat, from 1.01 for Insignificant to 1.013 for anything above Fair. It
			// becomes 1000 when the move is expected to end next to the target, which overrides
			// the threat value. A neutral defender keeps the calculation's default multiplier.
			Consider("Base score and rank based on threat",
				input => {
					var score = TakeCalculation();
					score.Score = AiUtilityScore.Always;
					if (!input.AdventureFacade.Teams.Get(_defendingCommander.TeamId).GetIsNeutral()) {
						switch (input.CommanderThreatLevel.Get(Commander, _defendingCommander).Threat.threatLevel) {
							case ThreatLevel.Insignificant:
								score.Multiplier = 1.01f;
								break;
							case ThreatLevel.Simple:
								score.Multiplier = 1.011f;
								break;
							case ThreatLevel.Fair:
								score.Multiplier = 1.012f;
								break;
							default:
								score.Multiplier = 1.013f;
								break;
						}

						if (MoveAction.EstimateIfWillStandNextToAfterMove) {
							score.Multiplier = 1000;
						}
					}

					return score;
				});

			// Applies only to neutral defenders. On a choke between the commander's region and the
			// defender's region, the attack is kept if the commander is in transit, guards an
			// entity in the selected region, blocks the path to a different selected region, or
			// can win safely with very little loss. Otherwise it is thrown away. Off a choke, or
			// when the defender guards the high-value spot, the attack is Indifferent.
			Consider("Is hostile guarding choke with non-prioritized items", input => {
				if (!input.AdventureFacade.Teams.Get(_defendingCommander.TeamId).GetIsNeutral()) {
					return UtilityCalculation.Indifferent;
				}
				
				var region = input.CommanderRegion.Get(Commander);
				var defendingCommanderRegion = input.Terrain.GetRegion(_defendingCommander);
				if (IsGuardingImportantLocation(input)) {
					return UtilityCalculation.Indifferent;
				}

				if (input.Terrain.IsChoke(region.CurrentRegion, defendingCommanderRegion)) {
					if (region.IsInTransit) {
						return UtilityCalculation.Indifferent;
					}

					if (region.SelectedRegion != null && region.SelectedRegion.Data.Entities.Any(e => input.MapEntityThreatLevel.Get(Commander, e.Value.Entity).Outside.Guardians.Any(g => g.Id == _defendingCommander.Id))) {
						return UtilityCalculation.Indifferent;
					}

					if (region.SelectedRegion != null && region.CurrentRegion.Id != region.SelectedRegion.Id && IsBlockingPath(input)) {
						return UtilityCalculation.Indifferent;
					}

					if (input.IsSafeAndResultInVeryLittleLosses(Commander, _defendingCommander)) {
						return UtilityCalculation.Indifferent;
					}

					return UtilityCalculation.ThrowAway;
				}

				return UtilityCalculation.Indifferent;
			});

			// ThrowAway only when all four conditions hold: the defender is neutral and guards
			// nothing important, and the commander is not the main commander and is not heading to
			// another region.
			Consider("Is role suitable for attack", input => {
				var teamState = input.AdventureFacade.Teams.Get(_defendingCommander.TeamId);
				if (!IsGuardingImportantLocation(input) && !IsWarrior() && teamState.GetIsNeutral() && !IsOnTheMove(input)) {
					return UtilityCalculation.ThrowAway;
				}
				return UtilityCalculation.Indifferent;
			});

			// Ignore attacking hostiles not on the way
			Consider("Ignore attacking hostiles not on the way", input => {
				var defendingCommanderRegion = _aiTerrain.GetRegion(_defendingCommander);
				// A defender in a region with no entities is never filtered by this rule.
				if (defendingCommanderRegion.Data.Entities.Count == 0) {
					return UtilityCalculation.Indifferent;
				}
				
				var region = input.CommanderRegion.Get(Commander);
				
				// Applies only once the commander is in its selected region. If any potential move
				// position is the high-value spot, the attack is kept. Otherwise the defender must
				// be strictly closer both to the commander and to the spot than the commander is
				// to the spot. Example: commander (0,0), spot (10,0), distance 10. A defender at
				// (5,0) gives 5 and 5, so it is kept. A defender at (0,12) gives 12 ≥ 10, so it is
				// thrown away.
				if (region.SelectedRegion != null && region.CurrentRegion != null && IsCommanderInSelectedRegion(input)) {
					var highValuePosition = region.HighValuePosition;
					foreach (var position in MoveAction.PotentialPositions) {
						if (position == highValuePosition) {
							return UtilityCalculation.Indifferent;
						}
					}
					var distanceToHighValueTargetFromMe = Vector2Int.Distance(Commander.Position, highValuePosition);
					if (Vector2Int.Distance(Commander.Position, _defendingCommander.Position) >= distanceToHighValueTargetFromMe ||
					    Vector2Int.Distance(_defendingCommander.Position, highValuePosition) >= distanceToHighValueTargetFromMe) {
						return UtilityCalculation.ThrowAway;
					}
				}

				return UtilityCalculation.Indifferent;
			});
		}
		
		/// <summary>
		/// Returns false with no selected region or when already in it. Otherwise it checks the
		/// nearest safe region path toward the target region for a hostile door whose hash equals
		/// the defender's id.
		/// </summary>
		private bool IsBlockingPath(AdventureDecisionInput input) { // Is currently traversing region and hostile occupies connection
			var region = input.CommanderRegion.Get(Commander);
			if (region.SelectedRegion == null) {
				return false;
			}
			
			if (region.SelectedRegion.Id == region.CurrentRegion.Id) {
				return false;
			}

			// While in transit, the path target is the transit entity's region rather than the
			// selected region, so the check can end early if the commander already stands there.
			var selectedRegion = region.IsInTransit ? _aiTerrain.GetRegion(region.TransitEntity) : region.SelectedRegion;
			
			if (region.CurrentRegion.Id == selectedRegion.Id) {
				return false;
			}
			var nearestSafeRegionPath = input.NearestSafeRegionPath.Get(Commander, region.CurrentRegion, selectedRegion, 
				region.HighValuePosition);
			return nearestSafeRegionPath.Path.Any(p => IsHostileConnection(p.Connection) && p.Connection.Door.Hash == _defendingCommander.Id);
		}

		/// <summary>
		/// The entity on the high-value position is checked first. When one exists, the answer
		/// depends only on whether the defender is among its outside guardians, and the transit
		/// entity is not consulted.
		/// </summary>
		private bool IsGuardingImportantLocation(AdventureDecisionInput input) {
			var region = input.CommanderRegion.Get(Commander);
			var entityAtPosition = input.AdventureFacade.MapEntities.GetAt(Commander.TeamId, region.HighValuePosition);
			if (entityAtPosition != null) {
				return input.MapEntityThreatLevel.Get(Commander, entityAtPosition).Outside.Guardians.Any(g => g.Id == _defendingCommander.Id);
			}
			
			if (region.TransitEntity != null) {
				return input.MapEntityThreatLevel.Get(Commander, region.TransitEntity).Outside.Guardians.Any(g => g.Id == _defendingCommander.Id);
			}
			
			return false;
		}
		/// <summary>
		/// A connection counts as hostile only when it is entered through a door and that door is
		/// of the Hostile type.
		/// </summary>
		private bool IsHostileConnection(RegionConnectionReference connection) {
			return connection.EntranceType == EntranceType.FromDoor &&
			       connection.Door.DoorType == DoorType.Hostile;
		}
		
		/// <summary>
		/// True only when a selected region exists and differs from the current region.
		/// </summary>
		private bool IsOnTheMove(AdventureDecisionInput input) {
			var region = input.CommanderRegion.Get(Commander);
			if (region.SelectedRegion == null) {
				return false;
			}

			return region.SelectedRegion.Id != region.CurrentRegion.Id;
		}

		/// <summary>
		/// Only the MainCommander role counts as a warrior.
		/// </summary>
		private bool IsWarrior() {
			return Commander.Ai.Role.SelectedRole == AiRole.MainCommander;
		}
		
		/// <summary>
		/// Requires _defendingCommander to be set, since the pooled action is initialized against
		/// it.
		/// </summary>
		private CommanderAttackAction TakeAttackAction(ICommanderState actingCommander) {
			var action = AiPool.Action.Take<CommanderAttackAction>();
			action.Reinitialize(actingCommander, _defendingCommander);
			return action;
		}
		
		private CommanderHandleHostileJoinAction TakeJoinAction(ICommanderState actingCommander) {
			var action = AiPool.Action.Take<CommanderHandleHostileJoinAction>();
			action.Reinitialize(actingCommander, _defendingCommander);
			return action;
		}

		/// <summary>
		/// Logs an attack only when the threat is Fair or higher. Insignificant and Simple attacks
		/// are not logged. The threat is queried with the defender's id first and the acting
		/// commander's id second.
		/// </summary>
		protected override void BeforeInteract() {
			var threat = _adventureFacade.Commanders.GetThreatLevel(_defendingCommander.Id, Commander.Id);
			switch (threat.threatLevel) {
				case ThreatLevel.Fair:
				case ThreatLevel.Challenging:
				case ThreatLevel.Overwhelming:
				case ThreatLevel.Deadly:
					var teamState = _adventureFacade.Teams.Get(_defendingCommander.TeamId);
					UnityEngine.Debug.Log(
						$"AI Commander ({PrettyDebug(Commander)}) attacked {(teamState.GetIsNeutral() ? "a neutral hostile" : "an enemy commander")} ({PrettyDebug(_defendingCommander)}) with threat level: {threat.threatLevel}");
					break;
			}
		}

		/// <summary>
		/// The option's region is the defender's region, not the attacker's.
		/// </summary>
		protected override IRegion<AdventureRegionData> GetOptionRegion() {
			return _aiTerrain.GetRegion(_defendingCommander);
		}

		public override Vector2Int? Position => _defendingCommander.Position;

		public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
		public override byte Icon => IconResource.Sword;
		
		public override string Name => "Move " + PrettyDebug(Commander) + " towards " + PrettyDebug(_defendingCommander) + " and attack";

	}
}
