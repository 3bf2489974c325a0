/*
 * Tooltip provider for bacteria without effects or modifiers. The details contain only a localized
 * description key, and the information is a default BacteriaInformation.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Server.Bacterias
{
    public class EmptyBacteriaTooltipProvider : IBacteriaTooltipProvider
    {
        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
        {
            // The reference is built only so BacteriaReferenceUtility can derive the description
            // key from the type, duration and caster information.
            var reference = new BacteriaReference(-1, type, new BacteriaDuration(durationType, durationLength), casterInformation, -1, SpellTargetType.Empty);
            
            return new PlainTextDetails()
            {
                TextKey = BacteriaReferenceUtility.GetLocalizationNameKeyDescription(reference)
            };
        }

        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
        {
            // No modifiers, custom effect or aura are reported, whatever caster information is
            // given.
            return new BacteriaInformation();
        }
    }
}
