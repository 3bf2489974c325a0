/*
 * Scores how much a team would gain from one research, as input to adventure AI decisions. A
 * pooled instance is given a team and a research through Reinitialize, and Calculate then sums a
 * score over every bacteria the research definition grants. Income resources the team currently
 * needs, auras, modifiers and custom effects each add fixed amounts. A modifier limited by
 * propagation filters counts only when the team's recruitable troops match one of those filters,
 * and it then also adds a relevance share based on troop sizes. Reset clears the team so the
 * instance can be reused, and Reinitialize must run again before the next Calculate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Bacterias.Utilities;
using UnityEngine;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Gamestate.Facade;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    /// <summary>
    /// Calculates the need score of a research for a team.
    /// </summary>
    public class ResearchNeedCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ITeamState, ResearchTypes>
    {
        /// <summary>
        /// Supplies the bacteria lookup, per-team resource need scores, adventure facade and troop
        /// lookup that the scoring methods read.
        /// </summary>
        [Inject]
        private AdventureDecisionInput _decisionInput;
        [Inject]
        private IResearchLookup _researchLookup;

        /// <summary>
        /// Set only by Reinitialize. Scoring reads _team.Id, so a team must be supplied after each
        /// Reset before Calculate runs.
        /// </summary>
        private ResearchTypes _research;
        private ITeamState _team;

        /// <summary>
        /// Set the initial pool count to 1, since we can reuse the entire instance safely after Reset().
        /// </summary>
        public override int InitialPoolCount
        {
            get { return 1; }
        }

        public void Reinitialize(ITeamState team, ResearchTypes research)
        {
            _team = team;
            _research = research;
        }

        public override void Reset()
        {
            // Only the team reference is cleared here. _research keeps its old value until the
            // next Reinitialize overwrites it.
            base.Reset();
            _team = null;
        }

        public override void Calculate()
        {
            NeedScore = CalculateNeed(_research);
        }

        private AiUtilityScore CalculateNeed(ResearchTypes research)
        {
            IResearchDefinition researchDef = _researchLookup.GetDefinition(research);
            float score = 0;
            // The sum has no upper bound, so a research granting more bacteria tends to score
            // higher. For example, one bacteria with two needed income resources and one
            // non-Shelter aura gives 0.05 + 0.05 + 0.2 = 0.3.
            foreach(SerializableBacteriaDef bacteriaDef in researchDef.Bacterias)
            {
                BacteriaInformation bacteriaInformation = _decisionInput.BacteriaLookup.GetInformation(bacteriaDef.BacteriaType);

                score += CalculateIncomeScore(bacteriaInformation.Income);
                score += CalculateAuraScore(bacteriaInformation.AuraSettings);
                score += CalculateModifierScore(bacteriaInformation.ModifierData);
                score += CalculateCustomEffectScore(bacteriaInformation.CustomEffectData);
            }

            // The float total is converted to AiUtilityScore on return.
            return score;
        }

        private float CalculateIncomeScore(IncomeDefinition income)
        {
            if(income == null)
            {
                return 0;
            }

            float score = 0;


            foreach(Resource resource in income.Resources)
            {
                // Only the presence of the resource type in the team's income need map counts, not
                // how large the need is. A type listed twice in the income counts twice.
                if(_decisionInput.ResourceNeedScore.Get(_team.Id).IncomeNeedScore.ContainsKey(resource.Type))
                {
                    score += 0.05f;
                }
            }

            return score;
        }

        private float CalculateAuraScore(BacteriaAuraSettings aura)
        {
            // Shelter auras and bacteria type values outside the enum score nothing. Any other
            // aura adds a flat 0.2, whatever it contains.
            if(aura == null || aura.BacteriaToAdd.BacteriaType == BacteriaTypes.Shelter || !Enum.IsDefined(typeof(BacteriaTypes), aura.BacteriaToAdd.BacteriaType))
            {
                return 0;
            }

            return 0.2f;
        }

        private float CalculateModifierScore(List<BacteriaModifierData> modifierData)
        {
            if(modifierData == null || !modifierData.Any())
            {
                return 0;
            }

            float score = 0;

            for(int i = 0; i < modifierData.Count; i++)
            {
                BacteriaModifierData data = modifierData[i];

                // A filtered modifier scores only if the team's troops make at least one of its
                // filters relevant. If none match, it adds nothing.
                if(data.HasFilters)
                {
                    bool hasRelevantFilter = false;
                    float relevanceScore = 0;
                    foreach(BacteriaPropagationFilter filter in data.Filters)
                    {
                        // relevanceScore is overwritten on each pass. The break keeps the value
                        // from the first relevant filter, so later filters never add to it.
                        hasRelevantFilter = IsRelevantFilter(filter, out relevanceScore);
                        if(hasRelevantFilter)
                        {
                            break;
                        }
                    }

                    if(hasRelevantFilter)
                    {
                        score += relevanceScore;
                        score += CalculateBacteriaModifierScore(data.Type);
                    }
                }
                else
                {
                    score += CalculateBacteriaModifierScore(data.Type);
                }
            }

            return score;
        }

        /// <summary>
        /// Modifiers in the listed troop and team group score 0.2. Every other modifier type scores
        /// 0.1.
        /// </summary>
        private float CalculateBacteriaModifierScore(BacteriaModifierType modifierType)
        {
            switch(modifierType)
            {
                case BacteriaModifierType.TroopAttacks:
                case BacteriaModifierType.TroopDamage:
                case BacteriaModifierType.TroopDefense:
                case BacteriaModifierType.TroopInitiative:
                case BacteriaModifierType.TroopMeleeAttackResistance:
                case BacteriaModifierType.TroopMeleeOffense:
                case BacteriaModifierType.TroopMovement:
                case BacteriaModifierType.TroopRangedAttackResistance:
                case BacteriaModifierType.TroopRangedOffense:
                case BacteriaModifierType.TroopRetaliations:
                case BacteriaModifierType.TroopHealth:
                case BacteriaModifierType.TeamSmallDwellingIncrease:
                case BacteriaModifierType.TeamMediumDwellingIncrease:
                case BacteriaModifierType.TeamLargeDwellingIncrease:
                case BacteriaModifierType.TeamAllDwellingIncrease:
                case BacteriaModifierType.TroopRangedRange:
                case BacteriaModifierType.MapEntityMaxHealth:
                case BacteriaModifierType.TeamCommanderPopulationCap:
                case BacteriaModifierType.TroopEssenceOrder:
                case BacteriaModifierType.TroopEssenceCreation:
                case BacteriaModifierType.TroopEssenceChaos:
                case BacteriaModifierType.TroopEssenceArcana:
                case BacteriaModifierType.TroopEssenceDestruction:
                case BacteriaModifierType.TroopSpellDamageResistance:
                case BacteriaModifierType.TroopMaxTroopSize:
                case BacteriaModifierType.TeamBuildingConstructionsPerBase:
                case BacteriaModifierType.TroopDeadlyRange:
                case BacteriaModifierType.TroopMeleeRange:
                case BacteriaModifierType.TroopIgnoreZoneOfControl:
                case BacteriaModifierType.TroopDamageMultiplier:
                case BacteriaModifierType.TroopBlessed:
                case BacteriaModifierType.TroopAttacksOfOpportunity:
                    return 0.2f;
                default:
                    return 0.1f;
            }
        }

        private float CalculateCustomEffectScore(GenericBacteriaCustomEffectData customEffect)
        {
            // Any custom effect other than None adds a flat 0.2, regardless of which effect it is.
            if(customEffect.CustomEffect == GenericBacteriaCustomEffect.None)
            {
                return 0;
            }
            else
            {
                return 0.2f;
            }
        }

        private bool IsRelevantFilter(BacteriaPropagationFilter filter, out float relevanceScore)
        {
            // Pools the troops recruitable from every town and settlement the team owns. The list
            // is rebuilt on each call, once per filter checked.
            List<TroopReference> allTroops = new List<TroopReference>();
            allTroops.AddRange(_decisionInput.AdventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(_team.Id, MapEntityCategory.Town).SelectMany(e => e.GetRecruitableTroops(_team)));
            allTroops.AddRange(_decisionInput.AdventureFacade.MapEntities.GetAllOwnedEntitiesWithinCategory(_team.Id, MapEntityCategory.Settlement).SelectMany(e => e.GetRecruitableTroops(_team)));

            int maxCommanderTroopSize;
            // Dead commanders are included, and only the first one returned is used. Its maximum
            // stack size for the filter's troop becomes the divisor. With no commander, the troop
            // definition's base MaxTroopSize is used instead.
            ICommanderState commander = _decisionInput.AdventureFacade.Commanders.GetForTeam(_team.Id, includeDead: true).FirstOrDefault();
            if(commander != null)
            {
                maxCommanderTroopSize = _decisionInput.AdventureFacade.GetMaxTroopSize(filter.Troop, TroopParentType.Commander, commander.Id);
            }
            else
            {
                maxCommanderTroopSize = _decisionInput.TroopLookup.GetDefinition(filter.Troop).Stats.MaxTroopSize.GetValue();
            }

            bool isRelevant = false;
            relevanceScore = 0;

            switch(filter.FilterType)
            {
                case BacteriaPropagationFilterType.OnlyTroopOfType:
                    foreach(TroopReference t in allTroops)
                    {
                        if(t.Equals(filter.Troop))
                        {
                            isRelevant = true;
                            // Each matching recruitable stack adds its size as a fraction of the
                            // commander's stack limit. For example, a size of 30 against a limit
                            // of 60 adds 0.5.
                            relevanceScore += (float)t.Size / maxCommanderTroopSize;
                        }
                    }
                    break;
                case BacteriaPropagationFilterType.OnlyWithStatus:
                    foreach(TroopReference t in allTroops)
                    {
                        // This branch still divides by the stack limit computed for filter.Troop,
                        // even though troops here match by status rather than by type.
                        if(_decisionInput.TroopLookup.GetDefinition(t).Stats.Statuses.Contains(filter.Status))
                        {
                            isRelevant = true;
                            relevanceScore += (float)t.Size / maxCommanderTroopSize;
                        }
                    }
                    break;
            }

            // The summed fraction is divided by 10 and clamped to 0..1. A total of 4.5 yields
            // 0.45, and a total of 12 yields 1. Filter types without a case leave isRelevant
            // false, so they never score.
            relevanceScore = Mathf.Clamp01(relevanceScore / 10);
            return isRelevant;
        }
    }
}
