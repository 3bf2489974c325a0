/*
 * Completes when a kill ends the battle before any troop on a tracked team has dealt damage.
 */
using Fennelia.Networking;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Common
{
	public class WinBattleWithoutAttackingAchievementTracker : AbstractAchievementTracker
	{
		private IClientBattleFacade _battleFacade;
		private bool _hasMadeAttack;

		public WinBattleWithoutAttackingAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager,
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

			if (_hasMadeAttack)
				return;

			if (response is DamageBattleTroopCommand.Response damageResponse)
			{
				// The flag only ever turns on, and Reset leaves it alone. Once a tracked troop
				// attacks, every later response returns early at the check above.
				_hasMadeAttack |= IsTrackedPlayerTroop(damageResponse.AttackingTroopId);
				if (!_hasMadeAttack
				    && damageResponse.Damage.SizeAfter <= 0
				    && IsBattleOver(_battleFacade, out isBattleOver)
				    && isBattleOver)
				{
					Complete();
				}
			}
		}

		/// <summary>
		/// A troop id that resolves to no troop counts as untracked, so that damage never sets the
		/// flag.
		/// </summary>
		private bool IsTrackedPlayerTroop(int troopId)
		{
			var troop = _battleFacade.Troops.Get(troopId);

			return troop != null
			       && BattlePlayerStatsManager.ShouldTrackStatsForTeam(_battleFacade, troop.TeamId);
		}
	}
}
