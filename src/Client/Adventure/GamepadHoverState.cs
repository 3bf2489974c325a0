/*
 * Immutable snapshot of one hovered tile with its map entity, commander, reachability flag and fog
 * byte, set only through init accessors.
 */
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public readonly struct GamepadHoverState
    {
        public Vector2Int Tile { get; init; }
        public IMapEntity MapEntity { get; init; }
        public ICommanderState Commander { get; init; }
        public bool DestinationReachable { get; init; }
        public byte FogMode { get; init; }
    }
}
