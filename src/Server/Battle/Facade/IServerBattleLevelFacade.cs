using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Server.Battle.Facade
{
    /// <summary>
    /// Server side of the battle level: the map, pathfinding and elevation of the battle.
    /// </summary>
    public interface IServerBattleLevelFacade : ICommonBattleLevelFacade
    {
        /// <summary>
        /// Swaps in another battle map, e.g. after the battle state was replaced or loaded. When
        /// silent is true, the change raises no notifications.
        /// </summary>
        void ReplaceMap(MapFormat map, bool silent);
    }
}
