/*
 * Shared claim logic for server, client and AI variants. Ownership, status and settings are read
 * from the overridable data, and per-faction rewards come from the static data. Claimed team and
 * status changes go through setters that raise OnClaimedTeamSet and OnStatusSet. The interface's
 * TeamId setter routes through SetClaimedTeam, so it raises the event as well. Interaction cost
 * and validation treat partners of the claiming team as allies. Visit checks and rewards use the
 * exact team or faction.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.Sound;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Server;
using UnityEngine;

// ReSharper disable once CheckNamespace
// ReSharper disable once IdentifierTypo
namespace SongsOfConquest.Common.Entities.Adventure
{
    public abstract class CommonClaimableComponent : AbstractAdventureMapEntityComponent<ClaimableComponentOverridableData, ClaimableComponentStaticData, IClaimableComponent>, IClaimableComponent
    {
        public string Identifier => OverridableData.Identifier;
        public System.Action<MapEntityClaimState> OnStatusSet { get; set; }
        public System.Action<int> OnClaimedTeamSet { get; set; }
        public int ClaimedTeamId => OverridableData.ClaimedTeamId;
        public int OriginalOwnerTeamId => OverridableData.OriginalOwnerTeamId;
        public int IntendedOwnerTeamId => OverridableData.IntendedOwnerTeamId;
        public bool AllowChangesDuringGamePlay => OverridableData.AllowChangesDuringGamePlay;
        public NoChangeClaimMode NoChangeClaimMode => OverridableData.NoChangeClaimMode;
        public int ViewRadius => OverridableData.ViewRadius;
        public StartingTeamInfo StartingTeamInfo => OverridableData.StartingTeam;
        public bool IsClaimedFromStart => OverridableData.IsClaimedFromStart;
        /// <summary>
        /// -1 is the unclaimed sentinel used throughout.
        /// </summary>
        public bool IsClaimed => ClaimedTeamId != -1;

        public int RoundWhenStatusChanged { get => OverridableData.RoundWhenStatusChanged; set => OverridableData.RoundWhenStatusChanged = value; }

        public int AmountOfBuildingsWhenStatusChanged { get => OverridableData.AmountOfBuildingsWhenStatusChanged; set => OverridableData.AmountOfBuildingsWhenStatusChanged = value; }

        public string SoundKey => StaticData.SoundKey;

        /// <summary>
        /// Every assignment raises OnStatusSet with the stored value, even when the status does not
        /// change.
        /// </summary>
        public MapEntityClaimState Status
        {
            get => OverridableData.Status;
            set
            {
                OverridableData.Status = value;
                OnStatusSet?.Invoke(OverridableData.Status);
            }
        }
    
        /// <summary>
        /// Example: a non-partner of the owner pays 0.5, while the owner or a partner pays 0.
        /// </summary>
        public override float GetInteractionCost(int interactorId)
        {
            var commander = AdventureFacade.Commanders.Get(interactorId);
            if (!AdventureFacade.Teams.IsInPartnership(commander.TeamId, ClaimedTeamId))
            {
                return 0.5f;
            }
            else
            {
                return 0f;
            }
        }

        /// <summary>
        /// Stores the team before raising OnClaimedTeamSet, so listeners that read ClaimedTeamId
        /// see the new value.
        /// </summary>
        public void SetClaimedTeam(int teamId)
        {
            OverridableData.ClaimedTeamId = teamId;
            OnClaimedTeamSet.SafeInvoke(teamId);
        }

        public void SetOriginalOwnerTeamId(int originalOwnerTeamId)
        {
            OverridableData.OriginalOwnerTeamId = originalOwnerTeamId;
        }

        public void SetIntendedOwnerTeamId(int teamId)
        {
            OverridableData.IntendedOwnerTeamId = teamId;
        }
        /// <summary>
        /// Picks the faction's reward, then the first entry matching buildingTier. Resources from
        /// GetTotalIncome are added on top of that entry's income. A missing faction logs an error
        /// and returns an empty income. A missing tier logs a warning and returns null.
        /// </summary>
        public IncomeDefinition GetIncomeReward(int factionId, int buildingTier)
        {
            // SingleOrDefault throws if two rewards share the same faction index.
            var reward = StaticData.Rewards.SingleOrDefault(x => x.FactionIndex == factionId);
            if (reward == null)
            {
                Debug.LogError($"Income Reward was not available for {Entity.NameKey} and Faction {factionId}. This should not happen. Returning IncomeDefinition.");
                return new IncomeDefinition(new List<Resource>(), new List<TroopIncome>());
            }

            // Extract income w/o any stat changes applied
            var income = reward.Rewards
                .Where(r => r.BuildingTier == buildingTier)
                .Select(r => r.Income.GetCopy())
                .FirstOrDefault();

            // Determine state of percentage based resource reward and apply changes into income
            var percentageBasedRewardResources = reward.Rewards
                .Where(r => r.BuildingTier == buildingTier)
                .Select(r => r.PercentageOfResources)
                .FirstOrDefault();
            
            // The three tier queries each take the first matching entry. If several entries share
            // a tier, income, percentage and exotic flag all come from that first entry.
            var includeExotic = reward.Rewards
                .Where(r => r.BuildingTier == buildingTier)
                .Select(r => r.IncludeExoticResources)
                .FirstOrDefault();
            
            if (income == null)
            {
                Debug.LogWarning($"No reward for faction with {factionId} and tier level{buildingTier} is setup!");
            }
            // The percentage step runs only when a tier entry exists and its percentage is
            // positive. With 0 the base income is returned unchanged.
            if (income != null && percentageBasedRewardResources > 0)
            {
                // The amounts returned for this percentage are added as they are. Example: base
                // 100 gold plus a returned 40 gold gives 140.
                var totalIncome = AdventureFacade.MapEntities.GetTotalIncome(Entity.Id, percentageBasedRewardResources);
                
                income.AddResource(ResourceType.Gold, totalIncome.GetAmount(ResourceType.Gold));
                income.AddResource(ResourceType.Wood, totalIncome.GetAmount(ResourceType.Wood));
                income.AddResource(ResourceType.Stone, totalIncome.GetAmount(ResourceType.Stone));
                // Exotic resources are added only when the tier entry sets IncludeExoticResources;
                // gold, wood and stone are always added.
                if (includeExotic)
                {
                    income.AddResource(ResourceType.Glimmerweave, totalIncome.GetAmount(ResourceType.Glimmerweave));
                    income.AddResource(ResourceType.AncientAmber, totalIncome.GetAmount(ResourceType.AncientAmber));
                    income.AddResource(ResourceType.CelestialOre, totalIncome.GetAmount(ResourceType.CelestialOre));
                }
            }
            return income;
        }

        /// <summary>
        /// Unlike the income lookup, a missing faction here returns a permanent Income bacteria
        /// with duration 0, and a missing tier returns null.
        /// </summary>
        public SerializableBacteriaDef GetBacteriaReward(int factionId, int buildingTier)
        {
            var reward = StaticData.Rewards.SingleOrDefault(x => x.FactionIndex == factionId);
            if (reward == null)
            {
                Debug.LogError($"Bacteria Reward was not available for {Entity.NameKey} and Faction {factionId}. This should not happen. Returning empty SerializableBacteriaDef.");
                var defaultBacteria = new SerializableBacteriaDef()
                {
                    BacteriaType = BacteriaTypes.Income
                };
                defaultBacteria.SetDuration(new BacteriaDuration(BacteriaDurationType.Permanent,0));
                return defaultBacteria;
            }
                
            
            var bacteria = reward.Rewards
                .Where(r => r.BuildingTier == buildingTier)
                .Select(r => r.Bacteria)
                .FirstOrDefault();
            return bacteria;
        }
        
        /// <summary>
        /// Partners of the claiming team pass through without interacting. Any other team,
        /// including the case of an unclaimed entity, interacts.
        /// </summary>
        public override MapEntityValidationResult CanInteract(int interactorId)
        {
            var commander = AdventureFacade.Commanders.Get(interactorId);
            var validationResult = new MapEntityValidationResult()
            {
                Result = AdventureFacade.Teams.IsInPartnership(commander.TeamId, ClaimedTeamId)
                    ? MapEntityValidationResult.ResultType.IgnoreAndProceed
                    : MapEntityValidationResult.ResultType.InteractAndProceed,
            };

            return validationResult;
        }

        /// <summary>
        /// Counts as visited only when the claim belongs to the interactor's own team; a
        /// partnership is not enough.
        /// </summary>
        public override bool DidVisit(int interactorId)
        {
            var commander = AdventureFacade.Commanders.Get(interactorId);
            return ClaimedTeamId == commander.TeamId;
        }

        // Interface Bindings
        public int TeamId { get => ClaimedTeamId; set => SetClaimedTeam(value); }
    }
}
