/*
 * Map entity component producing a per-team stamp command request and a set of cartography value
 * updates.
 */
using System;
using Fennelia.Cartography;
using Fennelia.Networking;
using UnityEngine;

namespace SongsOfConquest.Common.Entities
{
    public interface IStampComponent : IMapEntityComponent, IDisposable
    {
        ICommandRequest GetStampRequest(int teamId);

        CartographyValueUpdate[] GetValueUpdates();
    }
}
