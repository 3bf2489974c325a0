/*
 * Holds three designer-filled arrays of build-site definitions in a Zenject scriptable-object
 * installer asset, and maps a settlement size index to one of those arrays.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Entities.Adventure
{
    [CreateAssetMenu(fileName = "GlobalBuildSiteLocations", menuName = "Installers/GlobalBuildSiteLocations")]
    public class GlobalBuildSiteLocations : ScriptableObjectInstaller<GlobalBuildSiteLocations>
    {
        public BuildSiteDefinition[] SmallSettlementDefinitions;
        public BuildSiteDefinition[] LargeSettlementDefinitions;
        public BuildSiteDefinition[] TownDefinitions;

        public override void InstallBindings()
        {
        }

        /// <summary>
        /// Size 0 gives the small-settlement array, 1 the large one and 2 the town one. Any other
        /// value, such as -1 or 3, logs a message and returns null, so callers must handle a null
        /// result.
        /// </summary>
        public BuildSiteDefinition[] GetSettlementData(int settlementSize)
        {
            switch (settlementSize)
            {
                case 0:
                    return SmallSettlementDefinitions;
                case 1:
                    return LargeSettlementDefinitions;
                case 2:
                    return TownDefinitions;
                default:
                    Debug.Log("No valid size for this value in GlobalBuildSiteLocations");
                    return null;
            }
        }
    }
}
