/*
 * Kinds of reward, numbered explicitly from 0 to 11. Random variants sit beside their fixed forms,
 * for example Skill and RandomSkill.
 */
namespace SongsOfConquest.Common.Rewards
{
    public enum RuntimeRewardType
    {
        Resource = 0,
        Troops = 1,
        RandomTroopInFaction = 2,
        Bacteria = 3,
        Experience = 4,
        Artifact = 5,
        RandomArtifact = 6,
        Level = 7,
        StoryObjective = 8,
        Skill = 9,
        RandomSkill = 10,
        RandomExoticResource = 11
    }
}
