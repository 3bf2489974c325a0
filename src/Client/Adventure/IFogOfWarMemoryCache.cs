/*
 * Declares three fog-of-war records: destroyed map entities, destroyed commanders with their view
 * troop reference and the tile where they died, and ids of entities marked visible. Each record
 * has its own add and remove calls. Destroyed entities and commanders are enumerable and can be
 * fetched by id, while visible ids expose only a count and a membership check through
 * ShouldBeVisibleEntity.
 */
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
	public interface IFogOfWarMemoryCache
	{
		IEnumerable<IMapEntity> DestroyedMapEntities { get; }
		void AddDestroyedEntity(IMapEntity mapEntity);
		void RemoveDestroyedEntity(int mapEntityId);
		IMapEntity GetDestroyedEntity(int mapEntityId);

		IEnumerable<FogOfWarMemoryCache.DestroyedCommander> DestroyedCommanders { get; }
		void AddDestroyedCommander(ICommanderState commander, TroopReference viewTroopReference, Vector2Int positionAtDeath);
		void RemoveDestroyedCommander(int commanderId);
		FogOfWarMemoryCache.DestroyedCommander GetDestroyedCommander(int commanderId);

		int MarkedVisibleEntitiesCount { get; }
		void AddVisibleEntity(int mapEntityId);
		void RemoveVisibleEntity(int mapEntityId);
		bool ShouldBeVisibleEntity(int mapEntityId);
	}
}
