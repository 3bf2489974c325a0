/*
 * Answers the AI's region-level map questions. It finds which region an entity, position or
 * commander is in, and which regions suit attacking, defending, recruiting or hunkering down. It
 * also judges how costly or dangerous paths and doors are and where to stop along a path. The
 * region lookups take an optional room id, which defaults to -1 for the position, commander and
 * restore forms.
 */
using UnityEngine;
using System.Collections.Generic;
using SongsOfConquest.Regions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.Ai.Adventure
{
	public interface IAiTerrain
	{
		IRegion<AdventureRegionData> GetRegion(IMapEntity entity);
		IRegion<AdventureRegionData> GetRegion(IMapEntity entity, int desiredRoomId);
		IRegion<AdventureRegionData> GetRegion(Vector2Int position, int desiredRoomId = -1);
		IRegion<AdventureRegionData> GetRegion(ICommanderState commander, int desiredRoomId = -1);
		IRegion<AdventureRegionData> RestoreRegionFromPosition(IRegion<AdventureRegionData> region, Vector2Int position, int desiredRoomId = -1);
		IEnumerable<IRegion<AdventureRegionData>> GetAttackableRegions(ICommanderState commander);
		IEnumerable<IRegion<AdventureRegionData>> GetDefendableRegions(ICommanderState commander);
		IEnumerable<IRegion<AdventureRegionData>> GetRecruitmentRegions(ICommanderState commander);
		IEnumerable<IRegion<AdventureRegionData>> GetHunkerDownRegions(ICommanderState commander);
		/// <summary>
		/// The selector returns a SelectRegionResult for each region it is given, saying whether to
		/// select that region and whether to keep expanding past it. The selector defaults to null
		/// and maxNumRegions to 1.
		/// </summary>
		IEnumerable<IRegion<AdventureRegionData>> SelectNearbyRegions(IRegion<AdventureRegionData> startingRegion, int lookingTeamId, System.Func<IRegion<AdventureRegionData>, AdventureDecisionInput, SelectRegionResult> selector = null, int maxNumRegions = 1);
		IEnumerable<IRegion<AdventureRegionData>> GetNeighbourRegionFromPortals(IRegion<AdventureRegionData> region, int lookingTeamId);
		int EstimateNumTurnsToReach(ICommanderState commander, IRegion<AdventureRegionData> destination, Vector2Int targetPosition);
		bool IsDoorDangerous(ICommanderState commander, Door door);
		ThreatLevelPayload GetDoorThreatlevel(ICommanderState commander, Door door);
		/// <summary>
		/// The door lookups key on a uint hash and return the commander or map entity tied to that
		/// door.
		/// </summary>
		ICommanderState GetDoorHostile(uint doorHash);
		IMapEntity GetDoorEntity(uint doorHash);
		Vector2Int GetDoorCenterPosition(Door door);
		bool IsPathDangerous(ICommanderState commander, IEnumerable<RegionPathNode<AdventureRegionData>> path);
		float CalculatePathCost(ICommanderState commander, IRegion<AdventureRegionData> from, IRegion<AdventureRegionData> to);
		bool IsChoke(IRegion<AdventureRegionData> relativeToThis, IRegion<AdventureRegionData> checkIfIsChoke);
		bool IsPocket(IRegion<AdventureRegionData> region);
		bool IsGuardingPocket(IRegion<AdventureRegionData> region);
		bool IsGuardingOnlyValue(IRegion<AdventureRegionData> region);
		List<IRegion<AdventureRegionData>> GetClusterRegions(ICommanderState commander, IRegion<AdventureRegionData> region);
		bool CanReachAnySafePosition(ICommanderState commander);
		bool HasClosedGatesInPath(ICommanderState commander, IRegion<AdventureRegionData> from, IRegion<AdventureRegionData> to, Vector2Int targetPosition);
		/// <summary>
		/// Reports its findings through five out values: the transit position, the transit entity,
		/// the destination region id, whether a safe route was found, and the door it stopped at.
		/// The closed gates are passed in as a set of int ids.
		/// </summary>
		bool TryGetTransitObjects(	ICommanderState commander,
			IEnumerable<RegionPathNode<AdventureRegionData>> path,
			HashSet<int> closedGates,
			out Vector2Int transitPosition,
			out IMapEntity transitEntity,
			out int transitRegionDestinationId,
			out bool foundSafeRoute,
			out Door stoppedAtDoor);

		bool TryGetNearestConnectionPosition(IEnumerable<RegionPathNode<AdventureRegionData>> path, ICommanderState commander, out Vector2Int nearest);

		/// <summary>
		/// Used by the portals feature in order to obtain the region that's reachable using a portal
		/// </summary>
		/// <param name="townOrSettlement">TownSettlement from which the nearby regions will be obtained</param>
		/// <returns>List of TownSettlement's nearby regions if any</returns>
		List<IRegion<AdventureRegionData>> GetNearbyRegions(IMapEntity townOrSettlement);
	}
}
