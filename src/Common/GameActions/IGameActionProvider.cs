/*
 * Source of the game actions available to a given team id.
 */
using System.Collections.Generic;

namespace SongsOfConquest.Common.GameActions
{
    public interface IGameActionProvider
    {
        IEnumerable<IGameAction> GetActions(int teamId);
    }
}
