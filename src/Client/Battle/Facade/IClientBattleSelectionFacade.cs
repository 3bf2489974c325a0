/*
 * Holds one selected battle troop, which can be chosen by tile or by troop state. Each Select
 * overload has a matching CanSelect check, and OnChanged is a settable callback.
 */
using SongsOfConquest.Common.Battle;
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Battle.Facade
{
	public interface IClientBattleSelectionFacade
	{
		Action OnChanged { get; set; }
		IBattleTroopState Current { get; }
		bool HaveSelection { get; }
		bool Select(Vector2Int point);
		bool Select(IBattleTroopState battleStack);
		void Clear();
		bool CanSelect(Vector2Int point);
		bool CanSelect(IBattleTroopState battleStack);
	}
}
