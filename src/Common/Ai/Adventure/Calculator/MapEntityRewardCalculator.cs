/*
 * Scores a reward offered by a map entity for a commander. It dispatches on the reward type to a
 * handler that casts RewardData to the matching runtime reward class. Most handlers delegate to
 * another pooled calculator (skill, experience, troop, random troop, artifact or bacteria) and
 * copy its NeedScore. Every handled path ends in AdventureAiScoreUtility.ClampScore without
 * marking. Reinitialize must supply the commander and reward container before Calculate. Unhandled
 * reward types throw NotImplementedException, and RewardData of the wrong class throws
 * InvalidCastException at the cast.
 */
using System;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Rewards;
using UnityEngine;
using Zenject;
using Object = System.Object;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class MapEntityRewardCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState, RuntimeRewardDataContainer>
    {
        //---------------------------
        // Constants
        //---------------------------
        // Unless it's troops from faction, don't want these magic numbers to scale with troop-math is too wacky
        private readonly AiUtilityScore ScoreForTroopsAsRewardIfTheresRoom = new AiUtilityScore(.85f);

        //---------------------------
        // Injected
        //---------------------------
        private ICommonAdventureFacade _adventureFacade;
        private IArmyFactory _armyFactory;
        private IAiPool _aiPool;
        private readonly Skills.ISkillLookup _skillLookup;
        
        private ICommanderState _commander;
        private RuntimeRewardDataContainer _rewardContainer;

        //---------------------------
        // Properties
        //---------------------------
        public override int InitialPoolCount => 1;
        
        /// <summary>
        /// Dependencies are passed in through the constructor rather than injected fields.
        /// </summary>
        public MapEntityRewardCalculator(
            ICommonAdventureFacade adventureFacade,
            IArmyFactory armyFactory,
            IAiPool aiPool,
            Skills.ISkillLookup skillLookup)
        {
            _adventureFacade = adventureFacade;
            _armyFactory = armyFactory;
            _aiPool = aiPool;
            _skillLookup = skillLookup;
        }

        public void Reinitialize(ICommanderState commander, RuntimeRewardDataContainer rewardContainer)
        {
            _commander = commander;
            _rewardContainer = rewardContainer;
        }
        
        public override void Calculate()
        {
            switch (_rewardContainer.RewardType)
            {
                case RuntimeRewardType.Resource:
                    CalculateForResource(_rewardContainer.RewardData);
                    break;
                case RuntimeRewardType.Experience:
                    CalculateForExperience(_rewardContainer.RewardData);
                    break;
                case RuntimeRewardType.Troops:
                    CalculateForTroop(_rewardContainer.RewardData);
                    break;
                case RuntimeRewardType.RandomTroopInFaction:
                    CalculateForRandomTroop(_rewardContainer.RewardData);
                    break;
                case RuntimeRewardType.Bacteria:
                    CalculateForBacteria(_rewardContainer.RewardData);
                    break;
                case RuntimeRewardType.Artifact:
                    CalculateForArtifact(_rewardContainer.RewardData);
                    break;
                case RuntimeRewardType.RandomArtifact:
                    CalculateForRandomArtifact(_rewardContainer.RewardData);
                    break;
                case RuntimeRewardType.Level:
                    CalculateForLevel(_rewardContainer.RewardData);
                    break;
                case RuntimeRewardType.RandomSkill:
                    CalculateForRandomSkill(_rewardContainer.RewardData);
                    break;
                case RuntimeRewardType.Skill:
                    CalculateForSkill(_rewardContainer.RewardData);
                    break;
                // Random exotic resources reuse the resource handler, so their RewardData must be
                // a RuntimeRewardResource.
                case RuntimeRewardType.RandomExoticResource:
                    CalculateForResource(_rewardContainer.RewardData);
                    break;
                case RuntimeRewardType.StoryObjective:
                    // Story objective rewards are discarded and never pursued for their reward.
                    NeedScore = AiUtilityScore.Discard;
                    break;
                default:
                    throw new NotImplementedException("MapEntityRewardUtility have not yet implemented reward type: " + _rewardContainer.RewardType);
            }
            
            NeedScore = AdventureAiScoreUtility.ClampScore(NeedScore, false);
        }

        private void CalculateForSkill(Object rewardData)
        {
            RuntimeRewardSkill rewardSkill = (RuntimeRewardSkill)rewardData;

            int levelOfSkill = _commander.GetLevelOfSkill(rewardSkill.Skill);
            // A skill already at its maximum level cannot improve, so the reward is discarded.
            if (levelOfSkill >= _skillLookup.GetMaxLevel(rewardSkill.Skill))
            {
                NeedScore = AiUtilityScore.Discard;
            }
            else
            {
                SkillNeedCalculator skillNeedCalculator = _aiPool.Calculator.Take<SkillNeedCalculator>();
                // The target level is the current level plus the reward's levels, capped at the
                // maximum. For example, level 2 plus 2 with a maximum of 3 is scored as level 3.
                skillNeedCalculator.Reinitialize(
                    _commander, 
                    new SongsOfConquest.Common.Skills.SkillReference(
                        rewardSkill.Skill,
                        // In case level is higher than max level
                        Mathf.Min(levelOfSkill + rewardSkill.Level, _skillLookup.GetMaxLevel(rewardSkill.Skill))
                    )
                );
                skillNeedCalculator.Calculate();
                NeedScore = skillNeedCalculator.NeedScore;
            }
        }

        private void CalculateForRandomSkill(Object rewardData)
        {
            RuntimeRewardRandomSkill rewardRandomSkill = (RuntimeRewardRandomSkill)rewardData;
            
            // The concrete skill is resolved through the skill lookup from the reward's seed and
            // variant.
            var randomSkill = _skillLookup.GetRandom(rewardRandomSkill.RandomSeed, rewardRandomSkill.Variant);
            // A random skill reward is scored as one level above the commander's current level,
            // capped at the skill's maximum.
            int levelOfSkill = _commander.GetLevelOfSkill(randomSkill.Skill) + 1;
            
            // In case level is higher than max level
            levelOfSkill = Mathf.Min(levelOfSkill, _skillLookup.GetMaxLevel(randomSkill.Skill));

            // The capped target can only be at or below the current level when the skill is
            // already maxed, and that case is discarded.
            if (_commander.GetLevelOfSkill(randomSkill.Skill) >= levelOfSkill)
            {
                NeedScore = AiUtilityScore.Discard;
            }
            else
            {
                SkillNeedCalculator skillNeedCalculator = _aiPool.Calculator.Take<SkillNeedCalculator>();
                skillNeedCalculator.Reinitialize(_commander, new SongsOfConquest.Common.Skills.SkillReference(randomSkill.Skill, levelOfSkill));
                skillNeedCalculator.Calculate();
                NeedScore = skillNeedCalculator.NeedScore;
            }
        }

        private void CalculateForResource(Object rewardData)
        {
            RuntimeRewardResource reward = (RuntimeRewardResource)rewardData;
            NeedScore = 0.6f;
            // Base 0.6 plus the average amount relative to a moderate amount, with a floor of 0.3.
            // An average of 500 against a moderate 1000 gives 0.6 + 0.5 = 1.1, which the
            // ClampScore call in Calculate then limits.
            NeedScore += Unity.Mathematics.math.max(.3f, (float)reward.AmountMinMax.average / reward.Type.ModerateAmount());
        }

        private void CalculateForExperience(Object rewardData)
        {
            int experience = ((RuntimeRewardExperience) rewardData).Experience;
            
            // Experience rewards are scored by ExperienceNeedCalculator on the raw experience
            // amount.
            ExperienceNeedCalculator experienceNeedCalculator = _aiPool.Calculator.Take<ExperienceNeedCalculator>();
            experienceNeedCalculator.Reinitialize(_commander, experience);
            experienceNeedCalculator.Calculate();
            
            NeedScore = experienceNeedCalculator.NeedScore;
        }
        
        private void CalculateForTroop(Object rewardData)
        {
            RuntimeRewardTroops rewardTroops = (RuntimeRewardTroops)rewardData;
            TroopNeedCalculator troopNeedCalculator = _aiPool.Calculator.Take<TroopNeedCalculator>();

            bool hasRoom = false;
            // The loop stops at the first troop that fits. Only HasRoom is read and the troop's
            // own NeedScore is not used; an empty troop list scores Discard.
            foreach (var troopReference in rewardTroops.Troops)
            {
                troopNeedCalculator.Reinitialize(_commander, troopReference);
                troopNeedCalculator.Calculate();

                if (troopNeedCalculator.HasRoom())
                {
                    hasRoom = true;
                    break;
                }
            }

            NeedScore = hasRoom ? ScoreForTroopsAsRewardIfTheresRoom : AiUtilityScore.Discard;
        }

        private void CalculateForRandomTroop(Object rewardData)
        {
            RuntimeRewardRandomTroopInFaction reward = (RuntimeRewardRandomTroopInFaction)rewardData;

            // When both the cost range and the tier range are single values, a concrete troop is
            // built for the commander's own faction and checked for room.
            if (reward.CostMinMax.min == reward.CostMinMax.max &&
                reward.TierMinMax.min == reward.TierMinMax.max)
            {
                //gotta check the cost and tier that own faction will get if they recruit the troops
                TroopReference troopReference = _armyFactory.CreateTroop(reward.CostMinMax.GetRandomValue(), reward.TierMinMax, _commander.DefinitionFactionIndex, reward.UpgradeType);
                TroopNeedCalculator troopNeedCalculator = _aiPool.Calculator.Take<TroopNeedCalculator>();
                troopNeedCalculator.Reinitialize(_commander, troopReference);
                troopNeedCalculator.Calculate();
                if (troopNeedCalculator.HasRoom())
                {
                    NeedScore = ScoreForTroopsAsRewardIfTheresRoom;
                }
                else
                {
                    NeedScore = AiUtilityScore.Discard;
                }
            }
            else
            {
                // Otherwise room is checked through RandomTroopNeedCalculator, which compares the
                // commander's troop count with their slot count.
                RandomTroopNeedCalculator randomTroopNeedCalculator = _aiPool.Calculator.Take<RandomTroopNeedCalculator>();
                randomTroopNeedCalculator.Reinitialize(_commander);
                randomTroopNeedCalculator.Calculate();
                if (randomTroopNeedCalculator.HasRoom())
                {
                    NeedScore = ScoreForTroopsAsRewardIfTheresRoom;
                }
                else
                {
                    NeedScore = AiUtilityScore.Discard;
                }
            }
        }

        private void CalculateForRandomArtifact(Object rewardData)
        {
            RuntimeRewardRandomArtifact reward = (RuntimeRewardRandomArtifact)rewardData;
            
            ArtifactNeedCalculator artifactNeedCalculator = _aiPool.Calculator.Take<ArtifactNeedCalculator>();
            // The tier overload sets the artifact tier, so the score follows the reward's tier.
            artifactNeedCalculator.Reinitialize(_commander, reward.Tier);
            artifactNeedCalculator.Calculate();
            
            NeedScore = artifactNeedCalculator.NeedScore;
        }

        private void CalculateForArtifact(Object rewardData)
        {
            RuntimeRewardArtifact reward = (RuntimeRewardArtifact)rewardData;
            
            ArtifactNeedCalculator artifactNeedCalculator = _aiPool.Calculator.Take<ArtifactNeedCalculator>();
            // This overload does not set a tier, so the score reflects the pooled calculator's
            // last tier, or High after Reset.
            artifactNeedCalculator.Reinitialize(_commander, reward.Artifact);
            artifactNeedCalculator.Calculate();
            
            NeedScore = artifactNeedCalculator.NeedScore;
        }

        private void CalculateForLevel(Object rewardData)
        {
            int levelsToAdd = ((RuntimeRewardLevel) rewardData).LevelsToAdd;
            
            // The experience still needed to reach the target level. At level 4 with 1 level
            // added, if level 5 needs 3000 and the commander has 2600, the reward counts as 400
            // experience.
            int experienceToLevelUp = Levels.CommanderLevelUtility.GetExperienceForLevel(_commander.Level + levelsToAdd) - _commander.Stats.Experience;
            
            ExperienceNeedCalculator experienceNeedCalculator = _aiPool.Calculator.Take<ExperienceNeedCalculator>();
            experienceNeedCalculator.Reinitialize(_commander, experienceToLevelUp);
            experienceNeedCalculator.Calculate();
            
            NeedScore = experienceNeedCalculator.NeedScore;        
        }

        private void CalculateForBacteria(Object rewardData)
        {
            RuntimeRewardBacteria reward = (RuntimeRewardBacteria)rewardData;
            
            BacteriaNeedCalculator bacteriaNeedCalculator = _aiPool.Calculator.Take<BacteriaNeedCalculator>();
            // Bacteria rewards take their score entirely from BacteriaNeedCalculator.
            bacteriaNeedCalculator.Reinitialize(_commander, reward.Type);
            bacteriaNeedCalculator.Calculate();

            NeedScore = bacteriaNeedCalculator.NeedScore;
        }

    }
}
