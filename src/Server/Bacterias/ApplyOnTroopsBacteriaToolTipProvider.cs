/*
 * Builds the tooltip text for the apply-on-troops bacteria from its configured Settings. Short
 * mode joins the localized names of the configured bacterias and wraps them in one of two
 * localized sentences, depending on whether filters exist. Full mode asks the bacteria lookup for
 * each configured bacteria's details and stacks their descriptions one per line. The bacteria's
 * own localized name becomes the title in both modes.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;

namespace SongsOfConquest.Server.Bacterias
{
    public class ApplyOnTroopsBacteriaTooltipProvider : IBacteriaTooltipProvider
    {
        private ApplyOnTroopsBacteriaInstaller.Settings _settings;
        private IFactionLookup _factionLookup;

        public ApplyOnTroopsBacteriaTooltipProvider(ApplyOnTroopsBacteriaInstaller.Settings settings, IFactionLookup factionLookup)
        {
            _settings = settings;
            _factionLookup = factionLookup;
        }

        public IDetails GetDetails(ILocalizationHandler lh,
            IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType,
            int durationLength, BacteriaCasterInformation casterInformation)
        {
            string bacteriaDescription = string.Empty;
            string effectDescription = string.Empty;

            // The durationType, durationLength and casterInformation parameters are used only in
            // full mode, where they are forwarded per bacteria.
            if (!_settings.ShowFullEffectsInTooltip)
            {
                for (int index = 0; index < _settings.Bacterias.Count; index++)
                {
                    SerializableBacteriaDef bacteriaRef = _settings.Bacterias[index];
                    // Names are concatenated in list order; an empty Bacterias list leaves the
                    // description empty.
                    bacteriaDescription += lh.GetText(bacteriaRef.BacteriaType.GetLocalizationNameKey());

                    // The separator is skipped after the last entry: for [A, B, C], indexes 0 and
                    // 1 append ", " and index 2 does not, giving "A, B, C".
                    if (index < _settings.Bacterias.Count - 1)
                    {
                        bacteriaDescription += ", ";
                    }
                }

                // A null and an empty filter list are treated alike and both use the
                // without-filters text.
                if (_settings.Filters != null && _settings.Filters.Count > 0)
                {
                    // The localized filter text is inserted before the bacteria names, using the
                    // TroopDamage modifier type for its wording.
                    effectDescription = lh.GetText("Bacterias/ApplyOnTroops/WithFilters",
                        _settings.Filters.GetLocalizedFilters(lh, _factionLookup,
                            BacteriaModifierType.TroopDamage),
                            bacteriaDescription);
                }
                else
                {
                    effectDescription = lh.GetText("Bacterias/ApplyOnTroops/WithoutFilters",
                        bacteriaDescription);
                }
            }
            else
            {
                // Each configured bacteria uses its own duration and the caster information passed
                // in here.
                for (int index = 0; index < _settings.Bacterias.Count; index++)
                {
                    SerializableBacteriaDef bacteriaRef = _settings.Bacterias[index];
                    // The true flag is forwarded to DetailUtilities unchanged for every entry.
                    effectDescription += DetailUtilities.GetBacteriaDescription(bacteriaLookup.GetDetails(
                        bacteriaRef.BacteriaType, bacteriaRef.DurationType, bacteriaRef.DurationLength, casterInformation), lh, true);

                    if (index < _settings.Bacterias.Count - 1)
                    {
                        // A newline is added only between entries, so two bacterias yield
                        // "desc1\ndesc2" with no trailing break.
                        effectDescription += "\n";
                    }
                }
            }

            // The title comes from the tooltip's own bacteria type, not from any of the configured
            // ones.
            return new PlainTextDetails()
            {
                Title = lh.GetText(type.GetLocalizationNameKey()),
                Text = effectDescription,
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
