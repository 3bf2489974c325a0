/*
 * Tracks which battle troop the client has selected and raises OnChanged whenever the selection is
 * set or cleared. Point-based calls resolve to the first living troop on that point, then go
 * through the same CanSelect check as direct troop calls. Selecting nothing, or the troop already
 * selected, is refused and raises nothing.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Client.Battle.Facade
{
	//==================================================================================================================
	public class ClientBattleSelectionFacade : IClientBattleSelectionFacade
	{
		//--------------------------------------------------------------------------------------------------------------
		private IBattleState _battleState;
		
		//--------------------------------------------------------------------------------------------------------------
		public ClientBattleSelectionFacade(IBattleState battleState)
		{
			if (battleState == null) { throw new ArgumentNullException("battleState"); }
		
			_battleState = battleState;
			
			Current = null;
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public Action OnChanged
		{
			get; set;
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public IBattleTroopState Current
		{
			get; private set;
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public bool HaveSelection
		{
			get { return Current != null;}
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public bool Select(Vector2Int point)
		{
			return Select(TroopAtPoint(point));
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public bool Select(IBattleTroopState battleTroop)
		{
			// OnChanged fires only on an accepted selection; a refused one leaves Current as it
			// was.
			if (CanSelect(battleTroop))
			{
				Current = battleTroop;
				OnChanged.SafeInvoke();
				
				return true;
			}
			
			return false;
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public void Clear()
		{
			// Unlike Select, Clear notifies even when nothing was selected.
			Current = null;
			OnChanged.SafeInvoke();
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public bool CanSelect(Vector2Int point)
		{
			return CanSelect(TroopAtPoint(point));
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public bool CanSelect(IBattleTroopState battleTroop)
		{
			// The comparison with Current is by reference. A null troop or the same instance again
			// is rejected, so re-selecting never raises OnChanged twice.
			if (battleTroop == null || (object)battleTroop == Current) { return false; }
			
			return true;
		}
		
		//--------------------------------------------------------------------------------------------------------------
		private IBattleTroopState TroopAtPoint(Vector2Int point)
		{
			// Dead troops are skipped, so a point that holds only a fallen troop resolves to null
			// and cannot be selected.
			return _battleState.BattleTroops.FirstOrDefault(x => x.GetIsAlive() && x.Position == point);
		}
	}
}
