/*
 * Sends a pause of the configured Duration straight to the given clients as a response, rather
 * than queuing a request, and processes it with ResponseProcessType.All.
 */
using SongsOfConquest.Common.Adventure;
using Fennelia.Networking.Commands;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class PauseTriggerData
    {
        public float Duration = 1.0f;

        public void Trigger(TriggeredCommandsContainer commandsContainer, int[] clients)
        {
            var response = new PauseCommand.Response()
            {
                Duration = Duration,
            };

            commandsContainer.QueueResponse(response, ResponseProcessType.All, clients);
        }
    }
}
