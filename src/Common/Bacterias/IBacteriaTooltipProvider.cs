/*
 * Builds tooltip details and summary information for one bacteria type. The lookup and the
 * localization handler are passed in on each call.
 */
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Common.Bacterias
{
    public interface IBacteriaTooltipProvider
    {
        IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type,
            BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation);

        /// <summary>
        /// The caster information is optional and may be null, whereas GetDetails requires one.
        /// </summary>
        BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null);
    }
}
