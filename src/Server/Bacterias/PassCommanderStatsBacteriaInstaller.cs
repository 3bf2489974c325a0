/*
 * Registers the commander stat pass bacteria with separate adventure and battle classes and no
 * extra bindings, together with its tooltip provider.
 */
using SongsOfConquest.Common.Bacterias;
using Zenject;

namespace SongsOfConquest.Server.Bacterias {
    [UnityEngine.CreateAssetMenu(fileName = "PassCommanderStatsBacteria", menuName = "Commanders/Bacterias/Installers/Commanders/PassCommanderStatsBacteria")]
    public class PassCommanderStatsBacteriaInstaller : BacteriaInstaller {

        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type) {
            return container.Instantiate<PassCommanderStatsTooltipProvider>();
        }

        /// <summary>
        /// Each mode uses its own class because ids, team ids and round numbers come from different
        /// facades.
        /// </summary>
        public override void InstallAdventure(DiContainer container, BacteriaTypes types) {
            InstallBacteriaFactory<AdventurePassCommanderStatsBacteria>(container, types);
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types) {
            InstallBacteriaFactory<BattlePassCommanderStatsBacteria>(container, types);
        }
    }
}
