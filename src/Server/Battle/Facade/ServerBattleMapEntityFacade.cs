/*
 * Server version of the battle map entity facade. It adds state creation on top of the common
 * facade and can also be used as an IMapEntityLookup. It keeps the entity manager under its server
 * interface, which is the interface that offers CreateState.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.Server.Entities;
using SongsOfConquest.Common;

namespace SongsOfConquest.Server.Battle.Facade
{
    public class ServerBattleMapEntityFacade : CommonBattleMapEntityFacade, IServerBattleMapEntityFacade, IMapEntityLookup
    {
        private IServerMapEntityManager _entityManager;

        public ServerBattleMapEntityFacade(IBattleState battleState, IServerMapEntityManager entityManager, ICacheManager cacheManager, IMapEntityManifestRetriever detailsRetriever, IBacteriaLookup bacteriaLookup) : base(battleState, entityManager, cacheManager, detailsRetriever, bacteriaLookup)
        {
            _entityManager = entityManager;
        }

        /// <summary>
        /// Forwards straight to the entity manager and passes bacteriaScalingLevel through
        /// unchanged, including its default of -1.
        /// </summary>
        public IMapEntityState CreateState(MapEntityFormat mapEntityFormat, IUniqueIdProvider idGenerator, int bacteriaScalingLevel = -1)
        {
            return _entityManager.CreateState(mapEntityFormat, idGenerator, bacteriaScalingLevel);
        }
    }
}
