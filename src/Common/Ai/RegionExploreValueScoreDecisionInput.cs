/*
 * Caches, per commander and region, how worth exploring the region is and which map entity there
 * is best to visit. Create first decides whether the region is the one the commander is already
 * exploring or standing in. If so, its cluster regions join the search and candidates are ranked
 * by path distance; otherwise they are ranked by value alone. A candidate must be free of
 * threat-map danger, count as a valid gatherable for exploration and offer at least one AI
 * interaction action. ValueScore then takes the highest need score across the entity's reward,
 * artifact and claim components, and DistanceScore turns path length into a closeness score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Regions;
using UnityEngine;
using Fennelia.UtilityAI;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class RegionExploreValueScoreDecisionInput : AbstractDecisionInputCache<(int commanderId, int regionId), RegionExploreValueScoreDecisionInput.Data>
    {
        public class Data
        {
            /// <summary>
            /// Score of HighestScoredEntity, or 0 when no entity qualified.
            /// </summary>
            public AiUtilityScore Score;
            public IMapEntity HighestScoredEntity;

            public Data(AiUtilityScore score, IMapEntity highestScoredEntity)
            {
                Score = score;
                HighestScoredEntity = highestScoredEntity;
            }
        }
        
        [Inject]
        private ICommonAdventureFacade _adventureFacade;
        [Inject]
        private IRegionManager<AdventureRegionData> _regionManager;
        [Inject] 
        private AdventureDecisionInput _decisionInput;
        
        public RegionExploreValueScoreDecisionInput(List<IInvalidationPolicy<(int commanderId, int regionId)>> keyPolicies, List<IInvalidationPolicy> policies) 
            : base(keyPolicies, policies) { }
        
        protected override Data Create((int commanderId, int regionId) key)
        {
            var commander = _adventureFacade.Commanders.Get(key.commanderId);
            // Roaming data is fetched only for a living commander, and every later use of it sits
            // behind an IsAlive check.
            var roamingData = commander.IsAlive ? _decisionInput.CommanderRegion.Get(commander) : null;
            var evaluatedRegion = _regionManager.Data.All[key.regionId];
            var regionIsAlreadyTargeted = false;
            
            // The region counts as already targeted in two cases: an explore selection points at
            // the commander's current region and that is the evaluated one, or there is no
            // selection and the commander stands in it. A selection made for another reason, or
            // pointing elsewhere, leaves it untargeted.
            if (commander.IsAlive)
            {
                if (roamingData.SelectedRegion != null)
                {
                    if (roamingData.SelectedReason == SelectReason.Explore && roamingData.SelectedRegion.Id == roamingData.CurrentRegion.Id &&
                        roamingData.SelectedRegion.Id == evaluatedRegion.Id)
                    {
                        regionIsAlreadyTargeted = true;
                    }
                }
                else if (roamingData.CurrentRegion.Id == evaluatedRegion.Id)
                {
                    regionIsAlreadyTargeted = true;
                }
            }

            // The evaluated region is searched first. Only a targeted region widens the search to
            // its cluster regions.
            var regions = new List<IRegion<AdventureRegionData>> { evaluatedRegion };
            if (regionIsAlreadyTargeted)
            {
                
                regions.AddRange(_decisionInput.Terrain.GetClusterRegions(commander, evaluatedRegion));
            }

            IMapEntity highestScoredEntity = null;
            var highestScore = 0f;
            var highestDistanceScore = 0f;
            // Once an entity scoring at least MinImportant has been picked, lower-scoring entities
            // are skipped for the rest of the search.
            var highScoredIsAlways = false;
            foreach (var region in regions)
            {
                var regionTilesContainEntity = region.Id == evaluatedRegion.Id;
                foreach (var entityKeyPair in region.Data.Entities)
                {
                    var entity = entityKeyPair.Value.Entity;
                    // Entities from other cluster regions are all kept unless that region is a
                    // door region. There, only entities within 1.42 of its first tile pass, which
                    // just exceeds a diagonal step of about 1.414, so the tile and its eight
                    // neighbours qualify.
                    if (!regionTilesContainEntity && (region.IsDoorRegion && Vector2Int.Distance(entity.Position, region.Tiles[0]) > 1.42f))
                    {
                        continue;
                    }
                    if (!_decisionInput.ThreatMapShowsDanger(commander, entity) && _decisionInput.IsValidGatherableForExploration(commander, entity))
                    { 
                        var actions = AdventureFacade.MapEntities.Get<IAIMapEntity>(entity.Id).GetInteractionActions(commander.Id);
                        if (actions.Any())
                        {
                            // Only the presence of actions matters for scoring; which action would
                            // be used is not looked at here.
                            if (actions.Count() > 1)
                            {
                                UnityEngine.Debug.LogWarning("Got multiple AI actions from map entity, need to figure out which one to use");
                            }
                           
                            var valueScore = ValueScore(commander, entity);
                            var isScoreAlways = valueScore >= AdventureAiDefines.Scores.MinImportant;
                            
                            if (highScoredIsAlways && !isScoreAlways)
                            {
                                continue;
                            }

                            // A dead commander gets no distance score and skips both ranking
                            // branches, so each candidate passing the earlier filters replaces the
                            // previous pick.
                            var distanceScore = 0f;
                            if (commander.IsAlive)
                            {
                                distanceScore = regionIsAlreadyTargeted ? DistanceScore(commander, entity) : 0f;
                                
                                if (!regionIsAlreadyTargeted)
                                {
                                    // An untargeted region is ranked on value only. On a tie, a
                                    // later entity replaces the current pick only when it stands
                                    // at the remembered HighValuePosition.
                                    if (valueScore < highestScore)
                                    {
                                        continue;
                                    }

                                    if (valueScore.NearlyEquals(highestScore) && entity.Position != roamingData.HighValuePosition)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // For a targeted region, the kept score becomes the running
                                    // maximum of values seen, and the pick is decided by distance.
                                    // Within the same importance class, a shorter path wins and
                                    // equal distances defer to HighValuePosition. An important
                                    // entity replacing an ordinary pick bypasses the distance
                                    // comparison.
                                    valueScore = Math.Max(highestScore, valueScore);
                                    highestScore = valueScore;
                                    if (highScoredIsAlways == isScoreAlways && (distanceScore < highestDistanceScore || (distanceScore.NearlyEquals(highestDistanceScore) && entity.Position != roamingData.HighValuePosition)))
                                    {
                                        continue;   
                                    }
                                }
                            }
                            
                            highestScoredEntity = entity;
                            highestScore = valueScore;
                            highestDistanceScore = distanceScore;
                            highScoredIsAlways = isScoreAlways;
                        }
                    }
                }
            }
            
            // A score is reported only together with an entity, so a region with no candidate
            // yields 0 and null.
            return new Data(highestScoredEntity != null ? highestScore : 0f, highestScoredEntity);
        }

        /// <summary>
        /// Closeness from the number of path points: 1 minus length/100, clamped to 0..1. So 30
        /// points give 0.7, 100 or more give 0, and no path gives 0.
        /// </summary>
        private float DistanceScore(ICommanderState commander, IMapEntity entityToScore)
        {
            var path = _adventureFacade.Level.PointsInPath(commander.TeamId, commander.Position,entityToScore.Position, PathfinderCacheType.Normal);
            return path != null ? Mathf.Clamp01((1f - (path.Length / 100f))) : 0f;
        }

        /// <summary>
        /// Starts at Sometimes when the team needs the entity interacted with, else at 0. Each
        /// component check can only raise the score to the highest need found, except the
        /// pickup-and-win check at the end.
        /// </summary>
        private float ValueScore(ICommanderState commander, IMapEntity entityToScore)
        {
            var score = 0f;
            var teamState = _adventureFacade.Teams.Get(commander.TeamId);
            if (_decisionInput.DoesTeamNeedEntityInteractedWith(entityToScore, teamState))
            {
                score = AiUtilityScore.Sometimes;
            }

            // One pooled artifact calculator is reinitialized and reused for every artifact check
            // in this method.
            var artifactCalc = _decisionInput.Pool.Calculator.Take<ArtifactNeedCalculator>();
            
            // Random pickups pass their tier along with the artifact type, while fixed pickups
            // pass only the type. Because of the else, an entity with both components is scored as
            // a random pickup.
            if (entityToScore.TryGetComponent<IRandomArtifactPickupComponent>(out var randomArtifactPickup))
            {
                artifactCalc.Reinitialize(commander, randomArtifactPickup.GetReferenceForArtifact().type, randomArtifactPickup.Tier);
                artifactCalc.Calculate();
                score = Mathf.Max(score,artifactCalc.NeedScore);
            }
            else if (entityToScore.TryGetComponent<IArtifactPickupComponent>(out var artifactPickup))
            {
                artifactCalc.Reinitialize(commander, artifactPickup.GetReferenceForArtifact().type);
                artifactCalc.Calculate();
                score = Mathf.Max(score, artifactCalc.NeedScore);
            }
            
            // A collection scores as its most needed contained artifact.
            if (entityToScore.TryGetComponent<IArtifactCollectionComponent>(out var artifactCollection))
            {
                foreach (var artifactId in artifactCollection.ContainedArtifacts)
                {
                    artifactCalc.Reinitialize(commander, AdventureFacade.Artifacts.Get(artifactId).Type);
                    artifactCalc.Calculate();
                    score = Mathf.Max(score, artifactCalc.NeedScore);
                }
            }
            // Each offered reward is scored with its own pooled calculator, and the best of them
            // counts.
            if (entityToScore.TryGetComponent<IChooseRewardOnInteractComponent>(out var chooseReward))
            {
                var rewards = chooseReward.GetRuntimeRewardData(commander);
                for (var rewardIndex = 0; rewardIndex < rewards.Count; rewardIndex++)
                {
                    var reward = rewards[rewardIndex];
                    var calc = AiPool.Calculator.Take<MapEntityRewardCalculator>();
                    calc.Reinitialize(commander, reward);
                    calc.Calculate();
                    score = Mathf.Max(score, calc.NeedScore);
                }
            }

            if (entityToScore.TryGetComponent<IClaimableComponent>(out var claimable))
            {
                var calc = AiPool.Calculator.Take<ClaimNeedCalculator>();
                calc.Reinitialize(commander, entityToScore);
                calc.Calculate();
                score = Mathf.Max(score, calc.NeedScore);
            }
            if (entityToScore.TryGetComponent<IIsArtifactComponent>(out var isArtifact))
            {
                artifactCalc.Reinitialize(commander, isArtifact.Artifact);
                artifactCalc.Calculate();
                score = Mathf.Max(score, artifactCalc.NeedScore);
            }
            // Rewards behind a cost count only when the team can afford it. A null cost, or one
            // with no entries, leaves canAfford true, because the null-conditional comparison is
            // then false.
            if (entityToScore.TryGetComponent<IRewardOnInteractComponent>(out var rewardOnInteract))
            {
                var canAfford = true;
            if (rewardOnInteract.RewardCost?.CostEntries.Count > 0)
                {
                    var cost = new Economy.Cost();
                    foreach (var costEntry in rewardOnInteract.RewardCost.CostEntries)
                    {
                        cost.Append(costEntry.Type, costEntry.Amount);
                    }

                    canAfford = teamState.Resources.CanAffordCost(cost);
                }

                if (canAfford)
                {
                    var rewardList = rewardOnInteract.GetRuntimeRewardData(commander);

                    if (rewardList.Any())
                    {
                        var calc = AiPool.Calculator.Take<MapEntityRewardCalculator>();
                        foreach (var reward in rewardList)
                        {
                            calc.Reinitialize(commander, reward);
                            calc.Calculate();
                            score = Mathf.Max(score, calc.NeedScore);
                        }                        
                    }
                }
             
            }

            // A pickup-and-win entity is set to Always outright, replacing whatever score was
            // computed above.
            if (entityToScore.TryGetComponent<IPickupAndWinComponent>(out var pickupAndWin))
            {
                score = AiUtilityScore.Always;
            }

            return score;
        }
    }
}
