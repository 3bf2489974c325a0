/*
 * Carries the data for a commander gaining experience: the commander, the previous and gained XP,
 * levels and skill points gained, and the source.
 */
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Client.Logging.EventPayloads
{
    public class CommanderGainedXpPayload
    {
        public ICommanderState Commander;
        public int PreviousXp;
        public int XpGained;
        public int LevelsGained;
        public int SkillPointsGained;
        public XpSource Source;
    }
}
