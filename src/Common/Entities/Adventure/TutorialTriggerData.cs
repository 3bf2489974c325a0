/*
 * When triggered, queues a ShowTutorialCommand request with the configured Type and Forced flag
 * for the team id passed in by the caller.
 */
using SongsOfConquest.Common.Adventure;
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class TutorialTriggerData
    {
        public TutorialType Type;
        public Boolean Forced;

        public void Trigger(TriggeredCommandsContainer commandsContainer, Int32 teamId)
        {
            commandsContainer.QueueRequest(new ShowTutorialCommand.Request
            {
                TeamId = teamId,
                Type = Type,
                Forced = Forced
            });
        }
    }
}
