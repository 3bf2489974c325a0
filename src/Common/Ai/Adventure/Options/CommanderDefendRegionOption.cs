/*
 * Lets a commander defend a region by adding considerations to the region reasoning base. Some
 * reject the region outright: not relevant for defence, busy, or unsafe. Others boost it: keeping
 * an earlier defence choice, being the main commander, and staying in or beside the current
 * region. A last consideration scores the most developed defendable town or settlement, or else
 * the weakest safe enemy commander, and records its position in HighValuePosition.
 */
using System.Linq;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using UnityEngine;
using Zenject;
using ThreatLevel = SongsOfConquest.Common.ThreatLevel;

namespace SongsOfConquest.Common.Ai.Adventure.Options
{
    public class CommanderDefendRegionOption : CommanderRegionReasoningOption,
        IAiOptionDebugDetails
    {
        protected override SelectReason Reason => SelectReason.Defend;
        protected override bool WillDefendWinObjective => true;

        protected override void AdditionalConsiderations()
        {
            Consider("Is this a valid region for defense", input =>
            {
                // Returns ThrowAway to reject a region that is not relevant for defence, and
                // Indifferent otherwise.
                return input.IsRegionRelevantForDefense(Commander, Region) ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
            });

            Consider("Region is busy", input =>
            {
                return !input.IsRegionBusy(Commander, Region, Reason) ? UtilityCalculation.Indifferent : UtilityCalculation.ThrowAway;
            });

            Consider("Avoid if dangerous", (input) =>
            {
                if (!input.IsSafe(Commander, Region))
                    return UtilityCalculation.ThrowAway;
                
                var calc = TakeCalculation();
                calc.Score = AiUtilityScore.Always;
                return calc;
            });
            
            Consider("Already selected this region for defense", (input) =>
            {
                var calc = UtilityCalculation.Indifferent;
                var commanderRegion = input.CommanderRegion.Get(Commander);
                // A previous defence choice of this same region gets a 1.5 multiplier, so it is
                // favoured over otherwise equal regions.
                if (commanderRegion.SelectedReason == Reason && commanderRegion.SelectedRegion.Id == Region.Id)
                {
                    calc = TakeCalculation();
                    calc.Score = AiUtilityScore.Always;
                    calc.Multiplier = 1.5f;
                }
                return calc;
            });
            
            Consider("Wielder role", _ =>
            {
                var calc = TakeCalculation();
                calc.Score = AiUtilityScore.Always;
                
                // Commanders in any role other than main commander get a 0.75 multiplier.
                if (Commander.Ai.Role.SelectedRole != AiRole.MainCommander)
                {
                    calc.Multiplier = 0.75f;
                }
                
                return calc;
            });
            
            Consider("Selected region", input =>
            {
                var data = input.CommanderRegion.Get(Commander);
                
                // Prioritize staying put
                if (data.CurrentRegion.Id == Region.Id || data.CurrentRegion.Neighbours.Any(n => n.Id == Region.Id))
                {
                    // The current region or a direct neighbour gets a multiplier of 1000, far
                    // above the other multipliers here. This branch returns before the
                    // selected-reason check, so that check never rejects it.
                    var calc = TakeCalculation();
                    calc.Score = AiUtilityScore.Always;
                    calc.Multiplier = 1000;
                    return calc;
                }
                
                // A commander already committed to offence or defence of a different region
                // rejects this one. Other reasons leave it neutral.
                switch (data.SelectedReason)
                {
                    case SelectReason.Offense: // overkill intent
                    case SelectReason.Defend:  // overkill intent
                        return Region.Id != data.SelectedRegion.Id ? UtilityCalculation.ThrowAway : UtilityCalculation.Indifferent;
                }
                
                return UtilityCalculation.Indifferent;
            });
            
            Consider("Score and select high value target", input =>
            {
                float score = 0;
                float highestScore = 0;
                bool hasFoundCandidate = false;
                // One pooled town calculator is reinitialized and reused for every entity in the
                // region.
                var townScoreCalculator = AiPool.Calculator.Take<TownDevelopmentScoreCalculator>();
                foreach ((int _, var entityData) in Region.Data.Entities)
                {
                    var entity = entityData.Entity;
                    if (!input.IsDefendableCandidate(Commander, entity))
                        continue;
                    
                    if(!input.ShouldDefend(Commander, entity))
                        continue;
                    
                    if (input.ThreatMapShowsDanger(Commander, entity))
                        continue;
                    
                    townScoreCalculator.Reinitialize(entity);
                    townScoreCalculator.Calculate();
                    score = townScoreCalculator.NeedScore;
                    // The comparison is strict: an entity scoring exactly 0 never counts as a
                    // candidate, and on a tie the first entity seen is kept.
                    if (score > highestScore)
                    {
                        HighValuePosition = entity.Position;
                        hasFoundCandidate = true;
                        highestScore = score;
                    }
                }
                
                // Enemy commanders are scored only when no town or settlement qualified.
                if (!hasFoundCandidate)
                {
                    float enemyScoreHighest = 0;
                    foreach ((int _, var commanderData) in Region.Data.Commanders)
                    {
                        var enemy = commanderData;
                        if (!input.AreEnemyPlayers(Commander, enemy))
                            continue;

                        if (!input.IsSafe(Commander, enemy))
                            continue;
                        
                        var threat = input.CommanderThreatLevel.Get(Commander, enemy).Threat;
                        // score keeps the last value computed; the highest is tracked separately
                        // and feeds the final score.
                        score = ThreatScore(threat);
                        // Example: Insignificant and Simple both score Always, so the first such
                        // enemy wins and later equal ones do not replace it.
                        if (score > enemyScoreHighest)
                        {
                            HighValuePosition = enemy.Position;
                            hasFoundCandidate = true;
                            enemyScoreHighest = score;
                            highestScore = score;
                        }
                    }
                }
                
                // With no town and no enemy found, the region is thrown away.
                if (!hasFoundCandidate)
                    return UtilityCalculation.ThrowAway;

                var calc = TakeCalculation();
                calc.Score = highestScore.ClampBetween(AiUtilityScore.Never, AiUtilityScore.Always);
                calc.Multiplier = 1.5f;
                
                return calc;
            });
        }
        
        /// <summary>
        /// Threat levels above Fair fall through to Default, so stronger enemies score lower.
        /// </summary>
        private float ThreatScore(ThreatLevelPayload threat) => threat.threatLevel switch
        {
            ThreatLevel.Insignificant => AiUtilityScore.Always,
            ThreatLevel.Simple     => AiUtilityScore.Always,
            ThreatLevel.Fair     => AiUtilityScore.Often,
            _                    => AiUtilityScore.Default,
        };
        
        /// <summary>
        /// MaybePosition falls back to "No specific position" when no target position is set.
        /// </summary>
        public override string Name => $"Defend in region ({PrettyDebug(Region)}) ({MaybePosition?.ToString() ?? "No specific position"}) with {PrettyDebug(Commander)})";
        public override byte Icon => AiDebuggerIcon.wielderDefend;
        public IDetails DebugDetails => new NormalisedScoreAiDebugDetails(Name, this);
    }
}
