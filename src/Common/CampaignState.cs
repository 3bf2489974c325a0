/*
 * Serializable records for campaign progress: per-map level status, plus the commanders, criteria
 * variables and team wallets carried into a level. CampaignState holds the list of levels, and
 * GetLevel finds one by the map's identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Utilities.Criteria;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Skills;

namespace SongsOfConquest.Common
{
    [Serializable]
    public class CampaignState
    {
        public const int MinimumCampaignStateVersion = 2;
        
        public int Version;
        public string Identifier;

        public CampaignLevelState GetLevel(ICampaignMapDefinition map)
        {
            // SingleOrDefault returns null if no level matches and throws if two levels share the
            // identifier.
            return Levels.SingleOrDefault(x => x.Identifier == map.Identifier);
        }

        /// <summary>
        /// Starts empty, so a new state has no levels until they are added.
        /// </summary>
        public List<CampaignLevelState> Levels = new List<CampaignLevelState>();
        public CampaignDifficulty Difficulty = CampaignDifficulty.Easy;
    }

    [Serializable]
    public class CampaignLevelState
    {
        public string Identifier;
        public bool IsLocked;
        public bool IsCompleted;

        /// <summary>
        /// These lists have no initializer and stay null until assigned.
        /// </summary>
        public List<TransferredCommander> TransferredCommanders;
        public List<GameCriteriaVariable> TransferredVariables;
        public List<TransferredWallet> TransferredWallets;
    }

    [Serializable]
    public class TransferredCommander
    {
        public string Name;
        public List<SkillReference> Skills;
        public List<ArtifactState> Artifacts;
        public List<TroopReference> Troops;
        public List<BacteriaReference> Bacterias;
        public int Experience;
    }

    [Serializable]
    public class TransferredWallet
    {
        /// <summary>
        /// Identifies which team the carried-over resources belong to.
        /// </summary>
        public int TeamId;
        public List<Resource> Resources;
    }
}
