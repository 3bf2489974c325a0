/*
 * Map entity component exposing the artifacts it contains as an integer array.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IArtifactCollectionComponent : IMapEntityComponent, IDisposable
    {
        int[] ContainedArtifacts { get; }
    }
}
