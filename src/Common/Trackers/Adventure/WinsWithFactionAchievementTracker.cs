/*
 * Outside campaigns, adds one to progress for each win condition completed by a partnership in
 * which a team that is neither remote nor AI plays the configured faction.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace SongsOfConquest.Common.Trackers.Adventure
{
	public class WinsWithFactionAchievementTracker : AbstractAchievementTracker
	{
		IClientAdventureFacade _adventureFacade;
		FactionTypes _faction;

		public WinsWithFactionAchievementTracker(IClientAdventureFacade adventureFacade,
			IAchievementManager achievementManager,
			AchievementName achievementName, FactionTypes faction) :
			base(achievementManager, achievementName)
		{
			_adventureFacade = adventureFacade;
			_faction = faction;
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
			if (_adventureFacade.Level.StartInfo.Mode == AdventureGameMode.Campaign)
			{
				return;
			}
			foreach (int teamId in _adventureFacade.Teams.GetPartnershipByPartnershipId(winCondition.WinningPartnershipId).TeamsInPartnership)
			{
				// The test is "not remote or AI", which is not the local-and-human test used by
				// the other trackers.
				if (!_adventureFacade.Teams.GetIsRemoteOrAI(teamId))
				{
					// The faction enum is cast to int and compared with the team's FactionIndex;
					// returning after the first match keeps it to one per win.
					if (_adventureFacade.Teams.Get(teamId).FactionIndex == (int)_faction)
					{
						AddToProgress(1);
						return;
					}
				}
			}
		}
	}
}
