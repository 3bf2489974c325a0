/*
 * Battle version of the pathfinder cache. It reads the map from the battle state and adds no
 * exploration cost, while the static, dynamic and map entity caches and the team id go to the base
 * class.
 */
using Fennelia.Pathfinding;
using Fennelia.Pathfinding.Constraints;
using Fennelia.Pathfinding.Cost;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Map.Cache
{
    public class BattlePathfinderCache : AbstractPathfinderCache
    {
        private IBattleState _battleState;

        public BattlePathfinderCache(
            IBattleState battleState,
            IStaticMapCache staticCache,
            IDynamicIdCache dynamicCache,
            IMapEntityMapCache mapEntityCache,
            int teamId
        ) : base(
            staticCache,
            dynamicCache,
            mapEntityCache,
            teamId
        )
        {
            _battleState = battleState;
        }

        protected override float GetExplorationCost(Vector2Int point)
        {
            // Every point returns 0, so exploration adds nothing to any path cost in battle.
            return 0f;
        }

        /// <summary>
        /// Read on each access, so it follows whatever map the battle state currently holds.
        /// </summary>
        protected override MapFormat Map => _battleState.Map;
    }
}
