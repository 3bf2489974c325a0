/*
 * Queues a sound request for SoundKey, with its position and audience set by two flags relative to
 * the triggering commander.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [System.Serializable]
    public class PlaySoundTriggerData
    {
        public string SoundKey;
        public bool PlayOnlyForCurrentTeam;
        public bool PlayGlobally;

        public void Trigger(TriggeredCommandsContainer commandsContainer, ICommanderState commanderState)
        {
            var request = new PlaySoundCommand.Request();
            request.SoundKey = SoundKey;
            // PlayGlobally sends the zero point instead of the commander's position.
            request.Point = PlayGlobally ? int2.zero : commanderState.Position.ToInt2();
            // Uses -1 as the team id when the sound is not limited to the commander's team.
            request.TeamId = PlayOnlyForCurrentTeam ? commanderState.TeamId : -1;

            commandsContainer.QueueRequest(request);
        }
    }
}
