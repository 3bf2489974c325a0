/*
 * Produces a fixed localized title and description for the troop size bacteria.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Server.Bacterias {
    public class IncreaseTroopSizeBacteriaTooltipProvider : IBacteriaTooltipProvider {
        private TooltipDescription GetTooltip(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type) {
            return new TooltipDescription("Bacterias/IncreaseTroopSize".Localize(lh), "Bacterias/IncreaseTroopSize/Description".Localize(lh));
        }
        /// <summary>
        /// The duration, type and caster arguments do not change the result; every call returns the
        /// same two localized strings as title and text.
        /// </summary>
        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation) {
            TooltipDescription tooltip = GetTooltip(lh, bacteriaLookup, type);
            return new PlainTextDetails {
                Title = tooltip.Header,
                Text = tooltip.Text
            };
        }

        /// <summary>
        /// Returns an empty BacteriaInformation whatever the arguments.
        /// </summary>
        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null) {
            return new BacteriaInformation();
        }
    }
}
