/*
 * Queues one request that sets the magic gate of Color to Status; both enum fields are copied as
 * they stand, with no checks.
 */
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class MagicGateTriggerData
    {
        public MagicGateColor Color;
        public MagicGateStatus Status;

        public void Trigger(TriggeredCommandsContainer commandsContainer)
        {
            var request = new SetMagicGateStatusCommand.Request
            {
                color = Color,
                status = Status,
            };

            commandsContainer.QueueRequest(request);
        }
    }
}
