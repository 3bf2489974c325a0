/*
 * Supplies the tooltip for the explosive barrel bacteria: the title and text come from a
 * TooltipDescription that is built from a fixed literal. Duration, caster and lookup data are
 * ignored.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
    public class ExplosiveBarrelBacteriaTooltipProvider : IBacteriaTooltipProvider
    {
        private TooltipDescription GetTooltip(ILocalizationHandler lh, BacteriaTypes type)
        {
            // The localization handler and type are not used, so every barrel tooltip is
            // identical.
            return new TooltipDescription("");
        }

        /// <summary>
        /// The discard-style parameter names mark duration and caster values that this provider
        /// ignores.
        /// </summary>
        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType __, int ___, BacteriaCasterInformation ____)
        {
            TooltipDescription tooltip = GetTooltip(lh, type);

            return new PlainTextDetails()
            {
                Title = tooltip.Header,
                Text = tooltip.Text,
            };
        }

        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup,
            BacteriaCasterInformation? casterInformation = null)
        {
            // No fields are set, so callers receive a default BacteriaInformation.
            return new BacteriaInformation()
            {
            };
        }
    }
}
