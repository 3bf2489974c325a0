/*
 * Counts battle wins separately for each winning commander of a local human team, and completes as
 * soon as any single commander reaches the required number; losses never lower a count.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace SongsOfConquest.Common.Trackers.Adventure
{
	public class MultiKillAchievementTracker : AbstractAchievementTracker
	{
		IClientAdventureFacade _adventureFacade;
		readonly int _winsRequired;
		/// <summary>
		/// Win counts keyed by commander reference, emptied by Reset.
		/// </summary>
		Dictionary<CommanderReference, int> _commanderWins;

		public MultiKillAchievementTracker(int winsRequired, IClientAdventureFacade adventureFacade,
		                     IAchievementManager achievementManager, AchievementName achievementName) :
			base(achievementManager, achievementName)
		{
			_winsRequired = winsRequired;
			_adventureFacade = adventureFacade;

			_commanderWins = new Dictionary<CommanderReference, int>();
		}
		public override bool TrackOnOtherPlayersTurns => false;

		public override void Reset()
		{
			_commanderWins.Clear();
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			FinalizeBattleCommand.Response battleResult = response as FinalizeBattleCommand.Response;
			if (battleResult != null)
			{
				var winner = _adventureFacade.Commanders.Get(battleResult.WinningCommanderId);
				// Empty commanders are skipped, along with null winners and commanders who are not
				// local and human.
				if (winner != null && !winner.GetIsEmpty() && _adventureFacade.Teams.GetIsLocalAndHuman(winner.TeamId))
				{
					// A first win stores 1; later wins add one. With five required, commanders A
					// and B at four each do not complete it, but A's next win reaches 5 and does.
					_commanderWins[winner.Reference] = _commanderWins.TryGetValue(winner.Reference, out int wins) ? wins + 1 : 1;
					if (_commanderWins[winner.Reference] >= _winsRequired)
					{
						Complete();
					}
				}
			}
		}
	}
}
