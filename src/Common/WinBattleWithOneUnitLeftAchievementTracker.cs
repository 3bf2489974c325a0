/*
 * Completes when a kill ends the battle and the surviving troops on both sides add up to exactly
 * one unit.
 */
using System.Linq;
using Fennelia.Networking;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Common
{
	public class WinBattleWithOneUnitLeftAchievementTracker : AbstractAchievementTracker
	{
		private IClientBattleFacade _battleFacade;

		public WinBattleWithOneUnitLeftAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager,
		                                            AchievementName achievementName)
		    : base(achievementManager, achievementName)
		{
		    this._battleFacade = battleFacade;
		}

		public override bool TrackOnOtherPlayersTurns => true;

		public override void Reset()
		{
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			bool isBattleOver;

			if (response is DamageBattleTroopCommand.Response damageResponse
				&& damageResponse.Damage.SizeAfter <= 0
				&& IsBattleOver(_battleFacade, out isBattleOver)
				&& isBattleOver)
			{
				// This sums Stats.Size over all living troops on every team. One living troop of
				// size 1 completes. Two troops of size 1, or one troop of size 2, do not.
				if (_battleFacade.Troops.All.Where(t => t.GetIsAlive()).Sum(t => t.Stats.Size) == 1)
				{
					Complete();
				}
			}
		}
	}
}
