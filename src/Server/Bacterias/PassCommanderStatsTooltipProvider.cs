/*
 * Builds the tooltip for the commander stat pass: the title comes from the bacteria type's
 * localization name key, and the description is a fixed localized text.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Server.Bacterias {
    public class PassCommanderStatsTooltipProvider : IBacteriaTooltipProvider {
        /// <summary>
        /// The header depends on the type passed in, so different bacteria types that share this
        /// provider get different titles but the same description.
        /// </summary>
        public TooltipDescription GetTooltip(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type) {
            return new TooltipDescription(BacteriaReferenceUtility.GetLocalizationNameKey(type).Localize(lh), "Bacterias/PassCommanderStats/Description".Localize(lh));
        }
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
