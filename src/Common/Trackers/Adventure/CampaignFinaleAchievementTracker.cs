/*
 * Completes an achievement when a local human side wins the last map of a regular internal
 * campaign of the configured faction at the configured difficulty. It uses the same chain of early
 * returns as the campaign progress tracker, with an extra difficulty check, and only the final map
 * in the campaign's list counts.
 */
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace SongsOfConquest.Common.Trackers.Adventure
{
	public class CampaignFinaleAchievementTracker : AbstractAchievementTracker
	{
		FactionTypes _faction;
		CampaignDifficulty _difficulty;
		IClientAdventureFacade _adventureFacade;
		ICampaignManifest _campaignManifest;

		public CampaignFinaleAchievementTracker(FactionTypes faction, CampaignDifficulty difficulty,
			IClientAdventureFacade adventureFacade,
			ICampaignManifest campaignManifest,
			IAchievementManager achievementManager,
			AchievementName achievementName) :
			base(achievementManager, achievementName)
		{
			_faction = faction;
			_difficulty = difficulty;
			_adventureFacade = adventureFacade;
			_campaignManifest = campaignManifest;
		}

		public override bool TrackOnOtherPlayersTurns => true;

		public override void Reset()
		{
			//Nothing to do..
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			WinConditionCompletedCommand.Response winCondition = response as WinConditionCompletedCommand.Response;
			if (winCondition == null)
			{
				return;
			}
			if (_adventureFacade.Level.StartInfo.Mode != AdventureGameMode.Campaign)
			{
				return;
			}
			// Difficulty must match exactly, so wins at any other difficulty are ignored.
			if (_adventureFacade.Level.StartInfo.Campaign.CampaignDifficulty != _difficulty)
			{
				return;
			}
			ICampaignDefinition campaign = _campaignManifest.GetCampaign(_adventureFacade.Level.StartInfo.Campaign.CampaignIdentifier);
			if (campaign.Faction != _faction)
			{
				return;
			}
			if(!(campaign is InternalCampaignDefinition internalCampaign) || internalCampaign.Type != CampaignType.Regular)
			{
				return;
			}
			// Any local human team in the winning partnership is enough.
			if (_adventureFacade.Teams.GetPartnershipByPartnershipId(winCondition.WinningPartnershipId).TeamsInPartnership.Any((int teamId) => _adventureFacade.Teams.GetIsLocalAndHuman(teamId)))
			{
				var completedLevelCampaignMapIdentifier = _adventureFacade.Level.StartInfo.Campaign.CampaignLevelIdentifier;
				// Guards the last-element index against a campaign with no maps.
				if (campaign.Maps.Count > 0)
				{
					// "Last" means last in the Maps list order: in a campaign of five maps, only a
					// win on Maps[4] completes the achievement.
					if (campaign.Maps[campaign.Maps.Count - 1].Identifier == completedLevelCampaignMapIdentifier)
					{
						Complete();
					}	
				}
			}
		}
	}
}
