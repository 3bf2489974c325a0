/*
 * Per-type query service for bacteria visuals and tooltips. The constructor pulls every table from
 * the bacteria manifest once, including creating each tooltip provider with the container, so
 * later calls are dictionary reads. For a type with no entry, the visual, notification and
 * buff-icon queries insert a default into their table and return it. Tooltip queries with no
 * provider fall back without storing anything. Tooltip providers receive this lookup back, so they
 * can query other bacteria types while building details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Localization;
using Zenject;

namespace SongsOfConquest.Common.Bacterias
{
    public class BacteriaLookup : IBacteriaLookup
    {
        private Dictionary<BacteriaTypes, IBacteriaTooltipProvider> _tooltipProviders;
        private Dictionary<BacteriaTypes, ISpecialEffectEntry> _specialEffects;
        private Dictionary<BacteriaTypes, ISpecialEffectEntry> _modifierSpecialEffects;
        private Dictionary<BacteriaTypes, BacteriaNotificationType> _notifications;
        private Dictionary<BacteriaTypes, bool> _showBuffOnSelfSettings;
        private ILocalizationHandler _localizationHandler;

        /// <summary>
        /// All three arguments are required; a null one throws ArgumentNullException before any
        /// table is built.
        /// </summary>
        public BacteriaLookup(DiContainer container, ILocalizationHandler localizationHandler, IBacteriaManifest bacteriaManifest)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            if (localizationHandler == null)
            {
                throw new ArgumentNullException(nameof(localizationHandler));
            }
            if (bacteriaManifest == null)
            {
                throw new ArgumentNullException(nameof(bacteriaManifest));
            }
            
            _localizationHandler = localizationHandler;
            // Providers are created here, once per lookup instance, and reused for every
            // GetDetails and GetInformation call.
            _tooltipProviders = bacteriaManifest.CreateAllTooltipProviders(container);
            _specialEffects = bacteriaManifest.GetAllEffectEntries();
            _modifierSpecialEffects = bacteriaManifest.GetAllModifierEffectEntries();
            _modifierSpecialEffects = bacteriaManifest.GetAllModifierEffectEntries();
            _notifications = bacteriaManifest.GetAllNotifications();
            _showBuffOnSelfSettings = bacteriaManifest.GetAllShowBuffOnSelfSettings();
        }

        public ISpecialEffectEntry GetSpecialEffect(BacteriaTypes type)
        {
            // A type missing from the manifest gets a new empty BattleSpecialEffectEntry stored
            // under it, so repeated calls for that type return the same instance.
            if (_specialEffects.ContainsKey(type))
            {
                return _specialEffects[type];
            }
            else
            {
                _specialEffects.Add(type, new BattleSpecialEffectEntry());
                return _specialEffects[type];
            }
        }

        public ISpecialEffectEntry GetModifierSpecialEffect(BacteriaTypes type)
        {
            if (_modifierSpecialEffects.ContainsKey(type))
            {
                return _modifierSpecialEffects[type];
            }
            else
            {
                _modifierSpecialEffects.Add(type, new BattleSpecialEffectEntry());
                return _modifierSpecialEffects[type];
            }
        }

        /// <summary>
        /// Missing types are stored and returned as BacteriaNotificationType.None, the same default
        /// the installer field uses.
        /// </summary>
        public BacteriaNotificationType GetNotificationType(BacteriaTypes type)
        {
            if (_notifications.ContainsKey(type))
            {
                return _notifications[type];
            }
            else
            {
                _notifications.Add(type, BacteriaNotificationType.None);
                return _notifications[type];
            }
        }

        /// <summary>
        /// Missing types default to true, matching the installer field's default, and that default
        /// is stored for later calls.
        /// </summary>
        public bool ShouldShowBuffNerfOnSelf(BacteriaTypes type)
        {
            if (_showBuffOnSelfSettings.ContainsKey(type))
            {
                return _showBuffOnSelfSettings[type];
            }
            else
            {
                _showBuffOnSelfSettings.Add(type, true);
                return _showBuffOnSelfSettings[type];
            }
        }

        public IDetails GetDetails(BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
        {
            // Without a provider the result is an empty PlainTextDetails rather than null, while
            // GetInformation below returns null in the same case.
            if (!_tooltipProviders.ContainsKey(type))
            {
                return new PlainTextDetails();
            }
            else
            {
                return _tooltipProviders[type].GetDetails(_localizationHandler, this, type, durationType, durationLength, casterInformation);
            }
        }

        public BacteriaInformation GetInformation(BacteriaTypes type, BacteriaCasterInformation? casterInformation = null)
        {
            if (!_tooltipProviders.ContainsKey(type))
            {
                return null;
            }
            else
            {
                return _tooltipProviders[type].GetInformation(this, casterInformation);
            }
        }

        /// <summary>
        /// Case-insensitive prefix match over every BacteriaTypes value, in enum order; an empty
        /// string matches all of them. Each call reads the enum values again, unlike the cached
        /// array in BacteriaTypesUtility.
        /// </summary>
        public IEnumerable<BacteriaTypes> GetEnumStartingWith(string partOfEnum)
        {
            return Enum.GetValues(typeof(BacteriaTypes)).Cast<BacteriaTypes>().Where(x => Enum.GetName(typeof(BacteriaTypes), x).StartsWith(partOfEnum, StringComparison.OrdinalIgnoreCase));
        }
    }
}
