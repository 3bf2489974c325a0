/*
 * Describes one configurable reward entry and turns it into a runtime payload. RewardType selects
 * which field matters, and the LevelEditorShowIf attributes show only that field in the level
 * editor. ExtractReward switches on the type and returns either the configured object itself or a
 * new payload built from it, seeding the randomized kinds with the given seed. It wraps the result
 * in a RuntimeRewardDataContainer with a computed sort order. Troop rewards are repaired first so
 * that the hidden single Troop ends up in the troop list.
 */
using System;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Common.Rewards
{
    [Serializable]
    public class RuntimeRewardData
    {
        public RuntimeRewardType RewardType;

        [Header("Awards the commander with the XP below")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.Experience)]
        public int Experience;

        [Header("Awards the troops defined below")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.Troops)]
        public RuntimeRewardTroops TroopReward = new RuntimeRewardTroops();

        /// <summary>
        /// Hidden single troop; TryRepairTroops copies it into TroopReward.Troops when that list is
        /// empty.
        /// </summary>
        [LevelEditorHide]
        [HideInInspector]
        public TroopReference Troop;

        [Header("Adds an artifact to a visiting commander")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.Artifact)]
        public ArtifactTypes ArtifactReward;

        [Header("Awards a random value from the selected resource type")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.Resource)]
        public RuntimeRewardResource ResourceReward = new RuntimeRewardResource();

        [Header("Awards a random troop within the commanders faction")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.RandomTroopInFaction)]
        public RuntimeRewardRandomTroopInFaction RandomTroopInFactionReward = new RuntimeRewardRandomTroopInFaction();

        [Header("Adds bacteria to visiting commander")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.Bacteria)]
        public RuntimeRewardBacteria BacteriaReward = new RuntimeRewardBacteria();

        [Header("Adds a random artifact to a visiting commander")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.RandomArtifact)]
        public RuntimeRewardRandomArtifact RandomArtifact = new RuntimeRewardRandomArtifact();

        /// <summary>
        /// Defaults to adding one level.
        /// </summary>
        [Header("Gives the visiting a commander a new level")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.Level)]
        public int LevelReward = 1;
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.Level)]
        public AddCommanderXPType LevelRewardType;

        [Header("Add or update a story objective")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.StoryObjective)]
        public StoryObjectiveTriggerData StoryObjective = new StoryObjectiveTriggerData();

        [Header("Add a skill")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.Skill)]
        public RuntimeRewardSkill Skill = new RuntimeRewardSkill();

        [Header("Add a random skill")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.RandomSkill)]
        public RuntimeRewardRandomSkill RandomSkill = new RuntimeRewardRandomSkill();

        [Header("Awards a random value of a random exotic resource")]
        [LevelEditorShowIf(nameof(RewardType), RuntimeRewardType.RandomExoticResource)]
        public RuntimeRewardRandomExoticResource RandomExoticResourceReward = new RuntimeRewardRandomExoticResource();

        /// <summary>
        /// randomSeed drives every randomized kind. interactingTeam and the difficulty settings
        /// affect only Resource rewards. Troops, Bacteria, Skill and RandomSkill return the
        /// configured instance itself, so any change made to that payload also shows in this entry.
        /// </summary>
        public RuntimeRewardDataContainer ExtractReward(int randomSeed, int interactingTeam = -1, IAiAdventureDifficultySettings aiAdventureDifficultySettings = null)
        {
            object value;
            // The sort order groups rewards by type in blocks of 100, then shifts them within the
            // block: resources add their resource type value and random artifacts subtract their
            // tier value. Example: with a RewardType value of 2 and a resource type value of 4,
            // the order is 200 + 4 = 204.
            var sortOrder = ((int)RewardType) * 100;
            switch (RewardType)
            {
                case RuntimeRewardType.Troops:
                    // Repairs the entry first so the returned list contains the hidden Troop
                    // whenever the list was empty.
                    TryRepairTroops();
                    value = TroopReward;
                    break;
                case RuntimeRewardType.Resource:
                    value = ResourceReward.Randomize(randomSeed, interactingTeam, aiAdventureDifficultySettings);
                    sortOrder += ((int)ResourceReward.Type);
                    break;
                case RuntimeRewardType.RandomTroopInFaction:
                    value = RandomTroopInFactionReward.Randomize(randomSeed);
                    break;
                case RuntimeRewardType.Bacteria:
                    value = BacteriaReward;
                    break;
                case RuntimeRewardType.Experience:
                    value = new RuntimeRewardExperience
                    {
                        Experience = Experience
                    };
                    break;
                case RuntimeRewardType.Artifact:
                    value = new RuntimeRewardArtifact
                    {
                        Artifact = ArtifactReward
                    };
                    break;
                case RuntimeRewardType.RandomArtifact:
                    var randomArtifact = new RuntimeRewardRandomArtifact
                    {
                        Tier = RandomArtifact.Tier,
                        Category = RandomArtifact.Category,
                        RandomSeed = randomSeed,
                    };
                    // Higher tier values sort earlier within the random-artifact block.
                    sortOrder -= ((int)RandomArtifact.Tier);
                    value = randomArtifact;
                    break;
                case RuntimeRewardType.Level:
                    value = new RuntimeRewardLevel
                    {
                        LevelsToAdd = LevelReward,
                        Type = LevelRewardType
                    };
                    break;
                case RuntimeRewardType.StoryObjective:
                    value = StoryObjective;
                    break;
                case RuntimeRewardType.Skill:
                    value = Skill;
                    break;
                case RuntimeRewardType.RandomSkill:
                    // The seed is written onto the stored instance before that same instance is
                    // returned, so the entry keeps the last seed used.
                    RandomSkill.RandomSeed = randomSeed;
                    value = RandomSkill;
                    break;
                case RuntimeRewardType.RandomExoticResource:
                    var randomResource = RandomExoticResourceReward.Randomize(randomSeed);
                    value = randomResource;
                    // The offset comes from the randomly picked type rather than a configured one,
                    // so the order can differ from seed to seed.
                    sortOrder += ((int)randomResource.Type);
                    break;
                default:
                    // Any reward type without a case throws here instead of producing a container.
                    throw new NotImplementedException("No json conversion for " + RewardType.ToString() + "was found!");
            }

            return new RuntimeRewardDataContainer(
                RewardType,
                value,
                sortOrder);
        }

        /// <summary>
        /// Runs the same troop repair that ExtractReward performs.
        /// </summary>
        private void LevelEditor_Initialize()
        {
            TryRepairTroops();
        }

        /// <summary>
        /// Acts only on Troop rewards. It creates the payload and its list if either is null, then
        /// adds Troop only when the list is empty. A list that already has entries is left
        /// unchanged, and repeated calls add Troop at most once.
        /// </summary>
        private void TryRepairTroops()
        {
            if (RewardType != RuntimeRewardType.Troops)
            {
                return;
            }

            TroopReward ??= new RuntimeRewardTroops();
            TroopReward.Troops ??= new();
            if (TroopReward.Troops.Count == 0)
            {
                Debug.Log($"adding troop {Troop}");
                TroopReward.Troops.Add(Troop);
            }
        }
    }

    /// <summary>
    /// Result of ExtractReward: the reward kind, a payload object whose concrete class depends on
    /// that kind, and the sort order computed there.
    /// </summary>
    public struct RuntimeRewardDataContainer
    {
        public RuntimeRewardType RewardType;
        public object RewardData;
        public int SortOrder;

        public RuntimeRewardDataContainer(RuntimeRewardType rewardType, object rewardData, int sortOrder)
        {
            this.RewardType = rewardType;
            this.RewardData = rewardData;
            this.SortOrder = sortOrder;
        }
    }
}
