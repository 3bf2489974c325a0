/*
 * Adds one to progress for each win condition completed by a partnership that contains a local
 * human team, but only in online and hot-seat skirmish games.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace SongsOfConquest.Common.Trackers.Adventure
{
	public class MultiplayerWinsAchievementTracker : AbstractAchievementTracker
	{
		IClientAdventureFacade _adventureFacade;

		public MultiplayerWinsAchievementTracker(IClientAdventureFacade adventureFacade,
			IAchievementManager achievementManager,
			AchievementName achievementName) :
			base(achievementManager, achievementName)
		{
			_adventureFacade = adventureFacade;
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
			// Any other game mode, campaigns included, is ignored.
			if (_adventureFacade.Level.StartInfo.Mode != AdventureGameMode.Online && _adventureFacade.Level.StartInfo.Mode != AdventureGameMode.SkirmishHotseat)
			{
				return;
			}
			foreach (int teamId in _adventureFacade.Teams.GetPartnershipByPartnershipId(winCondition.WinningPartnershipId).TeamsInPartnership)
			{
				if (_adventureFacade.Teams.GetIsLocalAndHuman(teamId))
				{
					// Returning after the first match means a partnership with several local human
					// teams, as in hot-seat play, still adds only one per win.
					this.AddToProgress(1);
					return;
				}
			}
		}
	}
}
