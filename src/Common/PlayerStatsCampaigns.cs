/*
 * Keeps one best-result record per campaign map, keyed by the pair of campaign id and map id, on
 * top of the domain statistics inherited from the base class. A completion report either creates
 * the record or overwrites it when the new run beats the stored one. Lookups scan the list
 * linearly, and all of a campaign's records can be removed at once.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common.Campaign;
using UnityEngine;

namespace SongsOfConquest.Common
{
    [Serializable]
    public class PlayerStatsCampaigns : PlayerStatsDomain, IPlayerStatsCampaigns
    {
        [SerializeField] private List<PlayerStatsCampaignMap> campaignMaps = new List<PlayerStatsCampaignMap>();

        /// <summary>
        /// Returns the stored record when found; otherwise it returns a new record that is not
        /// added to the list, so changes made to it are not kept.
        /// </summary>
        public PlayerStatsCampaignMap GetMapStats(string campaignId, string mapId)
        {
            foreach (PlayerStatsCampaignMap entry in campaignMaps)
            {
                if (entry.campaignId == campaignId && entry.mapId == mapId)
                {
                    return entry;
                }
            }

            return new PlayerStatsCampaignMap(campaignId, mapId);
        }

        public bool TryGetCampaignMapStats(string campaignId, string mapId, out PlayerStatsCampaignMap stats)
        {
            foreach (PlayerStatsCampaignMap entry in campaignMaps)
            {
                if (entry.campaignId == campaignId && entry.mapId == mapId)
                {
                    stats = entry;
                    return true;
                }
            }

            stats = null;
            return false;
        }

        public void ReportCampaignMapCompleted(string campaignId, string mapId, CampaignDifficulty difficulty, int rounds, bool allObjectivesCompleted)
        {
            if (TryGetCampaignMapStats(campaignId, mapId, out PlayerStatsCampaignMap stats))
            {
                // A run is better if its difficulty has a higher enum value, or the same
                // difficulty with fewer rounds. A stored run at difficulty 1 in 20 rounds is
                // replaced by difficulty 1 in 15, but not by difficulty 0 in 10. All fields,
                // allObjectivesCompleted included, then come from the winning run.
                bool isNewBestReward = (int) difficulty > (int) stats.difficulty || (difficulty == stats.difficulty && rounds < stats.rounds);
                if (isNewBestReward)
                {
                    stats.difficulty = difficulty;
                    stats.rounds = rounds;
                    stats.allObjectivesCompleted = allObjectivesCompleted;
                    stats.timestamp = DateTime.Now.Ticks;
                }
            }
            else
            {
                campaignMaps.Add(new PlayerStatsCampaignMap(campaignId, mapId)
                {
                    difficulty = difficulty,
                    rounds = rounds,
                    allObjectivesCompleted = allObjectivesCompleted,
                    timestamp = DateTime.Now.Ticks
                });
            }
        }

        public void DeleteCampaignStats(string campaignId)
        {
            int i = 0;
            // The index only advances when nothing was removed, because RemoveAt shifts the next
            // entry into slot i. For [A, A, B], removing A checks index 0 three times and leaves
            // [B].
            while (i < campaignMaps.Count)
            {
                if (campaignMaps[i].campaignId == campaignId)
                {
                    campaignMaps.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
    }
}
