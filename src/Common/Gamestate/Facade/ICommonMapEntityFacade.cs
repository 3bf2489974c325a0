/*
 * Declares how adventure-map entities are stored and queried. The entity records are
 * IMapEntityState objects that can be added, removed, enabled or disabled. Lookups select entities
 * by id, by team and tile, by blueprint id, by category, by component type, by ownership or by
 * partnership. Most members take an int entity id or a team id rather than an entity object.
 * IMapEntityLookup, declared alongside, carries only the All sequence. Code that only needs to
 * enumerate entities can depend on that narrower interface, and every ICommonMapEntityFacade also
 * satisfies it.
 */
namespace SongsOfConquest.Common.Gamestate.Facade
{
	using System.Collections.Generic;
	using SongsOfConquest.Common.Details;
	using SongsOfConquest.Common.Economy;
	using SongsOfConquest.Common.Entities.Adventure;
	using SongsOfConquest.Common.Entities;
	using SongsOfConquest;
	using UnityEngine;

	/// <summary>
	/// Inherits All from IMapEntityLookup, so this interface has both All and AllStates: one
	/// enumerates IMapEntity values, the other IMapEntityState records.
	/// </summary>
	public interface ICommonMapEntityFacade : IMapEntityLookup
	{
		IEnumerable<IMapEntityState> AllStates { get; }

		/// <summary>
		/// AddState takes a whole state object while the three calls after it take only an int id,
		/// so callers of those need the id, not the object.
		/// </summary>
		void AddState(IMapEntityState state);
		void RemoveState(int entityId);
		void EnableState(int entityId);
		void DisableState(int entityId);

		bool Exists(int entityId);
		/// <summary>
		/// Tile lookups here and in both GetAt overloads take a team id along with the Vector2Int
		/// point, so the same tile can be asked about for different teams.
		/// </summary>
		bool ExistsAt(int teamId, Vector2Int point);

		IMapEntity Get(int entityId);
		/// <summary>
		/// The class constraint makes T a reference type, so a null result can be expressed for any
		/// T this accepts.
		/// </summary>
		T Get<T>(int entityId) where T : class, IMapEntity;
		T GetAt<T>(int teamId, Vector2Int point) where T : class, IMapEntity;
		IEnumerable<IMapEntity> Get(string name);
		IEnumerable<IMapEntity> GetAllOfType(ushort blueprintId);
		IMapEntity GetAt(int teamId, Vector2Int point);
		IEnumerable<IMapEntity> GetAllWithinCategory(MapEntityCategory category);
		IEnumerable<IMapEntity> GetAllOwnedEntities(int teamId);
		IEnumerable<IMapEntity> GetAllOwnedEntitiesWithinCategory(int teamId, MapEntityCategory category);
		IEnumerable<IMapEntity> GetAllOriginallyOwnedEntitiesWithinCategory(int teamId, MapEntityCategory category);
		IEnumerable<IMapEntity> GetAllOwnedEntitiesOfType(int teamId, ushort blueprintId);
		/// <summary>
		/// Partnership-owned lookups come in two overloads, one taking a team id and one taking the
		/// partnership state itself.
		/// </summary>
		IEnumerable<IMapEntity> GetAllPartnershipOwnedEntitiesOfType(int teamId, ushort blueprintId);
		IEnumerable<IMapEntity> GetAllPartnershipOwnedEntitiesOfType(IPartnershipState partnership, ushort blueprintId);
		/// <summary>
		/// Unlike GetComponentOf, these component filters constrain T only to IMapEntityComponent,
		/// without the class constraint, so T may also be a struct type.
		/// </summary>
		IEnumerable<IMapEntity> GetAllOwnedEntitiesWithComponent<T>(int teamId) where T : IMapEntityComponent;
		IEnumerable<IMapEntity> GetAllOwnedEntitiesInPartnership(int teamId);
		IEnumerable<IMapEntity> GetAllEntitiesWithComponent<T>() where T : IMapEntityComponent;

		void RebuildEntities();

