/*
 * Pairs a trigger id string with an interactor id in a serializable record whose public fields
 * stay writable after construction.
 */
using System;

namespace SongsOfConquest.Common.Ai
{
    [Serializable]
    public class AiTriggerEntry
    {
        public string TriggerId;
        public int InteractorId;

        public AiTriggerEntry(string triggerId, int interactorId)
        {
            TriggerId = triggerId;
            InteractorId = interactorId;
        }
    }
}
