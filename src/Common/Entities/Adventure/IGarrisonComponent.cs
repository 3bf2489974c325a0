/*
 * Map entity component holding a troop garrison, letting killed troops be removed and reporting
 * how many ballistas it provides.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IGarrisonComponent : IMapEntityComponent, IDisposable
    {
        IEnumerable<TroopReference> GetCurrentGarrison();

        void RemoveKilledTroops(IEnumerable<TroopReference> casualties);

        int GetBallistasProvided();
    }
}
