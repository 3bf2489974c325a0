/*
 * Adds typed lookups of battle map entities by id or by tile. T must be a reference type that
 * implements IClientMapEntity, so the caller chooses the entity kind it expects back.
 */
using UnityEngine;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;

namespace SongsOfConquest.Client.Battle.Facade
{
	public interface IClientBattleMapEntityFacade : ICommonBattleMapEntityFacade, IMapEntityLookup
	{
		T Get<T>(int entityId) where T : class, IClientMapEntity;
		T GetAt<T>(Vector2Int point) where T : class, IClientMapEntity;
	}
}
