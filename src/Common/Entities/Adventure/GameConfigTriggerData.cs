/*
 * Queues a request to set the game-config entry at Path to Value; both strings are passed through
 * as they stand and nothing is checked here.
 */
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class GameConfigTriggerData
    {
        public string Path;
        public string Value;

        public void Trigger(TriggeredCommandsContainer commandsContainer)
        {
            var request = new UpdateGameConfigCommand.Request
            {
                Path = Path,
                Value = Value
            };

            commandsContainer.QueueRequest(request);
        }
    }
}
