/*
 * Map entity component describing what interacting with it grants: a RuntimeReward, the reward's
 * Cost, the InteractionEffect on the entity, and per-commander reward data.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Rewards;
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IRewardOnInteractComponent : IMapEntityComponent
    {
        RuntimeReward Reward { get; }
        InteractionEffect InteractionEffect { get; }
        List<RuntimeRewardDataContainer> GetRuntimeRewardData(ICommanderState commander);
        Cost RewardCost { get; }
    }
}
