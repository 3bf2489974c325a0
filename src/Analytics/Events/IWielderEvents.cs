/*
 * Analytics contract for commanders: purchases and skill gains, each identified by commander
 * reference and birth number, with the game phase and an amount that defaults to 1.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Skills;

namespace Analytics.Events
{
    public interface IWielderEvents
    {
        void Purchase(ICommonAdventureFacade adventureFacade, 
            CommanderReference reference, 
            int birthNumber, 
            GamePhase phase, 
            int amount = 1);
        void GainSkill(ICommonAdventureFacade adventureFacade, 
            CommanderReference reference, 
            int level, 
            int birthNumber, 
            SkillReference skill, 
            GamePhase phase, 
            int amount = 1);
    }
}
