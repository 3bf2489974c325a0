/*
 * Each time a local human commander wins a battle, recounts from the player's stored stats how
 * many base-game skirmish commanders have at least one victory, and sets that count as progress.
 */
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace SongsOfConquest.Common.Trackers.Adventure
{
	public class FullHouseAchievementTracker : AbstractAchievementTracker
	{
		IClientAdventureFacade _adventureFacade;
		IPlayerStatsReader _playerStats;
		IWielderLookup _wielderLookup;

		public FullHouseAchievementTracker(IClientAdventureFacade adventureFacade, IPlayerStatsReader playerStats,
			IWielderLookup wielderLookup, IAchievementManager achievementManager, AchievementName achievementName) :
			base(achievementManager, achievementName)
		{
			_playerStats = playerStats;
			_wielderLookup = wielderLookup;
			_adventureFacade = adventureFacade;
		}

		public override bool TrackOnOtherPlayersTurns => true;

		public override void Reset()
		{
			// Nothing to do..
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			FinalizeBattleCommand.Response battleResult = response as FinalizeBattleCommand.Response;
			if (battleResult != null)
			{
				var winner = _adventureFacade.Commanders.Get(battleResult.WinningCommanderId);
				// A null winner, or one whose team is not local and human, leaves progress
				// untouched.
				if (winner != null && _adventureFacade.Teams.GetIsLocalAndHuman(winner.TeamId))
				{
					// The stats combine online, offline and campaign play, so a victory in any of
					// these modes counts.
					var playerStats = _playerStats.ReadonlyStats.GetCombinedCommanderStats(includeOnline: true, includeOffline: true, includeCampaigns: true);
					// Example: three commanders from the skirmish list with victories plus one
					// commander outside the list gives progress 3.
					SetProgress(playerStats.Count(cs => cs.Victories > 0 && _wielderLookup.BaseGameSkirmishCommanders.Contains(cs.Commander)));
				}
			}
		}
	}
}
