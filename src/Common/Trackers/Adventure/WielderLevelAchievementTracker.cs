/*
 * Completes when experience gained by a local human commander brings them to at least the
 * configured level.
 */
using Fennelia.Networking;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Levels;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace SongsOfConquest.Common.Trackers.Adventure
{
	public class WielderLevelAchievementTracker : AbstractAchievementTracker
	{
		readonly IClientAdventureFacade _adventureFacade;

		readonly int _level;

		public WielderLevelAchievementTracker(IClientAdventureFacade adventureFacade,
		                     IAchievementManager achievementManager, AchievementName achievementName, int level) :
			base(achievementManager, achievementName)
		{
			_level = level;
			_adventureFacade = adventureFacade;
		}
		public override bool TrackOnOtherPlayersTurns => true;

		public override void Reset()
		{
			//Nothing to do..
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			AddCommanderXPCommand.Response xpResponse = response as AddCommanderXPCommand.Response;
			// Only responses that report at least one gained level are examined.
			if (xpResponse != null && xpResponse.LevelsGained > 0)
			{
				var commander = _adventureFacade.Commanders.Get(xpResponse.CommanderId);
				// The level is computed from total experience rather than from LevelsGained, so a
				// jump from level 9 to 11 still completes a target of 10.
				if (CommanderLevelUtility.GetLevelFromExperience(commander.Stats.Experience) >= _level)
				{
					if (_adventureFacade.Teams.GetIsLocalAndHuman(commander.TeamId))
					{
						Complete();	
					}
				}
			}
		}
	}
}
