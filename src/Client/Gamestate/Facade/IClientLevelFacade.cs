using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Client.Gamestate.Facade
{
	/// <summary>
	/// Adds win conditions, ground data and reachability on top of the shared level facade.
	/// </summary>
	public interface IClientLevelFacade : ICommonLevelFacade, IMapChangeSubscriber
	{
		AdventureWinCondition[] GetWinConditions();
		/// <summary>
		/// Ground type per tile, which also picks the effect and sound keys.
		/// </summary>
		MapGroundType GetGroundType(Vector2Int point);
		string GetGroundSpecialEffectKey(Vector2Int point);
		string GetGroundSoundKey(Vector2Int point);
		/// <summary>
		/// True when the commander can both reach the entity and interact with it.
		/// </summary>
		bool CanMoveToAndInteract(int mapEntityId, int commanderStateId);
		/// <summary>
		/// World height at which an entity standing on the tile is placed.
		/// </summary>
		float GetEntityHeight(Vector2Int point);
	}
}
