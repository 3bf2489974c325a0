/*
 * Map entity component exposing a settable audio key and a callback for key changes.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IAmbientAudioComponent : IMapEntityComponent, IDisposable
    {
        Action OnAudioKeyChanged { get; set; }

        string AudioKey { get; set; }
    }
}
