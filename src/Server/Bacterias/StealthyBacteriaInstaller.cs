/*
 * Installs the Stealthy bacteria with a configurable list of bacteria definitions and gives it a
 * fixed tooltip. The installer binds its own list instance into the sub-container for
 * StealthyBacteria. The tooltip provider takes no settings and always shows the same Stealthy
 * title and description.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Client.Menu.Tooltip;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "StealthyBacteria", menuName = "Commanders/Bacterias/Installers/Troops/StealthyBacteria")]
    public class StealthyBacteriaInstaller : BacteriaInstaller
    {
        /// <summary>
        /// Starts empty; entries are set on the asset in the inspector.
        /// </summary>
        [SerializeField] internal List<AbstractBacteria.BacteriaDef> _bacteriasToAddAtStart = new List<AbstractBacteria.BacteriaDef>();

        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            return container.Instantiate<StealthyBacteriaTooltipProvider>();
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            InstallBacteriaFactory<StealthyBacteria>(container, types, subContainer =>
            {
                // FromInstance with AsSingle hands this same list object to every resolution in
                // the sub-container.
                subContainer.Bind<List<AbstractBacteria.BacteriaDef>>().FromInstance(_bacteriasToAddAtStart).AsSingle();
            });
        }
    }

    public class StealthyBacteriaTooltipProvider : IBacteriaTooltipProvider
    {
        private TooltipDescription GetTooltip(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type)
        {
            string description = "Bacterias/Stealthy/Description".Localize(lh);

            // Both keys are fixed, so the type and lookup arguments do not change the text.
            return new TooltipDescription("Bacterias/Stealthy".Localize(lh), description.TrimEnd(new char[] {'\r', '\n'}));
        }

        public IDetails GetDetails(ILocalizationHandler lh, IBacteriaLookup bacteriaLookup, BacteriaTypes type, BacteriaDurationType durationType, int durationLength, BacteriaCasterInformation casterInformation)
        {
            var tooltip = GetTooltip(lh, bacteriaLookup, type);
            return new PlainTextDetails
            {
                Title = tooltip.Header,
                Text = tooltip.Text
            };
        }

        public BacteriaInformation GetInformation(IBacteriaLookup bacteriaLookup, BacteriaCasterInformation? casterInformation = null)
        {
            // Declares no added bacteria.
            return new BacteriaInformation();
        }
    }
}
