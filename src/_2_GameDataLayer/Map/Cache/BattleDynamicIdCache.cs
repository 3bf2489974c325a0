/*
 * Keeps the battle dynamic id cache in step with the live troops, registering each one at its own
 * tile. Zenject calls Initialize after construction to populate the cache, and Reset ignores
 * cleanSlate and always clears and rebuilds from the battle state.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using UnityEngine;
using Zenject;
namespace _2_GameDataLayer.Map.Cache
{
	public class BattleDynamicIdCache : AbstractDynamicIdCache, IInitializable
	{
		private readonly IBattleState _battleState;
		private readonly int _owningTeamId;
		
		private readonly DynamicIdCacheEntry[] _friendlyArea;

		public void Initialize()
		{
			RepopulateWithTroops();
		}

		[Inject]
		public BattleDynamicIdCache(IBattleState battleState, int owningTeamId)
		{
			_battleState = battleState;
			_owningTeamId = owningTeamId;
			_friendlyArea = new DynamicIdCacheEntry[]
			{
				new(new(0, 0), CacheTypes.BattleTroop, float.PositiveInfinity)
			};
		}

		private void RepopulateWithTroops()
		{
			Clear();

			IEnumerable<IBattleTroopState> liveTroops =
				_battleState.BattleTroops.Where(t => t.GetIsAlive());

			IBattleTroopState currentTroop =
				_battleState.BattleTroops.FirstOrDefault(x => x.Id == _battleState.CurrentTroopId);

			foreach (IBattleTroopState t in liveTroops)
			{
				AddTroop(currentTroop, t);
			}
		}

		private void AddTroop(IBattleTroopState currentTroop, IBattleTroopState troop)
		{
			// The test depends on the troop whose turn it is; both branches register the same
			// one-cell entry, the first reusing _friendlyArea and the second allocating a new
			// array on each call.
			if (currentTroop == null || currentTroop.IgnoresZoneOfControl ||
			currentTroop.Restrictions.Contains(BattleTroopRestriction.Invulnerable) ||
			!troop.GetIsAlive() ||
			!troop.GetIsMelee() ||
			!troop.CanPerformAttacksOfOpportunity ||
			troop.TeamId == _owningTeamId)
			{
				Add(troop.Id, troop.Position.ToInt2(), _friendlyArea);
			}
			else
			{
				Add(troop.Id, troop.Position.ToInt2(),
					new DynamicIdCacheEntry[]
					{
						new(new(0, 0), CacheTypes.BattleTroop, float.PositiveInfinity)
					});
			}
		}

		public override void Add(int id, Unity.Mathematics.int2 position)
		{
			// The position argument is not used; an id with no matching troop adds nothing, and a
			// missing current troop takes the first branch of AddTroop.
			IBattleTroopState currentTroop = _battleState.BattleTroops.FirstOrDefault(x => x.Id == _battleState.CurrentTroopId);
			IBattleTroopState troop = _battleState.BattleTroops.FirstOrDefault(x => x.Id == id);
			if (troop != null)
			{
				AddTroop(currentTroop, troop);
			}
		}

		public override void Reset(bool cleanSlate)
		{
			RepopulateWithTroops();
		}
	}
}
