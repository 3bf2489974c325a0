/*
 * Teleport component that reports where it leads. TryGetTargets answers for an asking team, while
 * TryGetTargetPosition answers for anyone. Target positions can come from an
 * ITeleportComponentProvider attached through SetProvider, and OnTeleporterUsed reports a tile
 * position.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface ITeleportComponent : IMapEntityComponent
    {
        string Identifier { get; }

        TeleportComponentType TeleportType { get; }

        /// <summary>
        /// Unlike TryGetTargetPosition, this takes the asking team's id, so results can differ from
        /// team to team.
        /// </summary>
        bool TryGetTargets(out TeleportInteractionResult[] results, int askingTeamId);

        void SetProvider(ITeleportComponentProvider provider);
        public Action<Vector2Int> OnTeleporterUsed { get; set; }

        /// <summary>
        /// The first tile this teleporter leads to, whoever asks; false when it leads nowhere.
        /// </summary>
        bool TryGetTargetPosition(out Vector2Int position);
    }

    public interface ITeleportComponentProvider
    {
        Vector2Int[] GetTargetPositions(int teamId);
    }

    [Serializable]
    public struct TeleportReference
    {
        public string name;
    }
    public enum TeleportComponentType
    {
        /// <summary>
        /// Invalid is -1, so a zero-initialised TeleportComponentType field reads as Target, not
        /// Invalid.
        /// </summary>
        Invalid = -1,
        Target = 0,
        Location = 1,
    }

    public enum TeleportSource
    {
        Unknown = 0,
        Teleport = 1,
        Beacon = 2,
        GatherWielders = 3,
        Console = 4,
        Trigger = 5,
        TownPortalBuilding = 6,
        TownPortalScroll = 7,
        /// <summary>
        /// Everyone is an alias of Unknown, both 0, so code cannot tell them apart by value and a
        /// switch can list only one of them.
        /// </summary>
        Everyone = Unknown,
    }
}
