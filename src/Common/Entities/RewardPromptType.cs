/*
 * Selects whether a reward prompt shows only the reward or the reward with lore.
 */
using Fennelia.Networking;

namespace SongsOfConquest.Common.Entities
{
    public enum RewardPromptType
    {
        RewardOnly,
        RewardWithLore
    }
}
