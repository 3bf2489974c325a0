/*
 * Sends the configured changes for one stop sign in a single SyncStopSignCommand request.
 */
using SongsOfConquest.Common.Adventure;
using System;
using System.Collections.Generic;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class StopSignTriggerData
    {
        public const string None = "no-stop-sign";

        public StopSignIdentifier Identifier;

        public List<StopSignChange> Changes = new List<StopSignChange>();

        public void Trigger(TriggeredCommandsContainer commandsContainer)
        {
            // An empty or "no-stop-sign" identifier, or a null or empty change list, queues
            // nothing.
            if(string.IsNullOrEmpty(Identifier.Value)|| Identifier.Value == None || Changes == null || Changes.Count == 0)
            {
                return;
            }

            // One request carries every change for the identifier.
            commandsContainer.QueueRequest(new SyncStopSignCommand.Request{ identifier = Identifier.Value, changes = Changes });
        }
    }
}
