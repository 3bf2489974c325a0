/*
 * Map entity component marking an entity as an artifact by exposing its artifact type.
 */
using System;
using Newtonsoft.Json;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IIsArtifactComponent : IMapEntityComponent, IDisposable
    {
        ArtifactTypes Artifact { get; }
    }
}
