/*
 * Configures a bacteria that lists other bacterias to put on troops, with optional filters on
 * which troops qualify. The serialized Settings object is handed to the tooltip provider as an
 * explicit constructor argument, and is bound as a singleton in the adventure sub-container. The
 * adventure factory therefore receives the same settings instance that the tooltip reads.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Bacterias;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Server.Bacterias
{
    [CreateAssetMenu(fileName = "ApplyOnTroopsBacteria",
        menuName = "Commanders/Bacterias/Installers/Team/ApplyOnTroopsBacteria")]
    public class ApplyOnTroopsBacteriaInstaller : BacteriaInstaller
    {
        [SerializeField]
        private Settings _settings;

        public override IBacteriaTooltipProvider CreateTooltipProvider(DiContainer container,
            BacteriaTypes type)
        {
            // The settings are passed positionally as an extra argument, so the provider's
            // Settings constructor parameter is filled from this array and not from container
            // bindings.
            return container.Instantiate<ApplyOnTroopsBacteriaTooltipProvider>(new object[] {_settings});
        }

        public override void InstallAdventure(DiContainer container, BacteriaTypes types)
        {
            // The bind runs inside the factory's sub-container, so each created
            // ApplyOnTroopsBacteria resolves this asset's own Settings instead of a global one.
            InstallBacteriaFactory<ApplyOnTroopsBacteria>(container, types,
                subContainer => { subContainer.Bind<Settings>().FromInstance(_settings).AsSingle(); });
        }

        /// <summary>
        /// Nothing is bound for battle, so no ApplyOnTroopsBacteria factory exists in battle
        /// containers.
        /// </summary>
        public override void InstallBattle(DiContainer container, BacteriaTypes types)
        {
            
        }

        [System.Serializable]
        public class Settings
        {
            /// <summary>
            /// Each entry carries a bacteria type with its duration type and length; the tooltip
            /// reads all three.
            /// </summary>
            public List<SerializableBacteriaDef> Bacterias = new List<SerializableBacteriaDef>();

            [Header("Filters")]
            public BacteriaPropagationFilterEvaluation FilterEvaluation = BacteriaPropagationFilterEvaluation.OR;
            public List<BacteriaPropagationFilter> Filters;

            /// <summary>
            /// When true, the tooltip lists each bacteria's full effect text instead of a
            /// comma-joined name list.
            /// </summary>
            public bool ShowFullEffectsInTooltip;
        }
    }
}
