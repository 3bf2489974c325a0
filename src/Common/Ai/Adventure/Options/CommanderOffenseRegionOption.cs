/*
 * Scores one AI commander's option to go on the offensive in a given region, using named utility
 * considerations registered in AdditionalConsiderations. Each consideration reads an
 * AdventureDecisionInput and returns either a shared Indifferent or ThrowAway value, or a
 * calculation from TakeCalculation with a score, a multiplier and sometimes a rank. The
 * high-value-target consideration also writes HighValuePosition, choosing between the best enemy
 * commander and the best conquerable entity in the region. IsWithinProximity and the path-danger
 * consideration pass that position to the nearest-safe-path query. ThreatLevelToScore turns threat
 * levels into fixed scores, and entity scores are further weighted by a town development factor.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Details;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CommanderOffenseRegionOption : CommanderRegionReasoningOption, IAiOptionDebugDetails
    {
        protected override SelectReason Reason => SelectReason.Offense;
        protected override bool WillAttackWinObjective => true;

        [Inject] 
        private IThreatLevelUtility _threatLevelUtility;
        
        protected override void AdditionalConsiderations()
        {
            // Regions the input does not treat as relevant for offense get ThrowAway; the rest are
            // returned Indifferent.
            Consider("Is this a valid region for offense", input =>
            {
                bool vaild = input.IsRegionRelevantForOffense(Commander, Region);
                return vaild ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
            });
            
            Consider("Region is busy", input =>
            {
                bool busy = input.IsRegionBusy(Commander, Region, SelectReason.Offense);
                return !busy ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
            });
            
            Consider("Avoid if dangerous", input =>
            {
                // An unsafe region is thrown away and a safe one scores Always, so this check
                // either rules a region out or passes it at the top score.
                if (!input.IsSafe(Commander, Region))
                    return UtilityCalculation.ThrowAway;
                var calc = TakeCalculation(IMPORTANCE_NED);
                calc.Score = AiUtilityScore.Always;
                return calc;
            });

            // Uses current ownership, unlike the later proximity check, which uses original
            // ownership. A team that still holds a town or a settlement is unaffected; only a team
            // holding neither gets Always with rank 80.
            Consider("Avoid losing if no settlement or town is owned", input =>
            {
                bool ownsTown = input.AdventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(Commander.TeamId,
                    MapEntityCategory.Town).Any();
                if (ownsTown) return UtilityCalculation.Indifferent;

                bool ownsSettlement = input.AdventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(Commander.TeamId,
                    MapEntityCategory.Settlement).Any();
                if (ownsSettlement) return UtilityCalculation.Indifferent;

                var calc = TakeCalculation(IMPORTANCE_NED);
                calc.Score = AiUtilityScore.Always;
                
                calc.Rank = 80;
                return calc;
            });
            
            // Keeps the commander on the region it already picked: a match on both reason and
            // region id gives Always with a 1.5 multiplier. Because the reason is compared first,
            // SelectedRegion is only read for Offense.
            Consider("Already selected this region for offense", input =>
            {
                var waysCalc = UtilityCalculation.Indifferent;
                var data = input.CommanderRegion.Get(Commander);
                if (data.SelectedReason == SelectReason.Offense && data.SelectedRegion.Id == Region.Id)
                {
                    waysCalc = TakeCalculation(IMPORTANCE_NED);
                    waysCalc.Score = AiUtilityScore.Always;
                    waysCalc.Multiplier = 1.5f;
                }

                return waysCalc;
            });
            
            // Every role scores Always, but only the main commander gets a boost: 1.25, or 1.5
            // when the region's largest roaming threat is Simple or lower.
            Consider("Wielder role", input =>
            {
                var waysCalc = TakeCalculation(IMPORTANCE_NED);
                waysCalc.Score = AiUtilityScore.Always;
                
                var ownTeam = input.AdventureFacade.Teams.Get(Commander.TeamId);

                if (Commander.Ai.Role.SelectedRole == AiRole.MainCommander)
                {
                    waysCalc.Multiplier = 1.25f;

                    var roamingThreat = input.RegionRoamingThreat.Get(Commander, Region);
                    if(roamingThreat.LargestThreat.threatLevel <= ThreatLevel.Simple)
                        waysCalc.Multiplier = 1.5f;
                }

                return waysCalc;
            });
            
            // A found commander is taken first and is replaced by the entity only if the entity
            // scores strictly higher, so a tie keeps the commander. The score sums both parts even
            // when only one target is picked: commander 0.3 plus entity 0.55 gives 0.85 before
            // ScaleBetween maps it between Default and Always. With no target, the score is
            // Discard and the multiplier is 0.
            Consider("Score and select high value target", input =>
            {
                var (highValueCommander, commanderScore) = CommanderScorePart(input);
                var (highValueEntity, entityScore) = EntityScorePart(input);

                bool highValue = false;
                if (highValueCommander != null)
                {
                    HighValuePosition = highValueCommander.Position;
                    highValue = true;
                }

                if (highValueEntity != null)
                {
                    if (!highValue || entityScore > commanderScore)
                    {
                        HighValuePosition = highValueEntity.Position;
                        highValue = true;
                    }
                }

                var waysCalc = TakeCalculation(IMPORTANCE_NED);
                if (highValue)
                {
                    waysCalc.Score = (entityScore + commanderScore).ScaleBetween(AiUtilityScore.Default, AiUtilityScore.Always);
                }
                else
                {
                    waysCalc.Score = AiUtilityScore.Discard;
                    waysCalc.Multiplier = 0;
                }
                
                return waysCalc;
            });

            // Only the current region or one of its neighbours can score above Sometimes. Given a
            // quickly reachable easy target, the current region scores Always and a neighbour
            // scores Often, both with a 1.25 multiplier.
            Consider("Selected region", input =>
            {
                var data = input.CommanderRegion.Get(Commander);

                var waysCalc = TakeCalculation(IMPORTANCE_NED);
                var currentMoveRegion = data.CurrentRegion.Id == Region.Id;
                var nextMoveRegion = data.CurrentRegion.Neighbours.Any(n => n.Id == Region.Id);
                if (currentMoveRegion || nextMoveRegion)
                {
                    if (input.HasQuicklyReachableEasyTarget(Commander, Region))
                    {
                        waysCalc.Score = currentMoveRegion ? AiUtilityScore.Always : AiUtilityScore.Often;
                        waysCalc.Multiplier = 1.25f;
                    }
                    else
                        waysCalc.Score = AiUtilityScore.Sometimes;
                }
                else
                    waysCalc.Score = AiUtilityScore.Sometimes;

                return waysCalc;
            });
   
            // Falls back to originally owned settlements only when the team originally owned no
            // towns, and returns Indifferent if it owned neither. Otherwise a region whose
            // neighbour, or a neighbour's neighbour, is one of those home regions scores Always;
            // any other region scores Often.
            Consider("Close to already controlled regions", input =>
            {
                var regions = new HashSet<IRegion<AdventureRegionData>>();
                foreach (var t in input.AdventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(Commander.TeamId, MapEntityCategory.Town))
                {
                    regions.Add(input.Terrain.GetRegion(t));
                }
                
                if (!regions.Any())
                {
                    foreach (var t in input.AdventureFacade.MapEntities.GetAllOriginallyOwnedEntitiesWithinCategory(Commander.TeamId, MapEntityCategory.Settlement))
                    {
                        regions.Add(input.Terrain.GetRegion(t));
                    }
                }
                
                if(!regions.Any())
                    return UtilityCalculation.Indifferent;
                
                var calc = TakeCalculation(IMPORTANCE_NED);
                calc.Score = Region.Neighbours.Any(n => regions.Contains(n) || n.Neighbours.Any(nn => regions.Contains(nn))) ? AiUtilityScore.Always : AiUtilityScore.Often;
                
                return calc;
            });
           
            // Starting at 1 keeps the multiplier at 1 or above. It becomes the largest grudge
            // between this team and the team of any enemy commander in the region, and stays 1
            // when there is none.
            Consider("Check grudge", input =>
            {
                var highestGrudge = 1f;
                
                foreach (var opponent in Region.Data.Commanders)
                {
                    if (input.AreEnemyPlayers(Commander, opponent.Value))
                    {
                        var grudgeData = input.Grudge.Get(input.AdventureFacade.Teams.Get(Commander.TeamId), input.AdventureFacade.Teams.Get(opponent.Value.TeamId));
                        if (grudgeData.GrudgeMultiplier > highestGrudge)
                            highestGrudge = grudgeData.GrudgeMultiplier;
                    }
                }

                var waysCalc = TakeCalculation(IMPORTANCE_NED);
                waysCalc.Score = AiUtilityScore.Always;
                waysCalc.Multiplier = highestGrudge;
                return waysCalc;
            });
            
            // When close, the score stays Always and only the multiplier differs: 1.75 for the
            // main commander, 1.5 for other roles. When far, other roles get multiplier 0, while
            // the main commander drops to an Often score.
            Consider("How close is the region vs. the wielder role", input =>
            {
                var waysCalc = TakeCalculation(IMPORTANCE_NED);
                waysCalc.Score = AiUtilityScore.Always;
                
                if (IsWithinProximity(input))
                {
                    // We are close, and can prioritize multipliers over score
                    if (Commander.Ai.Role.SelectedRole == AiRole.MainCommander)
                        waysCalc.Multiplier = 1.75f;
                    else
                        waysCalc.Multiplier = 1.5f;
                }
                else
                {
                    if (Commander.Ai.Role.SelectedRole != AiRole.MainCommander)
                    {
                        // Too far away, avoid all together
                        waysCalc.Multiplier = 0f;
                    }
                    else
                        waysCalc.Score = AiUtilityScore.Often;
                }
                
                return waysCalc;
            });
            
            // Only the region right after the start of the path is tested, and only for paths with
            // more than two entries. For example, current, A, target checks A, while a two-entry
            // path to a neighbour is not checked.
            Consider("Avoid if path is dangerous", input =>
            {
                var cr = input.CommanderRegion.Get(Commander).CurrentRegion;
                if (cr.Id == Region.Id)
                    return UtilityCalculation.Indifferent;
                
                var path = input.NearestSafeRegionPath.Get(Commander, cr, Region, HighValuePosition);
                if (path.Path != null && path.Path.Count() > 2)
                {
                    if (!input.IsSafe(Commander, path.Path.ElementAt(1).Region))
                        return UtilityCalculation.ThrowAway;
                }

                return UtilityCalculation.Indifferent;
            });
        }

        
        /// <summary>
        /// True when the commander is already in the region, or when the safe path has at most one
        /// step counting only non-door regions. For example, current, door, target has two non-door
        /// entries, and 2 - 1 = 1, so the region is close.
        /// </summary>
        private bool IsWithinProximity(AdventureDecisionInput input)
        {
            var cr = input.CommanderRegion.Get(Commander).CurrentRegion;
            if (cr.Id == Region.Id)
                return true;
            
            var path = input.NearestSafeRegionPath.Get(Commander, cr, Region, HighValuePosition);
            
            // A missing path counts as not close, matching the null check in "Avoid if path is
            // dangerous".
            if (path.Path == null)
                return false;
            var distanceCheck = path.Path.Count(p => !p.Region.IsDoorRegion) - 1;
            return distanceCheck <= 1;
        }

        /// <summary>
        /// Regions inside town walls yield no commander target. Otherwise the result is the
        /// highest-scoring enemy commander that is not stored in a building, skipping any whose
        /// position the threat map marks as dangerous for this commander's threat value. Since
        /// highestScore starts at 0 and the comparison is strict, candidates scoring 0 leave the
        /// result at (null, 0).
        /// </summary>
        private (ICommanderState highValueCommander, float commanderScore) CommanderScorePart(
            AdventureDecisionInput input)
        {
            if (IsRegionInsideTownWalls(Region))
                return (null, 0);
            
            var threatLevel = input.CommanderThreatValue.Get(Commander).ThreatValue;
            ICommanderState highValueCommander = null;
            var highestScore = 0f;
            foreach (var c in Region.Data.Commanders)
            {
                if (input.AreEnemyPlayers(Commander, c.Value) && !c.Value.IsStoredInBuilding())
                {
                    var threatScore = ThreatScore(input, c.Value);
                    if (threatScore > highestScore && !input.ThreatMapShowsDanger(Commander, threatLevel, c.Value.Position))
                    {
                        highestScore = threatScore;
                        highValueCommander = c.Value;
                    }
                }
            }

            return (highValueCommander, highestScore);
        }

        /// <summary>
        /// Only entities that resolve to an IAIMapEntity and that the input treats as conquerable
        /// candidates are scored. Each score is the threat score, which honours assault permission,
        /// times the development factor; the strictly highest score wins.
        /// </summary>
        private (IMapEntity highValue, float threatScore) EntityScorePart(AdventureDecisionInput input)
        {
            var assault = input.IsAllowedToAssault(Commander);
            
            IMapEntity highValue = null;
            var highestScore = 0f;
            foreach (var e in Region.Data.Entities)
            {
                bool condition = false;

                var aiEntity = input.AdventureFacade.MapEntities.Get<IAIMapEntity>(e.Value.Entity.Id);
                if (aiEntity != null)
                {
                    condition = input.IsConquerableCandidate(Commander, e.Value.Entity);
                }

                if (condition)
                {
                    var threatScore = ThreatScore(input, e.Value.Entity, assault) * DevelopmentFactor(input, e.Value.Entity);
                    if (threatScore > highestScore)
                    {
                        highestScore = threatScore;
                        highValue = e.Value.Entity;
                    }
                }
            }

            return (highValue, highestScore);
        }

        /// <summary>
        /// Reinitialize must come before Calculate so the pooled calculator works on this entity.
        /// The factor is Default plus its NeedScore.
        /// </summary>
        private float DevelopmentFactor(AdventureDecisionInput input, IMapEntity entity)
        {
            var calc = AiPool.Calculator.Take<TownDevelopmentScoreCalculator>();
            calc.Reinitialize(entity);
            calc.Calculate();

            return AiUtilityScore.Default + calc.NeedScore;
        }

        /// <summary>
        /// Lower threat gives a higher score: Insignificant 0.55, Simple 0.3, Fair 0.2. Any other
        /// level scores 0.1 only for a safe player opponent, or one that is safe to assault when
        /// assault is allowed; otherwise it scores 0.
        /// </summary>
        private float ThreatLevelToScore(ThreatLevelPayload threat, bool canAssault)
        {
            var result = 0f;
            switch (threat.threatLevel)
            {
                case ThreatLevel.Insignificant:
                    result = 0.55f;
                    break;
                case ThreatLevel.Simple:
                    result = 0.3f;
                    break;
                case ThreatLevel.Fair:
                    result = 0.2f;
                    break;
                default:
                    if (threat.IsSafePlayerOpponent() || (canAssault && threat.IsSafePlayerOpponentToAssault()))
                        result = 0.1f;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Commander targets are scored without assault permission, so the safe-to-assault case
        /// never applies to them.
        /// </summary>
        private float ThreatScore(AdventureDecisionInput decisionInput,
                                  ICommanderState commander)
        {
            return ThreatLevelToScore(decisionInput.CommanderThreatLevel.Get(Commander, commander).Threat, false);
        }
        
        /// <summary>
        /// With no threat inside or outside, the entity scores 1, above every ThreatLevelToScore
        /// value. If either threatened side scores 0, the result is 0; otherwise the larger side
        /// wins. For example, inside Fair (0.2) and outside Insignificant (0.55) give 0.55.
        /// </summary>
        private float ThreatScore(AdventureDecisionInput decisionInput, 
                                  IMapEntity entity, bool canAssault)
        {
            var threat = decisionInput.MapEntityThreatLevel.Get(Commander, entity, true);

            var threatInside = threat.Inside.Threat.Equals(ThreatLevelPayload.none);
            var threatOutside = threat.Outside.Threat.Equals(ThreatLevelPayload.none);
            
            if (threatInside && threatOutside)
                return 1;
            
            var scoreInside = 0f;
            if (!threatInside)
            {
                scoreInside = ThreatLevelToScore(threat.Inside.Threat, canAssault);
                if (scoreInside == 0)
                    return scoreInside;
            }
            
            var scoreOutside = 0f;
            if (!threatOutside)
            {
                scoreOutside = ThreatLevelToScore(threat.Outside.Threat, canAssault);
                if (scoreOutside == 0)
                    return scoreOutside;
            }

            return Mathf.Max(scoreOutside, scoreInside);
        }

        public override byte Icon => AiDebuggerIcon.wielderOffend;
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);

        public override string Name => "Going to war in region (" + PrettyDebug(Region) + ") (" + (MaybePosition?.ToString() ?? "No specific position") + ") with " +
                                       PrettyDebug(Commander) + ")";
    }
}
