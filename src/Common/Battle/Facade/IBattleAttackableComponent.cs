using System;
using SongsOfConquest.Common.Entities;

namespace SongsOfConquest.Common.Battle.Facade
{
    /// <summary>
    /// A battle map entity that troops may attack; whether a given troop may is decided by
    /// CanInteract.
    /// </summary>
    public interface IBattleAttackableComponent : IMapEntityComponent, IDisposable
    {
    }
}
