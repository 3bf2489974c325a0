/*
 * Keeps a collection of trigger entries through Add and Remove. It offers the same check and
 * trigger calls as an entry, keyed by interactor and position.
 */
using Fennelia.Networking;
using UnityEngine;

namespace SongsOfConquest.Server
{
    public interface ITriggerSystem
    {
        bool CanTrigger(int interactorId, Vector2Int position);

        /// <summary>
        /// Also builds a trigger command request for a commander from a position and a starting
        /// position.
        /// </summary>
        ICommandRequest CreateTriggerRequest(
            int commanderId,
            Vector2Int position,
            Vector2Int startingPosition);

        void TryTrigger(
            int interactorId,
            Vector2Int position,
            Vector2Int startingPosition,
            IAbstractCommandResponseBuilder responseBuilder);

        void Add(ITriggerSystemEntry entry);
        void Remove(ITriggerSystemEntry entry);
    }
}
