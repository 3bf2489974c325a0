/*
 * Contract for per-type bacteria queries, implemented by BacteriaLookup: visual effect entries,
 * notification style, the buff-icon flag, tooltip details and information, and enum search by name
 * prefix.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Details;

namespace SongsOfConquest.Common.Bacterias
{
    public interface IBacteriaLookup
    {
        Client.View.VisualDefinitions.ISpecialEffectEntry GetSpecialEffect(BacteriaTypes type);
        Client.View.VisualDefinitions.ISpecialEffectEntry GetModifierSpecialEffect(BacteriaTypes type);
        BacteriaNotificationType GetNotificationType(BacteriaTypes type);
        bool ShouldShowBuffNerfOnSelf(BacteriaTypes type);
        IDetails GetDetails(BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation);
        /// <summary>
        /// Caster information may be omitted; BacteriaLookup passes it on to the tooltip provider
        /// unchanged.
        /// </summary>
        BacteriaInformation GetInformation(BacteriaTypes type, BacteriaCasterInformation? casterInformation = null);
        IEnumerable<BacteriaTypes> GetEnumStartingWith(string partOfEnum);
    }
}
