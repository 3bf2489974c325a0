using SongsOfConquest.Common.Gamestate;
using System;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// BattleBacteria-specific battle information retrieval to be handed over to downstream BattleView layer.
    /// </summary>
    public interface ICommonBattleBacteriaFacade
    {
        /// <summary>
        /// Finds an owner by state id together with its runtime type, since ids are matched with a
        /// type.
        /// </summary>
        IBacteriaOwner GetOwner(int stateId, Type type);
        int GetTeamIdForOwner(IBacteriaOwner owner);
    }
}
