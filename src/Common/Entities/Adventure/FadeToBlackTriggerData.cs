/*
 * Queues one fade request built from the configured direction, duration and camera focus point,
 * tagged with the team id passed in. The defaults give a fade-in with a duration of 1.5.
 */
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class FadeToBlackTriggerData
    {
        public FadeDirection Direction = FadeDirection.FadeIn;
        public float Duration = 1.5f;
        public CameraFocusPointIdentifier Camera;

        public void Trigger(TriggeredCommandsContainer commandsContainer, int teamId)
        {
            var request = new FadeToBlackCommand.Request()
            {
                Direction = Direction,
                Duration = Duration,
                CameraIdentifier = Camera.reference,
                TeamId = teamId
            };
            
            commandsContainer.QueueRequest(request);
        }
    }
}
