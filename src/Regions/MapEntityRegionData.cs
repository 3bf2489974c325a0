/*
 * Region payloads. MapEntityRegionData pairs a map entity with whether it is destroyed after
 * interaction, and OnRegionPreDeletePayload carries the id of a region for the pre-delete
 * callback.
 */
using UnityEngine;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using Unity.Collections;
using SongsOfConquest.Utilities;

#nullable enable
namespace SongsOfConquest.Regions
{
    public struct MapEntityRegionData
    {
        public IMapEntity Entity;
        public bool DestroysAfterInteraction;
    }

    public struct OnRegionPreDeletePayload
    {
        public int RegionId;
    }
}
