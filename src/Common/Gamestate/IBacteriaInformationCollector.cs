/*
 * Collects information about bacteria modifiers: it checks whether a modifier qualifies, collects
 * apply and remove information with boolean results, and calculates a troop size.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate.Unit;

namespace SongsOfConquest.Common.Gamestate 
{
    public interface IBacteriaInformationCollector
    {
        bool CanCollectInformation(IBacteriaModifier modifier);
        bool CollectApplyInformation(IBacteriaModifier modifier);
        bool CollectRemoveInformation(IBacteriaModifier modifier);
        int GetCalculatedTroopSize(IUnitDefinition unitDefinition, TroopReference reference);
    }
}
