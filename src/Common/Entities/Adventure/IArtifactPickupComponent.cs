/*
 * Map entity component that yields a reference to the artifact it holds.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IArtifactPickupComponent : IMapEntityComponent, IDisposable
    {
        ArtifactReference GetReferenceForArtifact();
    }
}
