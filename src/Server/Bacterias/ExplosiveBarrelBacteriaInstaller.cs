/*
 * Registers the explosive barrel bacteria for battle only: a plain factory with no extra bindings,
 * plus a tooltip provider built by the container.
 */
using SongsOfConquest.Common.Bacterias;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "ExplosiveBarrelBacteria",
        menuName = "Commanders/Bacterias/Installers/Troops/ExplosiveBarrelBacteria")]
    public class ExplosiveBarrelBacteriaInstaller : BacteriaInstaller
    {
        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container,
            BacteriaTypes type)
        {
            // The provider takes no settings, so no extra constructor arguments are passed.
            return container.Instantiate<ExplosiveBarrelBacteriaTooltipProvider>();
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            // Unlike the income and apply-on-troops installers, nothing is passed to the
            // sub-container, since the bacteria needs only the battle facade.
            InstallBacteriaFactory<ExplosiveBarrelBacteria>(container, types);
        }
    }
}
