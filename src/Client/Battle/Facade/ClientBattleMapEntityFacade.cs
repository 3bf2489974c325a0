/*
 * Adds typed lookups to the shared battle map entity facade for client code, casting results to a
 * requested IClientMapEntity type. A type mismatch gives null through the as cast, not an
 * exception.
 */
using System.Linq;
using SongsOfConquest.Client.Entities;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map.Cache;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle.Facade
{
    //==================================================================================================================
    public class ClientBattleMapEntityFacade : CommonBattleMapEntityFacade, IClientBattleMapEntityFacade, IMapEntityLookup
    {
        //--------------------------------------------------------------------------------------------------------------
        public ClientBattleMapEntityFacade(IBattleState battleState, IClientMapEntityManager entityManager, ICacheManager cacheManager, IMapEntityManifestRetriever detailsRetriever, Common.Bacterias.IBacteriaLookup bacteriaLookup) 
            : base(battleState, entityManager, cacheManager, detailsRetriever, bacteriaLookup)
        {
        }

        //--------------------------------------------------------------------------------------------------------------
        public T Get<T>(int entityId) where T : class, IClientMapEntity
        {
            return Get(entityId) as T;
        }

        //--------------------------------------------------------------------------------------------------------------
        public T GetAt<T>(Vector2Int point) where T : class, IClientMapEntity
        {
            // Point lookups use the team of the troop that is currently acting. First throws if no
            // troop matches CurrentTroopId.
            var troop = _battleState.BattleTroops.First(x => _battleState.CurrentTroopId == x.Id);
            return GetAt(troop.TeamId, point) as T;
        }
    }
}
