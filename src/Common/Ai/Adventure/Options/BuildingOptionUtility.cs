/*
 * Static helpers for the building options. They classify recruitment building types, zero a
 * resource dictionary, and sum the expected resource rewards in a town's region.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Regions;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public static class BuildingOptionUtility
    {
        /// <summary>
        /// True only for the six small, medium and large recruitment types.
        /// AbstractTroopBuildingOption uses it to gate its considerations and to spot existing
        /// troop buildings.
        /// </summary>
        public static bool IsTroopBuildingType(ConvertTownBuildingType buildingType)
        {
            switch (buildingType)
            {
                case ConvertTownBuildingType.SmallRecruitment1:
                case ConvertTownBuildingType.SmallRecruitment2:
                case ConvertTownBuildingType.MediumRecruitment1:
                case ConvertTownBuildingType.MediumRecruitment2:
                case ConvertTownBuildingType.MediumRecruitment3:
                case ConvertTownBuildingType.LargeRecruitment1:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The indexer adds any of the six keys that are missing and sets each to zero. Keys for
        /// other types are left as they are.
        /// </summary>
        public static void ClearResources(ref Dictionary<ResourceType, int> resources)
        {
            resources[ResourceType.Gold] = 0;
            resources[ResourceType.Wood] = 0;
            resources[ResourceType.Stone] = 0;
            resources[ResourceType.AncientAmber] = 0;
            resources[ResourceType.Glimmerweave] = 0;
            resources[ResourceType.CelestialOre] = 0;
        }

        /// <summary>
        /// Sums the average reward of a given resource type over adventure entities in the region
        /// of townOrSettlement. Only rewards that input.IsSafe judges safe for the commander count.
        /// </summary>
        public static int CalculateResourceAmountInRegion(IMapEntity townOrSettlement, ICommanderState commander, ResourceType resourceType, AdventureDecisionInput input)
        {
            MapEntityRegionDecisionInput.Data data = input.MapEntityRegion.Get(townOrSettlement);

            // A town or settlement with no found region contributes 0.
            if (!data.FoundRegion)
                return 0;

            var amount = 0;

            foreach (KeyValuePair<int, MapEntityRegionData> keyValuePair in data.Region.Data.Entities)
            {
                if (keyValuePair.Value.Entity.Category != MapEntityCategory.Adventure
                    || !keyValuePair.Value.Entity.TryGetComponent<IRewardOnInteractComponent>(out IRewardOnInteractComponent rewardOnInteractComponent))
                {
                    continue;
                }

                foreach (RuntimeRewardData rewardData in rewardOnInteractComponent.Reward.RewardDataList)
                {
                    if (rewardData.RewardType != RuntimeRewardType.Resource
                        || rewardData.ResourceReward.Type != resourceType)
                    {
                        continue;
                    }

                    // With a null commander every reward is skipped, so the result is 0.
                    if (commander == null || !input.IsSafe(commander, keyValuePair.Value.Entity))
                        continue;

                    // Each matching reward entry adds its own average, so an entity with two such
                    // entries counts twice.
                    amount += rewardData.ResourceReward.AmountMinMax.average;
                }
            }

            return amount;
        }
    }
}
