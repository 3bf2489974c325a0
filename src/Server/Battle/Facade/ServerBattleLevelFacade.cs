/*
 * A server-side battle level facade that adds nothing to CommonBattleLevelFacade. Its constructor
 * passes the battle state, the map services, the cartography converter, both pathfinders, the map
 * entity facade and the cache manager straight to the base class. All of its level behaviour comes
 * from that base class.
 */
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Map;
using Fennelia.Cartography;
using UnityEngine;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Map.Cache;

namespace SongsOfConquest.Server.Battle.Facade
{
    public class ServerBattleLevelFacade : CommonBattleLevelFacade, IServerBattleLevelFacade
    {
        public ServerBattleLevelFacade(
            IBattleState battleState,
            IMapManager mapManager,
            IMapProvider mapProvider,
            ICartographyConverter converter,
            IPathfinder pathfinder,
            IBattlePathfinder battlePathfinder,
            ICommonBattleMapEntityFacade mapEntityFacade,
            ICacheManager cacheManager) : base(battleState, mapManager, mapProvider, converter, pathfinder, battlePathfinder, mapEntityFacade, cacheManager)
        {
        }
    }
}
