/*
 * Extension helpers that turn a campaign map into loading data and pick which map file to use for
 * a difficulty. A difficulty counts as available only when its entry is non-null and its path is
 * non-empty. When the requested difficulty is not available, the first available one in Easy,
 * Medium, Hard order is used instead.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Server.Adventure.Map.Provider;

namespace SongsOfConquest.Common.Campaign
{
    public static class CampaignMapExtensions
    {
        /// <summary>
        /// The content profile comes from the campaign, while name, type and path come from the
        /// map. A fresh random seed is drawn on every call, so two calls for the same map give
        /// different seeds. Path resolution goes through GetEntry and throws if no difficulty has a
        /// path.
        /// </summary>
        public static MapProviderData GetProviderData(this ICampaignDefinition campaignDefinition, ICampaignMapDefinition mapDefinition, CampaignDifficulty difficulty)
        {
            return new MapProviderData
            {
                name        = mapDefinition.Identifier,
                path        = mapDefinition.Paths.GetEntry(difficulty).path,
                contentProfile = campaignDefinition.ContentProfile,
                levelType   = LevelType.Campaign,
                type  = mapDefinition.Type,
                seed        = RandomSeedGenerator.GenerateUint(),
            };
        }

        public static CampaignDifficulty[] GetAllDifficulties(this ICampaignMapPath path)
        {
            var result = new List<CampaignDifficulty>();

            // The checks run from easiest to hardest, so element 0 of the result is the easiest
            // available difficulty.
            if (path.easy != null)   { if (!string.IsNullOrEmpty(path.easy?.path))   { result.Add(CampaignDifficulty.Easy); } }
            if (path.medium != null) { if (!string.IsNullOrEmpty(path.medium?.path)) { result.Add(CampaignDifficulty.Medium); } }
            if (path.hard != null)   { if (!string.IsNullOrEmpty(path.hard?.path))   { result.Add(CampaignDifficulty.Hard); } }

            return result.ToArray();
        }

        public static ICampaignMapPathEntry GetEntry(this ICampaignMapPath path, CampaignDifficulty difficulty)
        {
            var findAllEntries = GetAllDifficulties(path);

            if (findAllEntries.Length == 0)
            {
                throw new System.Exception($"Campaign does not contain any maps of any difficulty: {path}");
            }

            // Example: if only the hard path is set, the list is [Hard], so a request for Easy or
            // Medium returns the hard entry.
            var backupEntry = GetEntryInternal(path, findAllEntries[0]);

            switch (difficulty)
            {
                case CampaignDifficulty.Easy:   return string.IsNullOrEmpty(path.easy?.path)   ? backupEntry : path.easy;
                case CampaignDifficulty.Medium: return string.IsNullOrEmpty(path.medium?.path) ? backupEntry : path.medium;
                case CampaignDifficulty.Hard:   return string.IsNullOrEmpty(path.hard?.path)   ? backupEntry  : path.hard;

                // Any enum value other than the three handled ones throws.
                default: throw new System.NotImplementedException($"Missing implementation for difficulty: {difficulty}");
            }
        }

        private static ICampaignMapPathEntry GetEntryInternal(ICampaignMapPath path, CampaignDifficulty difficulty)
        {
            switch (difficulty)
            {
                case CampaignDifficulty.Easy:   return path.easy;
                case CampaignDifficulty.Medium: return path.medium;
                case CampaignDifficulty.Hard:   return path.hard;

                default: throw new System.NotImplementedException($"Missing implementation for difficulty: {difficulty}");
            }
        }
    }
}
