/*
 * Raises a campaign-progress achievement when a local human side wins a map in a regular internal
 * campaign of the configured faction. CommandExecuted passes each response through a chain of
 * early returns: it must be a win response, in campaign mode, for the right faction, in a regular
 * internal campaign. Progress is then set from the won map's position in that campaign.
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
	public class CampaignAchievementTracker : AbstractAchievementTracker
	{
		FactionTypes _faction;
		IClientAdventureFacade _adventureFacade;
		ICampaignManifest _campaignManifest;

		public CampaignAchievementTracker(FactionTypes faction,
			IClientAdventureFacade adventureFacade,
			ICampaignManifest campaignManifest,
			IAchievementManager achievementManager,
			AchievementName achievementName) :
			base(achievementManager, achievementName)
		{
			_faction = faction;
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
			ICampaignDefinition campaign = _campaignManifest.GetCampaign(_adventureFacade.Level.StartInfo.Campaign.CampaignIdentifier);
			if (campaign.Faction != _faction)
			{
				return;
			}
			if(!(campaign is InternalCampaignDefinition internalCampaign) || internalCampaign.Type != CampaignType.Regular)
			{
				return;
			}
			// The win counts if any team in the winning partnership is local and human, so a win
			// by an allied partnership that includes the player also counts.
			if (_adventureFacade.Teams.GetPartnershipByPartnershipId(winCondition.WinningPartnershipId).TeamsInPartnership.Any((int teamId) => _adventureFacade.Teams.GetIsLocalAndHuman(teamId)))
			{
				var completedLevelCampaignMapIdentifier = _adventureFacade.Level.StartInfo.Campaign.CampaignLevelIdentifier;
				// Maps are matched by identifier; an identifier that is not in the list gives -1
				// and sets nothing.
				var levelIndex = campaign.Maps.FindIndex((ICampaignMapDefinition map) => map.Identifier == completedLevelCampaignMapIdentifier);
				if (levelIndex >= 0)
				{	
					// Progress is one-based and absolute: winning the third map (index 2) sets
					// progress to 3.
					this.SetProgress(levelIndex + 1);
				}
			}
		}
	}
}
