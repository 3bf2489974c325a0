/*
 * Queues a portal request for the triggering commander according to Type. Only Town is handled,
 * which queues a CommanderTownPortalCommand request with the commander's id.
 */
using System;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class PortalTriggerData
    {
        public PortalTriggerType Type = PortalTriggerType.Town;

        public void Trigger(TriggeredCommandsContainer commandsContainer, ICommanderState commander)
        {
            switch (Type)
            {
                case PortalTriggerType.Town:
                    commandsContainer.QueueRequest(new CommanderTownPortalCommand.Request(commander.Id));
                    break;
                default:
                    // Any other Type throws NotImplementedException rather than doing nothing.
                    throw new System.NotImplementedException($"Missing implementation for {Type}");
            }
        }
    }
}
