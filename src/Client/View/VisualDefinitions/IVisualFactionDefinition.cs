using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.View.VisualDefinitions
{
    
    /// <summary>
    /// Banner, colours and frames used to draw a faction.
    /// </summary>
    public interface IVisualFactionDefinition
    {
        Sprite BannerSprite { get; }
        ColorCollection Colors { get; }
        ColorCollection ComplementaryColors { get; }
        GameObject BannerPrefab { get; }
        GameObject SiegeBannerPrefab { get; }
        FramesSprites WielderFrames { get; }
        /// <summary>
        /// Sound banks the faction needs loaded while it is on the adventure map, and in battle.
        /// </summary>
        Fennelia.Sound.SoundBankType[] AdventureSoundBanks { get; }
        Fennelia.Sound.SoundBankType[] BattleSoundBanks { get; }
    }
}
