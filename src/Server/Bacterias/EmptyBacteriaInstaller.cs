/*
 * Installer asset that only overrides tooltip creation, resolving an EmptyBacteriaTooltipProvider
 * through the Zenject container.
 */
using SongsOfConquest.Common.Bacterias;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "Empty", menuName = "Commanders/Bacterias/Installers/Empty")]
    public class EmptyBacteriaInstaller : BacteriaInstaller
    {
        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type)
        {
            return container.Instantiate<EmptyBacteriaTooltipProvider>();
        }
    }
}
