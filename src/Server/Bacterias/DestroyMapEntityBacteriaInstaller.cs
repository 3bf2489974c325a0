/*
 * A Unity asset that holds a destroy condition chosen by a designer and passes it into dependency
 * injection. The same condition goes to the tooltip provider as a constructor argument. It is also
 * bound as a single instance in the sub-container of both the adventure and the battle bacteria
 * factories.
 */
using SongsOfConquest.Common.Bacterias;
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Server.Bacterias {
    [CreateAssetMenu(fileName = "DestroyMapEntity", menuName = "Commanders/Bacterias/Installers/DestroyMapEntity")]
    public class DestroyMapEntityBacteriaInstaller : BacteriaInstaller {

        [Serializable]
        public enum Condition {
            None,
            StepOnto
        }

        /// <summary>
        /// Serialized on the asset; the provider shows a different tooltip text for None and for
        /// StepOnto.
        /// </summary>
        public Condition DestroyCondition;

        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container, BacteriaTypes type) {
            // The extra argument lets Zenject fill the provider's Condition constructor parameter
            // with this asset's value.
            return container.Instantiate<DestroyMapEntityBacteriaTooltipProvider>(new object[] { DestroyCondition });
        }

        public override void InstallAdventure(DiContainer container, BacteriaTypes types) {
            InstallBacteriaFactory<DestroyAdventureMapEntityBacteria>(container, types, subContainer => {
                // Makes the condition resolvable in this factory's sub-container, and the battle
                // factory below gets the same binding.
                subContainer.Bind<Condition>().FromInstance(DestroyCondition).AsSingle();
            });
        }

        public override void InstallBattle(DiContainer container, BacteriaTypes types) {
            InstallBacteriaFactory<DestroyBattleMapEntityBacteria>(container, types, subContainer => {
                subContainer.Bind<Condition>().FromInstance(DestroyCondition).AsSingle();
            });
        }
    }
}
