/*
 * Completes when a kill ends the battle before any command has arrived during a turn whose team is
 * not tracked.
 */
using Fennelia.Networking;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Common
{
	public class WinBattleBeforeEnemyTurnAchievementTracker : AbstractAchievementTracker
	{
		private IClientBattleFacade _battleFacade;
		private bool _enemyHasHadTurn;

		public WinBattleBeforeEnemyTurnAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager,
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

			// This flag only ever turns on. Because Reset is empty, it stays true for the
			// tracker's whole life.
			_enemyHasHadTurn |= !BattlePlayerStatsManager.ShouldTrackStatsForCurrentTeam(_battleFacade);

			// The kill must bring SizeAfter to zero or below, and IsBattleOver must both succeed
			// and report the battle over.
			if (!_enemyHasHadTurn
			    && response is DamageBattleTroopCommand.Response damageResponse
			    && damageResponse.Damage.SizeAfter <= 0
			    && IsBattleOver(_battleFacade, out isBattleOver)
			    && isBattleOver)
			{
				Complete();
			}
		}
	}
}
