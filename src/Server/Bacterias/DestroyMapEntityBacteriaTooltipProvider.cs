/*
 * Builds the plain-text tooltip for the destroy bacteria from the condition fixed at construction.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using System;

namespace SongsOfConquest.Server.Bacterias {
    public class DestroyMapEntityBacteriaTooltipProvider : IBacteriaTooltipProvider {
        private DestroyMapEntityBacteriaInstaller.Condition _destroyCondition;

        public DestroyMapEntityBacteriaTooltipProvider(DestroyMapEntityBacteriaInstaller.Condition destroyCondition) {
            _destroyCondition = destroyCondition;
        }

        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation) {
            string text = string.Empty;
            // None shows a localized text with the duration inserted, and StepOnto shows a fixed
            // text. Any other condition throws, so a new enum value needs a case here before its
            // tooltip can be shown.
            switch (_destroyCondition) {
                case DestroyMapEntityBacteriaInstaller.Condition.None:
                    // A temporary BacteriaDuration is built from the given type and length only so
                    // it can be formatted through the localization handler.
                    BacteriaDuration duration = new BacteriaDuration(durationType, durationLength);
                    string sDuration = duration.GetLocalizedDuration(lh);
                    text = lh.GetText("Bacterias/DestroyMapEntityBacteria/None", sDuration);
                    break;
                case DestroyMapEntityBacteriaInstaller.Condition.StepOnto:
                    text = lh.GetText("Bacterias/DestroyMapEntityBacteria/StepOnto");
                    break;
                default:
                    throw new InvalidOperationException($"Tooltip for DestroyMapEntityBacteria needs programming!{_destroyCondition}");
            }

            return new PlainTextDetails {
                Text = text,
            };
        }

        /// <summary>
        /// Returns an empty BacteriaInformation and ignores the lookup and caster.
        /// </summary>
        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null) {
            return new BacteriaInformation();
        }
    }
}
