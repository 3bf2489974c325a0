/*
 * Installs one bacteria type. It binds into a Zenject DiContainer for adventure or battle, creates
 * that type's tooltip provider and gives its special-effect entry. It is also an
 * IManifestableObject.
 */
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common.Utilities;
using Zenject;

namespace SongsOfConquest.Common.Bacterias
{
    public interface IBacteriaInstaller : IManifestableObject
    {
        IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type);

        ISpecialEffectEntry GetSpecialEffectEntry();
        void InstallAdventure(DiContainer container, BacteriaTypes type);
        void InstallBattle(DiContainer container, BacteriaTypes type);
    }
}
