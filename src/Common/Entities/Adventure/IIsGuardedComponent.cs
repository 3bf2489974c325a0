/*
 * Map entity component for guarded entities, exposing whether guards exist, the guarding troops
 * and a settable guarded type.
 */
using System;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IIsGuardedComponent : IMapEntityComponent, IDisposable
    {
        bool HasTroops { get; }

        TroopReference[] GetTroops();

        IsGuardedType GuardedType { get; set; }
    }
}
