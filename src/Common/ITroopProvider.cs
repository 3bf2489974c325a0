/*
 * Supplies the troop state list and issues unique ids.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    public interface ITroopProvider : IUniqueIdProvider
    {
        List<ITroopState> Troops { get; }
    }
}
