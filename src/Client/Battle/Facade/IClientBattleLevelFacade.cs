/*
 * Extends the shared battle level with the battle surroundings, per-tile lookups for ground sound
 * keys, ground effect keys and a water byte, and map replacement with a callback that fires after
 * a replacement.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Client.Battle.Facade
{
	public interface IClientBattleLevelFacade : ICommonBattleLevelFacade
	{
		BattleSurroundings Surroundings { get; }
		string GetGroundSoundKey(Vector2Int point);
		string GetGroundSpecialEffectKey(Vector2Int point);
		/// <summary>
		/// Raised after ReplaceMap unless the replacement was silent.
		/// </summary>
		System.Action OnMapReplaced { get; set; }
		void ReplaceMap(MapFormat map, bool silent);
		byte GetWater(Vector2Int position);
	}
}
