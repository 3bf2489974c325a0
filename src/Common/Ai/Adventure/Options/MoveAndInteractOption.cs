/*
 * Scores and runs an AI option that walks a commander toward one of several interaction points
 * and, if an interaction action was given, runs it once the commander is adjacent. When the
 * commander can neither move nor is adjacent, the option exhausts the commander instead.
 * Reinitialize must be called first: it stores the commander and interaction action and takes
 * pooled move and exhaust actions, and Reset clears them again. InitConsiderations registers the
 * scoring in order: guard and building checks, a threat check, subclass additions, a distance
 * score, and a long-term direction score. The direction score compares path distance to a
 * region-derived target before and after the move.
 */
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using Fennelia.UtilityAI;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using int2 = Unity.Mathematics.int2;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
	/// <summary>
	/// Both Reinitialize shapes are supported; the single-position form wraps its point in a
	/// one-element array.
	/// </summary>
	public abstract class MoveAndInteractOption : PoolableAdventureOption, IReinitializable<ICommanderState, Vector2Int[], IAiAction>, IReinitializable<ICommanderState, Vector2Int, IAiAction>
	{
		/// <summary>
		/// Supplies the enemy threat value at the position the move action can reach.
		/// </summary>
		[Inject]
		private IAiThreatMapManager _threatMapManager;

		/// <summary>
		/// Turns commander and enemy strength into the ThreatLevelPayload that GetDangerScore maps
		/// to a score.
		/// </summary>
		[Inject]
		private IThreatLevelUtility _threatLevelUtility;

		/// <summary>
		/// Taken from the action pool in Reinitialize and executed only when NeedToExhaust holds.
		/// </summary>
		private ExhaustCommanderAction _exhaustAction;

		protected abstract IRegion<AdventureRegionData> GetOptionRegion();

		/// <summary>
		/// Forwarded unchanged to CommanderMoveAction.Reinitialize; subclasses may override the
		/// default true.
		/// </summary>
		protected virtual bool CheckIfZoCCoversInteractionPoints
		{
			get { return true; }
		}

		/// <summary>
		/// When true, the "Is stored in building" consideration throws the option away for a
		/// commander stored in a building.
		/// </summary>
		public virtual bool ThrowAwayIfStoredInEntity
		{
			get { return true; }
		}

		protected CommanderMoveAction MoveAction { get; private set; }

		protected IAiAction InteractAction { get; private set; }

		protected ICommanderState Commander { get; private set; }

		/// <summary>
		/// Reinitialize and Reset both set this back to true, so a caller that wants it false must
		/// set it after Reinitialize.
		/// </summary>
		public bool CareAboutThreat { get; set; }

		/// <summary>
		/// With no interaction action, Execute only moves, and MovesLeftAfterExecution skips its
		/// half-move deduction.
		/// </summary>
		protected bool MovementOnly
		{
			get { return InteractAction == null; }
		}

		/// <summary>
		/// The option stays executable if any one of the three holds: interact now, move, or
		/// exhaust.
		/// </summary>
		public override bool CanExecute
		{
			get { return CanInteract || CanMove || NeedToExhaust; }
		}

		private bool CanInteract
		{
			get { return IsStandingNextTo && (InteractAction?.CanExecute ?? false); }
		}

		private bool CanMove
		{
			get { return MoveAction.CanExecute; }
		}

		/// <summary>
		/// Lets an option that can make no progress still execute once to exhaust the commander,
		/// unless the blackboard already marks it exhausted.
		/// </summary>
		private bool NeedToExhaust
		{
			get { return !CanMove && !IsStandingNextTo && !Blackboard.IsExhausted(Commander); }
		}

		protected bool IsStandingNextTo
		{
			get { return MoveAction.IsStandingNextTo; }
		}

		protected bool EstimateIfWillStandNextToAfterMove
		{
			get { return MoveAction.EstimateIfWillStandNextToAfterMove; }
		}

		protected bool IsReachable
		{
			get { return MoveAction.IsReachable; }
		}

		/// <summary>
		/// Searches the path backward for the node at the reachable position and subtracts that
		/// node's travelCost from the moves left, clamped at 0. If no node matches, the full
		/// MovesLeft is returned. Example: 5 moves left and a node cost of 3 give 2, or 1.5 with an
		/// interaction when the node is second-to-last in the path. The half move is taken after
		/// the clamp, so 0.2 moves and a cost of 3 give -0.5.
		/// </summary>
		private float MovesLeftAfterExecution
		{
			get
			{
				float movesLeftAfterExec = Commander.MovesLeft;

				// .Value throws when ReachablePosition has no value; the threat consideration only
				// reads this after MoveAction.CanExecute is true.
				int2 potentialPosition = MoveAction.ReachablePosition.Value.ToInt2();
				for (int i = MoveAction.Path.Length - 1; i >= 0; i--)
				{
					PathNode potPos = MoveAction.Path[i];
					if (potPos.point.x == potentialPosition.x && potPos.point.y == potentialPosition.y)
					{
						movesLeftAfterExec = Mathf.Max(0, movesLeftAfterExec - potPos.travelCost);
						// The deduction applies only when an interaction follows and the match is
						// the tile just before the path's last tile.
						if (MovementOnly || i != MoveAction.Path.Length - 2)
						{
							break;
						}

						// We should stop one tile in front of the target so give back 0.5
						movesLeftAfterExec -= 0.5f;
						break;
					}
				}

				return movesLeftAfterExec;
			}
		}

		public void Reinitialize(ICommanderState commander, Vector2Int position, IAiAction action = null)
		{
			Reinitialize(commander, new[] { position }, action);
		}

		/// <summary>
		/// Takes fresh pooled move and exhaust actions on every call.
		/// </summary>
		public void Reinitialize(ICommanderState commander, Vector2Int[] possibleInteractionPoints, IAiAction action = null)
		{
			Commander = commander;
			InteractAction = action;

			MoveAction = AiPool.Action.Take<CommanderMoveAction>();
			MoveAction.Reinitialize(Commander, possibleInteractionPoints, CheckIfZoCCoversInteractionPoints);

			_exhaustAction = AiPool.Action.Take<ExhaustCommanderAction>();
			_exhaustAction.Reinitialize(Commander);

			CareAboutThreat = true;
		}

		/// <summary>
		/// Exhausting excludes moving and interacting. Otherwise the commander moves if it can and
		/// then interacts if it is adjacent or the move action estimates it will be. The returned
		/// Async is already completed, so all work happens synchronously here.
		/// </summary>
		public override Async Execute()
		{
			if (NeedToExhaust)
			{
				_exhaustAction.Execute();
			}
			else
			{
				if (CanMove)
				{
					BeforeMove();
					MoveAction.Execute();
					AfterMove();
				}

				if (!MovementOnly)
				{
					if (CanInteract || EstimateIfWillStandNextToAfterMove)
					{
						BeforeInteract();
						InteractAction.Execute();
						AfterInteract();
					}
				}
			}

			return Async.MakePrecompleted();
		}

		/// <summary>
		/// Clears per-use state so the pooled instance can be reinitialized; CareAboutThreat
		/// returns to its default true.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			Commander = null;
			MoveAction = null;
			InteractAction = null;
			_exhaustAction = null;
			CareAboutThreat = true;
		}

		/// <summary>
		/// Sealed, so subclasses add scoring only through AdditionalConsiderations, which is
		/// registered between the threat check and the two distance considerations.
		/// </summary>
		protected sealed override void InitConsiderations()
		{
			// A commander marked as guard never takes this option.
			Consider("Stand Guard", input =>
			{
				return input.StandGuard.Get(Commander.Id).IsGuard ?
					UtilityCalculation.ThrowAway :
					UtilityCalculation.Indifferent;
			});

			Consider("Is stored in building", _ =>
			{
				return ThrowAwayIfStoredInEntity && Commander.IsStoredInBuilding() ?
					UtilityCalculation.ThrowAway :
					UtilityCalculation.Indifferent;
			});

			Consider("Threat map", input =>
			{
				// Starts at Always, so every early return below leaves the option unpenalised.
				UtilityCalculation calc = TakeCalculation(-10);
				calc.Score = (float)AiUtilityScore.Always;

				if (!CareAboutThreat || !MoveAction.CanExecute)
					return calc;

				float enemyStrength = _threatMapManager.GetThreatValueFor(Commander.TeamId, MoveAction.ReachablePosition.Value);
				// Zero enemy strength at the reachable position means there is nothing to weigh.
				if (enemyStrength == 0)
					return calc;

				float commanderThreatStrength = input.CommanderThreatValue.Get(Commander).ThreatValue;
				if (!input.ThreatMapShowsDanger(Commander, commanderThreatStrength, MoveAction.ReachablePosition.Value))
					return calc;

				// With a safe position available, a dangerous option is scored Never with
				// multiplier 0. Without one, it keeps a danger-based score scaled by 0.25, so it
				// remains a possible choice.
				bool hasSafePosition = input.Terrain.CanReachAnySafePosition(Commander);

				ThreatLevelPayload threatLevel = _threatLevelUtility.GetThreatLevel(commanderThreatStrength, enemyStrength);

				float movesLeftAfterMove = MovesLeftAfterExecution;

				// Not heroic not safe
				if (movesLeftAfterMove < 0.5f)
				{
					calc.Score = (float)(hasSafePosition ? AiUtilityScore.Never : GetDangerScore(threatLevel));
					calc.Multiplier = hasSafePosition ? 0 : 0.25f;

					return calc;
				}

				// Otherwise, the points reachable from the end position with the remaining moves
				// are gathered on the hostile cache.
				PathNode[] threatMapReachablePositions =
					input.AdventureFacade.Level.PointsWithinReach(
						Commander.TeamId,
						MoveAction.ReachablePosition.Value,
						movesLeftAfterMove,
						PathfinderCacheType.Hostile);

				// A single reachable point the threat map does not mark dangerous leaves the score
				// at Always. The penalty applies only if all points are dangerous, or if none were
				// returned.
				foreach (PathNode node in threatMapReachablePositions)
				{
					if (!input.ThreatMapShowsDanger(Commander, commanderThreatStrength, node.point.ToVector2Int()))
						return calc;
				}

				calc.Score = (float)(hasSafePosition ? AiUtilityScore.Never : GetDangerScore(threatLevel));
				calc.Multiplier = hasSafePosition ? 0 : 0.25f;

				return calc;
			});

			AdditionalConsiderations();

			Consider("Distance Score", _ =>
			{
				UtilityCalculation calc = TakeCalculation(-10);
				// The score is Always minus the move action's penalty, never below 0.25, and it is
				// zeroed out when the target is neither reachable nor adjacent.
				calc.Score = Mathf.Max((float)AiUtilityScore.Always - MoveAction.PenaltyScore, 0.25f);
				calc.Multiplier = IsReachable || IsStandingNextTo ? 1 : 0;
				return calc;
			});

			// An adjacent commander scores Always. Without both a selected and a current region,
			// the calculation keeps the initial score from TakeCalculation.
			Consider("Distance and long term direction", input =>
			{
				CommanderRegionDecisionInput.Data commanderRegionState = input.CommanderRegion.Get(Commander);

				UtilityCalculation calc = TakeCalculation(-10);
				if (IsStandingNextTo)
				{
					calc.Score = (float)AiUtilityScore.Always;
					return calc;
				}

				if (commanderRegionState.SelectedRegion != null && commanderRegionState.CurrentRegion != null)
				{
					Vector2Int longTermTargetPos;

					// Inside the selected region the commander aims at its high-value position;
					// outside it, it aims at a point leading toward that region.
					if (IsCommanderInSelectedRegion(input))
					{
						longTermTargetPos = commanderRegionState.HighValuePosition;
					}
					else
					{
						longTermTargetPos = FetchNearbyPositionLeadingToTarget(input);
					}

					float distanceGain;
					// Example: a current distance of 12 and a future distance of 4 give a
					// distanceGain of 0.08 and a score of Always minus 0.08. A failed check scores
					// 0.1.
					if (IsGettingCloserToWithoutWalkingPast(input, longTermTargetPos, out distanceGain))
					{
						calc.Score = Mathf.Max((float)AiUtilityScore.Always - distanceGain, 0.2f);
					}
					else
					{
						calc.Score = 0.1f;
					}
				}

				return calc;
			});
		}

		/// <summary>
		/// A safe player opponent scores Always. Other levels map to values stepping down by 0.1
		/// from 1 for Insignificant to 0.2 for Futile before the cast, and an unlisted level
		/// throws.
		/// </summary>
		private AiUtilityScore GetDangerScore(ThreatLevelPayload threat)
		{
			if (threat.IsSafePlayerOpponent())
				return AiUtilityScore.Always;

			float score;
			switch (threat.threatLevel)
			{
				case ThreatLevel.Insignificant:
					score = 1;
					break;
				case ThreatLevel.Simple:
					score = 0.9f;
					break;
				case ThreatLevel.Fair:
					score = 0.8f;
					break;
				case ThreatLevel.Risky:
					score = 0.7f;
					break;
				case ThreatLevel.Worthy:
					score = 0.6f;
					break;
				case ThreatLevel.Challenging:
					score = 0.5f;
					break;
				case ThreatLevel.Overwhelming:
					score = 0.4f;
					break;
				case ThreatLevel.Deadly:
					score = 0.3f;
					break;
				case ThreatLevel.Futile:
					score = 0.2f;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return (AiUtilityScore)score;
		}

		/// <summary>
		/// Returns false when the move action has no position; otherwise it compares the region Ids
		/// and needs both regions to be non-null.
		/// </summary>
		protected bool IsCommanderInSelectedRegion(AdventureDecisionInput input)
		{
			if (!MoveAction.Position.HasValue)
			{
				return false;
			}

			CommanderRegionDecisionInput.Data commanderRegionState = input.CommanderRegion.Get(Commander);
			return commanderRegionState.CurrentRegion.Id == commanderRegionState.SelectedRegion.Id;
		}

		private bool IsOptionTargetInSelectedRegion(AdventureDecisionInput input)
		{
			CommanderRegionDecisionInput.Data commanderRegionData = input.CommanderRegion.Get(Commander);
			IRegion<AdventureRegionData> optionRegion = GetOptionRegion();
			return commanderRegionData.SelectedRegion.Id == optionRegion.Id;
		}

		/// <summary>
		/// True only when the option's region neighbours the selected region and the terrain
		/// reports it as a pocket.
		/// </summary>
		private bool IsOptionTargetInPocketAdjacentToSelectedRegion(AdventureDecisionInput input)
		{
			IRegion<AdventureRegionData> targetRegion = GetOptionRegion();
			return IsOptionRegionAdjacentToSelectedRegion(input) && input.Terrain.IsPocket(targetRegion);
		}

		/// <summary>
		/// Linear scan of the selected region's neighbours, matching by Id.
		/// </summary>
		private bool IsOptionRegionAdjacentToSelectedRegion(AdventureDecisionInput input)
		{
			CommanderRegionDecisionInput.Data commanderRegionData = input.CommanderRegion.Get(Commander);
			IRegion<AdventureRegionData> targetRegion = GetOptionRegion();
			bool isAdjacent = false;
			foreach (IRegion<AdventureRegionData> neighbour in commanderRegionData.SelectedRegion.Neighbours)
			{
				if (neighbour.Id == targetRegion.Id)
				{
					isAdjacent = true;
					break;
				}
			}

			return isAdjacent;
		}

		/// <summary>
		/// In transit, the target region is the one holding the transit position in the current
		/// region's room; otherwise it is the selected region.
		/// </summary>
		private Vector2Int FetchNearbyPositionLeadingToTarget(AdventureDecisionInput input)
		{
			CommanderRegionDecisionInput.Data commanderData = input.CommanderRegion.Get(Commander);

			// A region is already selected and we are not in it so we need to get close to closest connection of that region
			IRegion<AdventureRegionData> regionToAimAt = commanderData.IsInTransit ? input.Terrain.GetRegion(commanderData.TransitPosition.Value, commanderData.CurrentRegion.Room.Id) : commanderData.SelectedRegion;

			Vector2Int targetPos;

			// Already inside the region being aimed at: in transit the target is the transit
			// position, otherwise the high-value position.
			if (commanderData.IsInTransit && commanderData.CurrentRegion.Id == regionToAimAt.Id)
			{
				targetPos = commanderData.TransitPosition.Value;
			}
			else if (commanderData.CurrentRegion.Id == regionToAimAt.Id)
			{
				return commanderData.HighValuePosition;
			}
			else
			{
				// Commander is not in selected region so try to find closest node towards selected region
				Vector2Int startingPosition = commanderData.IsInTransit ? commanderData.TransitPosition.Value : commanderData.HighValuePosition;

				// Plans a safe region path from the transit or high-value position.
				var navigationData = input.NearestSafeRegionPath.Get(
					Commander,
					commanderData.CurrentRegion,
					regionToAimAt,
					startingPosition);

				IEnumerable<RegionPathNode<AdventureRegionData>> nearbyRegions = navigationData.Path;

				// Fallback to initial target if pathfinding could not figure things out
				if (nearbyRegions.Any())
				{
					// The nearest connection position along that path is used when the terrain
					// finds one, and FallbackTargetPosition otherwise.
					targetPos = input.Terrain.TryGetNearestConnectionPosition(nearbyRegions, Commander, out Vector2Int nearestPos) ? nearestPos : FallbackTargetPosition(input);
				}
				else
				{
					UnityEngine.Debug.LogWarning(
						$"Could not find path from region {PrettyDebug(commanderData.CurrentRegion)} to region {PrettyDebug(regionToAimAt)} for commander {PrettyDebug(Commander)}. Will use fallback position which might cause undefined issues");
					targetPos = FallbackTargetPosition(input);
				}
			}

			return targetPos;
		}

		/// <summary>
		/// Compares path distance to the target from the commander's position with the distance
		/// after this move. It throws if the move action has no position, and returns false with a
		/// distanceGain of -10000 when target points or the first path cannot be found.
		/// </summary>
		private bool IsGettingCloserToWithoutWalkingPast(AdventureDecisionInput input, Vector2Int longTermTargetPos, out float distanceGain)
		{
			if (MoveAction.Position == null)
			{
				throw new InvalidOperationException(
					"Tried to determine distance gained to object without a position");
			}

			// Expands the target into the points the distance is measured to, such as a
			// commander's zone of control or an entity's interaction points.
			Vector2Int[] currentTargetPos = ExpandPosition(input, longTermTargetPos, out ICommanderState currentCommanderAtTargetPos, out IMapEntity currentEntityAtTargetPos);
			if (currentTargetPos == null)
			{
				distanceGain = -10000;
				UnityEngine.Debug.LogError("Could not determine which points to check current distance towards");
				return false;
			}

			float currentDistance = float.PositiveInfinity;
			float currentEuclideanDistance = float.PositiveInfinity;
			bool wasFound = false;
			if (IsNeighbourOrSame(input, currentTargetPos, Commander.Position))
			{
				currentDistance = 0;
				wasFound = true;
			}

			if (!wasFound && FindPath(input, Commander.Position, currentTargetPos, PathfinderCacheType.Hostile, out PathNode[] currentPath))
			{
				// The current distance is the travelCost of the last node with positive cost, or
				// infinity when there is none; the Euclidean distance is to the path's end.
				currentDistance = currentPath.Any(c => c.travelCost > 0) ? currentPath.Last(c => c.travelCost > 0).travelCost : float.PositiveInfinity;
				currentEuclideanDistance = Vector2Int.Distance(Commander.Position, currentPath[^1].point.ToVector2Int());
			}
			else if (!wasFound)
			{
				// With no path at all, the current distance becomes int.MaxValue, so any future
				// distance that is found counts as a gain.
				currentDistance = int.MaxValue;
				UnityEngine.Debug.LogWarning($"Could not determine a current path from:{Commander.Position} to:{currentTargetPos}");
			}

			float futureDistance = float.PositiveInfinity;
			float futureEuclideanDistance = float.PositiveInfinity;
			wasFound = false;
			bool isPathToNeighbour = false;
			// If any potential move position is adjacent to the target, the future distance is 0
			// and the method returns true without the later checks.
			if (IsNeighbourOrSame(input, currentTargetPos, MoveAction.PotentialPositions))
			{
				futureDistance = 0;
				wasFound = true;
				isPathToNeighbour = true;
			}

			if (!wasFound)
			{
				Vector2Int[] futureTargetPos = ExpandPosition(input, MoveAction.Position.Value, out ICommanderState futureCommanderAtTargetPos, out IMapEntity futureEntityAtTargetPos);
				if (futureTargetPos == null)
				{
					distanceGain = -10000;
					UnityEngine.Debug.LogError("Could not determine which points to check future distance towards");
					return false;
				}

				// The regular cache is used for this leg, and FindPath falls back to the unsafe
				// cache if it fails.
				if (!FindPath(input, Commander.Position, futureTargetPos, PathfinderCacheType.Regular, out PathNode[] pathFromCurrent))
				{
					distanceGain = -10000;
					UnityEngine.Debug.LogError("Could not find path from current position to option target position");
					return false;
				}

				// Path length decrease when finding path from a neighbouring tile that was potentially walked through. This is stop commander from getting a better score for calculating the heroic distance to its final position if the path isn't accessible otherwise
				Vector2Int fromPotentialFuturePos = pathFromCurrent[^2].point.ToVector2Int();
				if (!pathFromCurrent[^1].travelCost.Equals(pathFromCurrent[^2].travelCost))
				{
					fromPotentialFuturePos = pathFromCurrent[^1].point.ToVector2Int();
				}

				if (FindPath(input, fromPotentialFuturePos, currentTargetPos, PathfinderCacheType.Hostile, out PathNode[] currentPathFromPotentialFutureMove))
				{
					futureDistance = currentPathFromPotentialFutureMove.Any(c => c.travelCost > 0) ? currentPathFromPotentialFutureMove.Last(c => c.travelCost > 0).travelCost : float.PositiveInfinity;
					futureEuclideanDistance = Vector2Int.Distance(Commander.Position, currentPathFromPotentialFutureMove[^1].point.ToVector2Int());
					wasFound = true;

					if (currentPathFromPotentialFutureMove.GetIsValid() && currentPathFromPotentialFutureMove[1].point.ToVector2Int() == pathFromCurrent[^1].point.ToVector2Int())
					{
						// Movement right next to target is worth half a movement
						futureDistance -= 0.5f;
					}
				}

				// With no follow-up path, the future distance of 0 makes the gain equal to the
				// full current distance.
				if (!wasFound)
				{
					futureDistance = 0;
					UnityEngine.Debug.LogWarning($"Could not determine a current path from:{futureTargetPos} to:{currentTargetPos}");
				}
			}

			distanceGain = (currentDistance - futureDistance) / 100;
			if (isPathToNeighbour)
			{
				return true;
			}

			// The move is rejected if it lengthens the path, or if its endpoint lies more than 4
			// tiles farther in a straight line than the current path's end.
			if (futureDistance > currentDistance)
			{
				return false;
			}

			if (futureEuclideanDistance > currentEuclideanDistance + 4)
			{
				return false;
			}

			// Prevent commander from walking past its goal, by checking if it's possible to end its movement in the same distance
			if (input.AdventureFacade.Level.TryGetLastValidEndPoint(
				    MoveAction.Path,
				    Commander.TeamId,
				    out PathNode node) &&
			    node.travelCost > currentDistance)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// True for equal positions or for neighbours whose elevation difference the level accepts.
		/// </summary>
		private bool IsNeighbourOrSame(AdventureDecisionInput input, Vector2Int position1, Vector2Int position2)
		{
			return position1 == position2 || input.AdventureFacade.Level.AreNeighboursWithValidElevationDifference(position1, position2);
		}

		/// <summary>
		/// Stops at the first match; an empty array gives false.
		/// </summary>
		private bool IsNeighbourOrSame(AdventureDecisionInput input, Vector2Int[] positions, Vector2Int position)
		{
			bool isNeighbourOrSame = false;
			for (int i = 0; i < positions.Length; i++)
			{
				Vector2Int optionPos = positions[i];
				if (IsNeighbourOrSame(input, position, optionPos))
				{
					isNeighbourOrSame = true;
					break;
				}
			}

			return isNeighbourOrSame;
		}

		/// <summary>
		/// Checks every pair, stops at the first match, and gives false if either array is empty.
		/// </summary>
		private bool IsNeighbourOrSame(AdventureDecisionInput input, Vector2Int[] positions1, Vector2Int[] positions2)
		{
			bool isNeighbourOrSame = false;
			for (int i = 0; i < positions1.Length; i++)
			{
				Vector2Int pos1 = positions1[i];

				for (int j = 0; j < positions2.Length; j++)
				{
					Vector2Int pos2 = positions2[j];

					if (IsNeighbourOrSame(input, pos1, pos2))
					{
						isNeighbourOrSame = true;
						break;
					}
				}

				if (isNeighbourOrSame)
				{
					break;
				}
			}

			return isNeighbourOrSame;
		}

		/// <summary>
		/// Tries the requested cache first and then the unsafe cache; on failure, path holds
		/// whatever the last attempt wrote.
		/// </summary>
		private bool FindPath(AdventureDecisionInput input, Vector2Int from, Vector2Int[] to, PathfinderCacheType cacheType, out PathNode[] path)
		{
			if (input.AdventureFacade.Level.TryGetShortestPathToPoints(
				Commander.TeamId,
				from,
				to,
				out _,
				out path,
				cacheType))
			{
				return true;
			}

			if (input.AdventureFacade.Level.TryGetShortestPathToPoints(
				Commander.TeamId,
				from,
				to,
				out _,
				out path,
				PathfinderCacheType.Unsafe))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// A commander at the point takes priority over an entity. The result is null only when an
		/// interactable's CalculatedInteractionPoints is null, and both callers handle that case.
		/// </summary>
		private Vector2Int[] ExpandPosition(AdventureDecisionInput input, Vector2Int targetPos, out ICommanderState commander, out IMapEntity entity)
		{
			commander = input.AdventureFacade.Commanders.GetAtPoint(Commander.TeamId, targetPos);
			entity = input.AdventureFacade.MapEntities.GetAt(Commander.TeamId, targetPos);
			Vector2Int[] expandedTargetPositions = null;
			if (commander != null)
			{
				expandedTargetPositions = input.AdventureFacade.Commanders.GetZoneOfControlPoints(Commander.TeamId, commander.Id).Select(p => p.ToVector2Int()).ToArray();
			}
			else if (entity != null)
			{
				if (entity.TryGetComponent(out IInteractableComponent interactable))
				{
					expandedTargetPositions = interactable.CalculatedInteractionPoints;
				}
				else
				{
					expandedTargetPositions = new[] { targetPos };
				}
			}
			else
			{
				expandedTargetPositions = new[] { targetPos };
			}

			return expandedTargetPositions;
		}

		/// <summary>
		/// In transit, the fallback is the transit position; otherwise it is the high-value
		/// position.
		/// </summary>
		private Vector2Int FallbackTargetPosition(AdventureDecisionInput input)
		{
			CommanderRegionDecisionInput.Data commanderData = input.CommanderRegion.Get(Commander);
			if (!commanderData.IsInTransit)
			{
				return commanderData.HighValuePosition;
			}

			return commanderData.TransitPosition.Value;
		}

		protected virtual void AdditionalConsiderations()
		{
		}

		/// <summary>
		/// Execute calls the move hooks only when CanMove holds, and the interact hooks only around
		/// an interaction it runs.
		/// </summary>
		protected virtual void BeforeMove()
		{
		}

		protected virtual void AfterMove()
		{
		}

		protected virtual void BeforeInteract()
		{
		}

		protected virtual void AfterInteract()
		{
		}

		/// <summary>
		/// Reads the commander's team, so it needs Reinitialize first; after Reset, Commander is
		/// null.
		/// </summary>
		public override int TeamId
		{
			get { return Commander.TeamId; }
		}
	}
}
