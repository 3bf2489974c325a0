/*
 * Serializable data describing how an adventure level starts: the game mode, campaign details, map
 * provider data and app version text. An extension method tells whether the level is a campaign on
 * an internally provided map.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace SongsOfConquest.Common.Gamestate
{
    [Serializable]
    public class LevelStartInfo
    {
        public AdventureGameMode Mode;
        public CampaignStartInfo Campaign;
        public MapProviderData MapProviderData;
        public string AppVersion = "Unknown";
    }

    public static class LevelStartInfoExtensions
    {
        /// <summary>
        /// Both conditions must hold. A campaign-mode level on a map from another provider type
        /// returns false.
        /// </summary>
        public static bool IsInternalCampaign(this LevelStartInfo info) =>
            info.MapProviderData.type == MapProviderType.Internal
            && info.Mode == AdventureGameMode.Campaign;
    }

    [Serializable]
    public class CampaignStartInfo
    {
        public string CampaignIdentifier;
        public string CampaignLevelIdentifier;
        public CampaignDifficulty CampaignDifficulty = CampaignDifficulty.Easy;
        /// <summary>
        /// These lists are plain serialized data with no defaults, so they stay null until
        /// something assigns them.
        /// </summary>
        public List<TransferredCommander> TransferredCommanders;
        public List<GameCriteriaVariable> TransferredVariables;
        public List<TransferredWallet> TransferredWallets;
    }
}
