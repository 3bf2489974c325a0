/*
 * Unity asset that configures the attackable-enemies bacteria: which bacteria is added per target
 * and whether melee and ranged targets count. InstallBattle binds this settings instance into a
 * sub-container for the bacteria factory, and CreateTooltipProvider hands the same instance to a
 * nested provider, so battle behavior and tooltip read one configuration. The provider builds the
 * tooltip text and reports that the bacteria adds another bacteria on use.
 */
using System;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;
using BacteriaInstaller = SongsOfConquest.Common.Bacterias.BacteriaInstaller;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "AttackableEnemiesBacteria", menuName = "Commanders/Bacterias/Installers/Troops/AttackableEnemiesBacteria")]
    public class AttackableEnemiesBacteriaInstaller : BacteriaInstaller
    {
        // =====================================================================
        // Miscellaneous
        // =====================================================================
        [Serializable]
        public class Settings
        {
            /// <summary>
            /// Bacteria type counted and added once per attackable enemy.
            /// </summary>
            public BacteriaTypes BacteriaToAddPerTarget;
            /// <summary>
            /// Whether enemies the troop can attack and reach in melee count as targets.
            /// </summary>
            public bool IncludeMeleeTargets;
            /// <summary>
            /// Whether enemies the troop can attack and reach at range count as targets.
            /// </summary>
            public bool IncludeRangedTargets;
        }

        // =====================================================================
        // Serialized Members
        // =====================================================================
        [SerializeField] internal Settings _settings;

        // =====================================================================
        // Public Methods
        // =====================================================================
        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            // Settings go in as an extra constructor argument so the provider receives this
            // asset's instance.
            return container.Instantiate<AttackableEnemiesBacteriaTooltipProvider>(new object[] { _settings });
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            // Settings are bound as a singleton in the factory's sub-container, which is how the
            // bacteria constructor receives them.
            InstallBacteriaFactory<AttackableEnemiesBacteria>(container, types, subContainer => { subContainer.Bind<Settings>().FromInstance(_settings).AsSingle(); });
        }

        // =====================================================================
        // Public Types
        // =====================================================================
        public class AttackableEnemiesBacteriaTooltipProvider : IBacteriaTooltipProvider
        {
            // =====================================================================
            // Members
            // =====================================================================
            private Settings _settings;

            // =====================================================================
            // Constructor & Destructor
            // =====================================================================
            public AttackableEnemiesBacteriaTooltipProvider(Settings settings)
            {
                // A null settings object would break every tooltip and information call, so it is
                // rejected at construction.
                if (settings == null)
                {
                    throw new ArgumentNullException(nameof(settings));
                }
                _settings = settings;
            }

            // =====================================================================
            // Private Methods
            // =====================================================================
            private TooltipDescription GetTooltip(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaCasterInformation casterInformation)
            {
                var bacteriaNameKey = BacteriaReferenceUtility.GetLocalizationNameKey(type);
                string desc;
                // A type-specific description key wins when localization has it; otherwise a
                // generic description is followed by the details of the per-target bacteria for
                // the entire battle with the given caster information.
                if (lh.HasKey(bacteriaNameKey + "/Description"))
                {
                    desc = lh.GetText(bacteriaNameKey + "/Description");
                }
                else
                {
                    desc = "Bacterias/AttackableEnemiesBacteria/Description".Localize(lh) + "\n" + DetailUtilities.GetBacteriaDescription(bacteriaLookup.GetDetails(_settings.BacteriaToAddPerTarget, BacteriaDurationType.EntireBattle, 0, casterInformation), lh, false);
                }

                // Trailing line breaks are trimmed so the text ends cleanly even when the appended
                // details end with a newline.
                return new TooltipDescription(bacteriaNameKey.Localize(lh), desc.TrimEnd('\r', '\n'));
            }

            // =====================================================================
            // Public Methods
            // =====================================================================
            public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
            {
                // The duration arguments are not used; the tooltip always describes the added
                // bacteria as lasting the entire battle.
                var tooltip = GetTooltip(lh, bacteriaLookup, type, casterInformation);
                return new PlainTextDetails()
                {
                    Title  = tooltip.Header,
                    Text = tooltip.Text
                };
            }
            public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
            {
                // Describes the per-target bacteria with an entire-battle duration of length 0,
                // the same duration the battle bacteria uses when it adds one.
                var bacteria = new SerializableBacteriaDef()
                {
                    BacteriaType = _settings.BacteriaToAddPerTarget,
                };
                bacteria.SetDuration(new BacteriaDuration(BacteriaDurationType.EntireBattle, 0));
                var result = new BacteriaInformation()
                {
                    AddsBacteriaOnUse = true,
                    AddedBacteriaOnUse = bacteria,
                };
                return result;
            }
        }
    }
}
