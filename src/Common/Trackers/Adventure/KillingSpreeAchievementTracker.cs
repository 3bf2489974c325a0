/*
 * Counts consecutive battle wins by local human commanders and completes at the required count; a
 * battle lost by a local human commander resets the streak to zero.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace SongsOfConquest.Common.Trackers.Adventure
{
	public class KillingSpreeAchievementTracker : AbstractAchievementTracker
	{
		IClientAdventureFacade _adventureFacade;
		readonly int _winsRequired;
		/// <summary>
		/// Held in memory only and zeroed by Reset.
		/// </summary>
		int _straightWins;

		public KillingSpreeAchievementTracker(int winsRequired, IClientAdventureFacade adventureFacade,
		                     IAchievementManager achievementManager, AchievementName achievementName) :
			base(achievementManager, achievementName)
		{
			_winsRequired = winsRequired;
			_adventureFacade = adventureFacade;
		}
		public override bool TrackOnOtherPlayersTurns => false;

		public override void Reset()
		{
			_straightWins = 0;
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			FinalizeBattleCommand.Response battleResult = response as FinalizeBattleCommand.Response;
			if (battleResult != null)
			{
				var winner = _adventureFacade.Commanders.Get(battleResult.WinningCommanderId);
				var loser = _adventureFacade.Commanders.Get(battleResult.LosingCommanderId);
				// The win is checked first, so if both commanders are local and human the battle
				// counts as a win and the streak is not reset.
				if (winner != null && _adventureFacade.Teams.GetIsLocalAndHuman(winner.TeamId))
				{
					_straightWins++;
					// Example with three required: win, win, loss brings the count back to 0, and
					// three more wins then complete it; battles with no local human side leave the
					// count unchanged.
					if (_straightWins >= _winsRequired)
					{
						Complete();
					}
				}
				else if (loser != null && _adventureFacade.Teams.GetIsLocalAndHuman(loser.TeamId))
				{
					Reset();
				}
			}
		}
	}
}
