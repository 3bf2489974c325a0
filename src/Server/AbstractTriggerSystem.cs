/*
 * Acts as a composite trigger system that forwards every query to an ordered list of
 * ITriggerSystemEntry objects. CanTrigger reports true as soon as one entry can trigger.
 * TryTrigger calls every entry in insertion order with the same response builder, so each entry
 * appends its own commands. Entries are registered through Add, and subclasses supply the request
 * type.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Server.Gamestate;
using Fennelia.Networking;
using SongsOfConquest.Common.Entities.Adventure;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Server
{
    public abstract class AbstractTriggerSystem : ITriggerSystem
    {
        public abstract ICommandRequest CreateTriggerRequest(int commanderId, Vector2Int position, Vector2Int startingPosition);
        /// <summary>
        /// Insertion order is the order in which entries run in TryTrigger, and so the order in
        /// which their commands reach the response builder.
        /// </summary>
        private List<ITriggerSystemEntry> _entries = new List<ITriggerSystemEntry>();

        public bool CanTrigger(int interactorId, Vector2Int position)
        {
            return _entries.Any(entry => entry.CanTrigger(interactorId, position));
        }

        public void TryTrigger(int interactorId, Vector2Int position, Vector2Int startingPosition, IAbstractCommandResponseBuilder responseBuilder)
        {
            // Every entry is invoked even after an earlier one has produced commands; nothing
            // stops at the first success.
            _entries.ForEach(entry => 
                entry.TryTrigger(interactorId, position, startingPosition, responseBuilder));
        }

        public void Add(ITriggerSystemEntry entry)
        {
            _entries.Add(entry);
        }

        public void Remove(ITriggerSystemEntry entry)
        {
            _entries.Remove(entry);
        }
    }
}
