/*
 * Registers the income bacteria for the adventure only. The income definition and source type set
 * on this asset are bound into the factory's sub-container, and the same definition is passed to
 * the tooltip provider, so the tooltip shows the income that the bacteria registers.
 */
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Economy;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "IncomeBacteria",
        menuName = "Commanders/Bacterias/Installers/Income")]
    public class IncomeBacteriaInstaller : BacteriaInstaller
    {
        /// <summary>
        /// Shared by every IncomeBacteria built from this asset; each bacteria registers a copy of
        /// it.
        /// </summary>
        public IncomeDefinition Income;

        /// <summary>
        /// Artifacts is the default source type when none is chosen on the asset.
        /// </summary>
        public IncomeSourceType IncomeSourceType = IncomeSourceType.Artifacts;

        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            // The definition is passed positionally; IFactionLookup is resolved from the
            // container.
            return container.Instantiate<IncomeBacteriaTooltipProvider>(new object[]
            {
                Income
            });
        }

        public override void InstallAdventure(DiContainer container, BacteriaTypes types)
        {
            // No battle install is overridden here, so the factory exists only in adventure
            // containers.
            InstallBacteriaFactory<IncomeBacteria>(container, types,
                subContainer =>
                {
                    subContainer.Bind<IncomeDefinition>().FromInstance(Income).AsSingle();
                    subContainer.Bind<IncomeSourceType>().FromInstance(IncomeSourceType).AsSingle();
                });
        }
    }
}
