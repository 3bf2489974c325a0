/*
 * Commander's travel target: a position that changes only through Set, plus a flag with its own
 * setter.
 */
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Common.Gamestate
{
    public interface ICommanderDestination
    {
        bool HasDestination { get; set; }
        Vector2Int Destination { get; }
        void Set(Vector2Int position);
    }
}
