/*
 * Contract for objects that attempt a trigger for a team and a set of commander ids, and react to
 * each new turn.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IAutoTrigger
    {
        void TryTrigger(int teamId, IEnumerable<int> commanderIds);
        void HandleNewTurn();
    }
}
