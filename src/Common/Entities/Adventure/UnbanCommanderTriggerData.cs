/*
 * Serializable settings naming a team, a commander reference and an unban Type.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [Serializable]
    public class UnbanCommanderTriggerData
    {
        public Int32 TeamId;
        public CommanderReference Commander;
        public UnbanCommanderTriggerDataType Type;
    }
}
