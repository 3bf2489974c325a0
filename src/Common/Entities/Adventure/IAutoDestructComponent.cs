/*
 * Map entity component with a settable auto-destruct type and time left, plus a read-only ushort
 * special effect value.
 */
using System;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IAutoDestructComponent : IMapEntityComponent, IDisposable
    {
        AutoDestructType Type { get; set; }
        int TimeLeft { get; set; }
        ushort SpecialEffect { get; }
    }
}
