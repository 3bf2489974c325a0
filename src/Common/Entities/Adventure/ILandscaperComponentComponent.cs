/*
 * Stamp component variant that additionally exposes a string identifier.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ILandscaperComponentComponent : IStampComponent, IDisposable
    {
        string Identifier { get; }
    }
}
