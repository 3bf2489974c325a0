/*
 * Bulk bacteria configuration. It returns dictionaries keyed by BacteriaTypes for effects,
 * modifier effects, notifications and show-on-self flags. It also installs into a Zenject
 * container for adventure or battle and builds a tooltip provider per type.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.View.VisualDefinitions;
using Zenject;

namespace SongsOfConquest.Common.Bacterias
{
    public interface IBacteriaManifest
    {
        Dictionary<BacteriaTypes, ISpecialEffectEntry> GetAllEffectEntries();
        Dictionary<BacteriaTypes, ISpecialEffectEntry> GetAllModifierEffectEntries();
        Dictionary<BacteriaTypes, BacteriaNotificationType> GetAllNotifications();
        Dictionary<BacteriaTypes, bool> GetAllShowBuffOnSelfSettings();

        /// <summary>
        /// Unlike IBacteriaInstaller's methods, these take only the container and no BacteriaTypes.
        /// </summary>
        void InstallAdventure(DiContainer container);
        void InstallBattle(DiContainer container);

        Dictionary<BacteriaTypes, IBacteriaTooltipProvider> CreateAllTooltipProviders(DiContainer container);
    }
}
