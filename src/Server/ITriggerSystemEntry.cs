/*
 * One trigger: it reports whether an interactor at a position can fire it, and tries to fire it,
 * given a starting position and a response builder.
 */
using Fennelia.Networking;
using UnityEngine;

namespace SongsOfConquest.Server
{
    public interface ITriggerSystemEntry
    {
        bool CanTrigger(int interactorId, Vector2Int position);

        void TryTrigger(
            int interactorId,
            Vector2Int position,
            Vector2Int startingPosition,
            IAbstractCommandResponseBuilder responseBuilder);
    }
}