		bool IsInteractionPoint(int teamId, Vector2Int position);
		bool CanTeamInteractWithMapEntity(int teamId, int mapEntityId);
		bool CanTeamInteractWithMapEntity(int teamId, IMapEntity mapEntity);
		Vector2Int[] GetInteractionPoints(int teamId, int entityId);
		int GetOwningTeamId(int entityId);
		bool IsOwnedByNeutralTeam(int entityId);
		int GetOriginalOwningTeamId(int entityId);
		MapEntityClaimState GetStatus(int entityId);
		int GetClaimedTeamId(int entityId);
		int GetOwningFactionId(int entityId);
		int GetViewRadius(int entityId);
		IMapEntity GetParentEntity(IMapEntity entity);
		IMapEntity GetParentEntity(int entityID);
		IEnumerable<IMapEntity> GetChildEntities(int entityId);
		/// <summary>
		/// Counts children of one blueprint, and the extra minLevel argument filters them by level.
		/// </summary>
		int CountChildEntitiesOfBlueprint(int entityId,ushort blueprintId,int minLevel);
		IMapEntityBlueprint GetBlueprint(AdventureMapEntities entity);
		IMapEntityBlueprint[] GetBlueprintsOfCategory(MapEntityCategory category);
		AdventureMapEntityDetails GetDetailsFromId(int entityId);
		/// <summary>
		/// comparisonTeamId is optional; callers that leave it out pass -1.
		/// </summary>
		AdventureMapEntityDetails GetDetailsFromBlueprint(int entityId, ushort blueprintId, int comparisonTeamId = -1);
		T GetComponentOf<T>(IMapEntity mapEntity) where T : class, IMapEntityComponent;
		ICommanderState GetDefendingCommander(int entityId);
		ICommanderState GetStoredCommander(int entityId);

		ITroopState[] GetStoredTroops(int mapEntityId);
		ITroopState[] GetStoredTroops(IMapEntity entity);
		int GetTroopStorageSlots(int mapEntityId);
		void RegisterStoredTroop(int mapEntityId, int troopId);
		void UnregisterStoredTroop(int mapEntityId, int troopId);
		IEnumerable<TroopReference> GetGarrison(int mapEntityId);
		IEnumerable<TroopReference> GetBallistas(int mapEntityId);

		/// <summary>
		/// percentage is optional and defaults to 1f when callers omit it.
		/// </summary>
		Economy.IncomeDefinition GetTotalIncome(int mapEntityId, float percentage = 1f);

		IClaimableComponent GetClaimableComponent(int mapEntityId);
		ThreatLevelPayload GetThreatLevel(int commanderId, int mapEntityId);

		IMapEntity GetBuildSiteUnderneath(int entityId);
		bool IsConstructingAtMaxCapacity(int entityId);
		bool CanPurchaseCommanderFromAnyMapEntity(int teamId);
		int GetTotalRoundsToConvert(int entityId);
		int GetRoundsLeftUntilConvert(int entityId);
		int GetTotalRoundsToRaze(int entityId);
		int GetRoundsLeftUntilRazed(int entityId);

		IMapEntityBlueprint GetBlueprint(ushort blueprintId);
		/// <summary>
		/// Teleport locations come back as a read-only dictionary, but waypoint locations come back
		/// as a mutable Dictionary keyed by the same kind of string identifier.
		/// </summary>
		IReadOnlyDictionary<string, Vector2Int> GetAllTeleportIdentifiersAndLocations();
		Dictionary<string, Vector2Int> GetAllWaypointIdentifiersAndLocations();
		/// <summary>
		/// Position of the waypoint with the given identifier; false when no waypoint has it.
		/// </summary>
		bool TryGetWaypoint(string identifier, out Vector2Int point);

		IEnumerable<IMapEntity> GetTownsByReference(TownReference reference);
		IEnumerable<IMapEntity> GetTownsAndSettlementsByReference(TownOrSettlementReference reference);

		bool TryGetTownRestrictionsComponent(int entityId, out ITownRestrictions restrictions);
	}

	/// <summary>
	/// Carries only enumeration of every entity, as the base of ICommonMapEntityFacade.
	/// </summary>
	public interface IMapEntityLookup
	{
		IEnumerable<IMapEntity> All { get; }
	}
}
