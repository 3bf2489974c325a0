/*
 * Queues a spawn request for the hostile named by Reference, sending its name as the identifier.
 * The "NoReference" name stops it and queues nothing.
 */
using System;
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class SpawnHostileTriggerData
    {
        public HostileReference Reference;

        public void Trigger(TriggeredCommandsContainer commandsContainer)
        {
            if (Reference.name == "NoReference")
            {
                return;
            }

            var request = new SpawnHostileCommand.Request()
            {
                Identifier = Reference.name
            };

            commandsContainer.QueueRequest(request);
        }
    }
}
