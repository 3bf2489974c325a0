/*
 * Static map cache for a battle, built from the battle state's map and marked as a battle cache
 * for the base class.
 */
using Fennelia.Cartography;
using Fennelia.Collections;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map.Cache;
using UnityEngine;

namespace SongsOfConquest.Common.Map.Cache
{
    public class BattleStaticMapCache : AbstractStaticMapCache
    {
        private IBattleState _battleState;

        /// <summary>
        /// The map size is read from the battle state once, here, so the battle map must already
        /// exist when this is constructed.
        /// </summary>
        public BattleStaticMapCache(
            ICartographyManifest manifest,
            IBattleState battleState,
            ICartographyConverter converter
        ) : base(manifest, battleState.Map.Metadata.Size, converter)
        {
            _battleState = battleState;
        }

        /// <summary>
        /// Unlike the size, the map itself is read from the battle state on each access.
        /// </summary>
        protected override MapFormat Map => _battleState.Map;
        protected override bool IsBattle => true;
     }
}
