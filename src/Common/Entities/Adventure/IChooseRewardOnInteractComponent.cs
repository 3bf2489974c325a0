/*
 * Map entity component offering a reward on interaction, with header, text and sound keys, a flag
 * for destroying the entity on interact, and runtime reward data built per commander.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Rewards;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IChooseRewardOnInteractComponent : IMapEntityComponent, IDisposable
    {
        RuntimeReward Reward { get; }
        bool DestroyOnInteract { get; }
        string HeaderLocalizationKey { get; }
        string LocalizationKey { get; }
        string SoundKey { get; }
        
        List<RuntimeRewardDataContainer> GetRuntimeRewardData(ICommanderState commander);
    }
}
