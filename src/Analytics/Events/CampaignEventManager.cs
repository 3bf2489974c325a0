/*
 * Reports campaign map starts and ends to the analytics service, and keeps a per-player count of
 * the distinct campaigns begun. Both public methods return early unless this side is hosting and
 * the level's start mode is Campaign; the start method also skips any level whose LoadCount is
 * above zero. Campaign facts come from the level's start info and the campaign manifest, and the
 * map number comes from GetMapNumber. End statistics come from team 0. The started count and one
 * flag per campaign identifier are kept in IPlayerPrefs under fixed keys, not in fields.
 */
using Fennelia.Analytics;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Analytics.Events
{
    public class CampaignEventManager : ICampaignEvents
    {
        private readonly ILavaAnalytics _lavaAnalytics;
        private readonly AnalyticsUtilities _utilities;
        private readonly ICampaignManifest _manifest;
        private readonly IPlayerPrefs _playerPrefs;
        private readonly ILog _log;

        public CampaignEventManager(ILavaAnalytics lavaAnalytics, AnalyticsUtilities utilities, ICampaignManifest manifest, IPlayerPrefs playerPrefs, ILog log)
        {
            _lavaAnalytics = lavaAnalytics;
            _utilities = utilities;
            _manifest = manifest;
            _playerPrefs = playerPrefs;
            _log = log;
        }

        public void CampaignMapStarted(IGame game, IClientAdventureFacade adventureFacade)
        {
            // Any LoadCount above zero sends no start event. The end event has no such check and
            // reports load_count instead.
            if (adventureFacade.LoadCount > 0)
            {
                return;
            }

            // A side that is not hosting sends nothing.
            if (!game.isHosting)
            {
                return;
            }

            if (adventureFacade.Level.StartInfo.Mode != AdventureGameMode.Campaign)
            {
                return;
            }

            var map = adventureFacade.Level.GetMap();

            var campaignInfo = adventureFacade.Level.StartInfo.Campaign;

            // As in the end event, the campaign may be null here, and campaign_type then becomes
            // an empty string.
            var campaign = _manifest.GetCampaign(campaignInfo.CampaignIdentifier);

            //Track how many campaign we have started
            int campaignStartedOrder = 0;
            // campaignStartedOrder stays 0 for an identifier that is already flagged, so every
            // later start of that campaign sends campaign_start_order 0.
            if (!HasStartedCampaign(campaignInfo.CampaignIdentifier))
            {
                // Read-modify-write through player prefs: with a stored count of 2, a new campaign
                // stores 3, and 3 becomes its order.
                CampaignsStartedCount = CampaignsStartedCount + 1;
                campaignStartedOrder = CampaignsStartedCount;
                // Once the identifier is flagged, HasStartedCampaign returns true for it, so each
                // identifier raises the count only once.
                MarkCampaignStarted(campaignInfo.CampaignIdentifier);

                // The ordinal word is used only in the log line below. Every order above ten falls
                // to the default label.
                string start = campaignStartedOrder switch
                {
                    1 => "first",
                    2 => "second",
                    3 => "third",
                    4 => "fourth",
                    5 => "fifth",
                    6 => "sixth",
                    7 => "seventh",
                    8 => "eight",
                    9 => "ninth",
                    10 => "tenth",
                    _ => "billionth",
                };

                _log.Info($"{campaignInfo.CampaignIdentifier} campaign started, this is your {start} campaign.");
            }

            // campaign_progress is the number that GetMapNumber pulls from the map's path name.
            var startEvent = new CampaignMapStartedEvent()
            {
                campaign_identifier = campaignInfo.CampaignIdentifier,
                campaign_progress = GetMapNumber(map),
                campaign_difficulty = campaignInfo.CampaignDifficulty.ToString(),
                campaign_type = campaign?.Type.ToString() ?? "",
                campaign_start_order = campaignStartedOrder,

                client_experience = _utilities.CurrentClientExperience.ToString(),
            };
            _lavaAnalytics.SendVitalEvent(startEvent);
        }

        public void CampaignMapEnded(IGame game, IClientAdventureFacade adventureFacade, GameOverReason reason)
        {
            // Uses the same hosting and Campaign-mode checks as the start event, but reloaded
            // levels are still reported.
            if (!game.isHosting)
            {
                return;
            }

            if (adventureFacade.Level.StartInfo.Mode != AdventureGameMode.Campaign)
            {
                return;
            }

            var map = adventureFacade.Level.GetMap();
            var campaignInfo = adventureFacade.Level.StartInfo.Campaign;
            var campaign = _manifest.GetCampaign(campaignInfo.CampaignIdentifier);

            // All statistics come from team index 0, and bestWielder is the first commander that
            // GetBestForTeam returns for that team.
            var team = adventureFacade.Teams.Get(0);
            var greatestArmyValue = team.Statistics.GetHighestArmyValue();
            var battleCount = team.Statistics.GetTotalNumberOfBattles();
            var winRatio = team.Statistics.GetBattleWinPercent();
            var quickBattleRatio = team.Statistics.GetQuickBattlePercent();
            var maxIncome = team.Statistics.GetMaxResourceIncome(SongsOfConquest.Common.Economy.ResourceType.Gold);
            var maxUnspent = team.Statistics.GetMaxUnspentResources(SongsOfConquest.Common.Economy.ResourceType.Gold);
            var bestWielder = adventureFacade.Commanders.GetBestForTeam(0, 1).First();
            var minutes = adventureFacade.SecondsPassed / 60;

            var endEvent = new CampaignMapEndedEvent()
            {
                campaign_identifier = campaignInfo.CampaignIdentifier,
                campaign_progress = GetMapNumber(map),
                campaign_difficulty = campaignInfo.CampaignDifficulty.ToString(),
                campaign_type = campaign?.Type.ToString() ?? "",
                turn_count = adventureFacade.Teams.CurrentRound + 1,
                game_over_reason = reason.ToString(),
                client_experience = _utilities.CurrentClientExperience.ToString(),
                greatest_army_value = greatestArmyValue,
                battle_count = battleCount,
                battle_win_ratio = winRatio,
                battle_quick_battle_ratio = quickBattleRatio,
                max_gold_income = maxIncome,
                max_gold_unspent = maxUnspent,
                best_wielder_level = bestWielder.Level,
                best_wielder_command = bestWielder.GetLevelOfSkill(SkillTypes.Command),
                minutes_passed = minutes,
                last_battle_location = $"{team.Statistics.LastBattleLocation.x}x{team.Statistics.LastBattleLocation.y}",
                last_battle_encounter_name = team.Statistics.LastBattleEncounterName,
                load_count = adventureFacade.LoadCount
            };
            _lavaAnalytics.SendVitalEvent(endEvent);
        }

        /// <summary>
        /// Takes the first run of digits in the map's path name, so a name whose first digits are
        /// 12 gives 12. A name with no digits, or with digits too long for an int, fails the parse
        /// and gives 0.
        /// </summary>
        private static int GetMapNumber(MapFormat mapFormat)
        {
            // Convert the identifier to a number
            var match = Regex.Match(mapFormat.Metadata.PathName, @"\d+");
            // If we have a valid number we use that instead
            if (!int.TryParse(match.Value, out int result))
            {
                result = 0;
            }
            if (result > 100)
            {
                // A result above 100 is cut to its first digit, so 305 becomes 3. Exactly 100 is
                // kept.
                result = int.TryParse(result.ToString().FirstOrDefault().ToString(), out int first) ? first : result;
            }
            return result;
        }

        /// <summary>
        /// Backed by player prefs under CampaignsStartedCountKey. Reading gives 0 until a value has
        /// been stored.
        /// </summary>
        private int CampaignsStartedCount
        {
            set => _playerPrefs.SetInt(CampaignsStartedCountKey, value);
            get => _playerPrefs.GetInt(CampaignsStartedCountKey, 0);
        }

        private const string CampaignsStartedCountKey = "CampaignEventManager_CampaignsStartedCount";
        /// <summary>
        /// A campaign identifier is appended to this prefix, which gives a separate boolean flag
        /// for each campaign.
        /// </summary>
        private const string CampaignsStartedIdentifierKey = "CampaignEventManager_CampaignsStartedIdentifier_";

        private bool HasStartedCampaign(string identifier)
        {
            return _playerPrefs.GetBool(CampaignsStartedIdentifierKey + identifier, false);
        }
        private void MarkCampaignStarted(string identifier)
        {
            _playerPrefs.SetBool(CampaignsStartedIdentifierKey + identifier, true);
        }
    }
}
