/*
 * A Unity asset that installs the troop size bacteria for the adventure map only. It binds the
 * chosen trigger event so the bacteria's constructor receives it.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Bacterias {
    [CreateAssetMenu(fileName = "IncreaseTroopSizeBacteria", menuName = "Commanders/Bacterias/Installers/Commanders/IncreaseTroopSizeBacteria")]
    public class IncreaseTroopSizeBacteriaInstaller : BacteriaInstaller {

        [Tooltip("Size is increased each chapter. At minimum 1 unit will be increased")]
        [SerializeField]
        private BacteriaAdventureEventType _increaseEvent;

        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type) {
            return container.Instantiate<IncreaseTroopSizeBacteriaTooltipProvider>();
        }

        public override void InstallAdventure(DiContainer container, BacteriaTypes types) {
            InstallBacteriaFactory<IncreaseTroopSizeBacteria>(container, types, subContainer => {
                // Bound as a single instance in the factory's sub-container, which is where the
                // bacteria's BacteriaAdventureEventType constructor parameter is resolved from.
                subContainer.Bind<BacteriaAdventureEventType>().FromInstance(_increaseEvent).AsSingle();
            });
        }

        /// <summary>
        /// Installs nothing, so this bacteria type has no battle factory.
        /// </summary>
        public override void InstallBattle(DiContainer container, BacteriaTypes types) {
            // Currently not available in battle
        }
    }
}
