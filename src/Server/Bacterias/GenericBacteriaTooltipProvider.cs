/*
 * Builds tooltip data for a generic bacteria from the same configuration its installer binds at
 * runtime. Both methods swap the configured custom effect value for the value scaled to the
 * caster. Each call gets its own copy of the modifier list. GetDetails also gives display keys and
 * duration, and for Aura effects it nests the details of the bacteria the aura adds, fetched
 * through the bacteria lookup.
 */
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Spells;
using SongsOfConquest.Server.Bacterias.Utilities;

namespace SongsOfConquest.Server.Bacterias
{
    public class GenericBacteriaTooltipProvider : IBacteriaTooltipProvider
    {
        private List<BacteriaModifierData> _modifierData;
        private GenericBacteriaCustomEffectData _customEffectData;
        private BacteriaAuraSettings _auraSettings;
        private IFactionLookup _factionLookup;

        public GenericBacteriaTooltipProvider(List<BacteriaModifierData> modifierData, 
            GenericBacteriaCustomEffectData customEffectData, BacteriaAuraSettings auraSettings, IFactionLookup factionLookup)
        {
            _modifierData = modifierData;
            _customEffectData = customEffectData;
            _auraSettings = auraSettings;
            _factionLookup = factionLookup;
        }

        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
        {
            // The reference exists only to derive the name and description localization keys.
            var reference = new BacteriaReference(-1, type, new BacteriaDuration(durationType, durationLength), casterInformation, -1, SpellTargetType.Empty);

            var customEffectData = _customEffectData;
            // Shows the value the caster would actually apply, using the same scaling the battle
            // bacteria uses when executing.
            customEffectData.CustomEffectValue = _customEffectData.GetScaledCustomEffectValue(casterInformation);
            
            BacteriaAuraDetails auraDetails = null;
            // Aura details are filled only for Aura effects and otherwise stay null. The nested
            // bacteria's details are resolved through the lookup with the same caster information.
            if (_customEffectData.CustomEffect == GenericBacteriaCustomEffect.Aura)
            {
                auraDetails = new BacteriaAuraDetails()
                {
                    AuraSettings = _auraSettings,
                    BacteriaToAddDetails = bacteriaLookup.GetDetails(_auraSettings.BacteriaToAdd.BacteriaType, _auraSettings.BacteriaToAdd.DurationType,
                        _auraSettings.BacteriaToAdd.DurationLength, casterInformation)
                };
            }
            
            return new BacteriaDetails
            {
                Type = type,
                NameKey = BacteriaReferenceUtility.GetLocalizationNameKey(reference),
                DescriptionKey = BacteriaReferenceUtility.GetLocalizationNameKeyDescription(reference),
                HasModifiers = true,
                Duration = new BacteriaDuration(durationType, durationLength),
                Modifiers = new List<BacteriaModifierData>(_modifierData),
                CasterInformation = casterInformation,
                CustomEffectData = customEffectData,
                AuraDetails = auraDetails,
                FactionLookup = _factionLookup
            };
        }

        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
        {
            //change custom effect value here based on caster information (scaling level and spell)
            var customEffectData = _customEffectData;
            // With no caster information, the unscaled configured value is reported.
            if (casterInformation != null)
            {
                customEffectData.CustomEffectValue = _customEffectData.GetScaledCustomEffectValue((BacteriaCasterInformation)casterInformation);
            }
            
            var modifierData = new List<BacteriaModifierData>(_modifierData);
            return new BacteriaInformation
            {
                ModifierData = modifierData,
                CustomEffectData = customEffectData,
                AuraSettings = _auraSettings
            };
        }
    }
}
