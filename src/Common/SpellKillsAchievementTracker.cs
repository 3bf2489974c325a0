/*
 * Counts kills made by damage that carries one of the configured bacteria types and completes the
 * achievement once the count reaches the target. A kill is counted only when the killed troop's
 * team is not the team whose turn it is. Any battle spell cast sets the count back to zero, so the
 * kills must come between casts.
 */
using UnityEngine;
using Fennelia.Networking;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Common
{
	public class SpellKillsAchievementTracker : AbstractAchievementTracker
	{
		private readonly int _killCount;
		/// <summary>
		/// The accepted kinds are checked with Array.IndexOf, so an empty array means no kill is
		/// ever counted.
		/// </summary>
		private readonly BacteriaTypes[] _bacteriaTypes;
		private IClientBattleFacade _battleFacade;
		private int _currentCount;

		public SpellKillsAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager,
			AchievementName achievementName, int killCount, params BacteriaTypes[] bacteriaTypes)
			: base(achievementManager, achievementName)
		{
			this._battleFacade = battleFacade;
			_killCount = killCount;
			_bacteriaTypes = bacteriaTypes;
		}

		public override bool TrackOnOtherPlayersTurns => false;

		public override void Reset()
		{
			_currentCount = 0;
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			// Reset spell count on any other spell being cast
			if (response is CastBattleSpellCommand.Response)
			{
				Reset();
				return;
			}

			var damageResponse = response as DamageBattleTroopCommand.Response;
			if (damageResponse == null)
				return;

			BacteriaTypes? bacteriaTypes;
			// HealthAfter of zero or below counts as a kill. With _killCount 3, three such kills
			// and no spell cast between them reach Complete on the third.
			if (damageResponse.Damage.HealthAfter <= 0
				&& damageResponse.TryGetBacteriaType(out bacteriaTypes)
				&& System.Array.IndexOf(_bacteriaTypes, bacteriaTypes.Value) >= 0)
			{
				// Ensure that the kill was on the enemy team
				var stateId = damageResponse.Damage.StateId;
				var state = _battleFacade.Troops.Get(stateId);
				var teamId = state.TeamId;
				// A troop on the current team is skipped, so the tracked player's own losses are
				// never counted.
				if (_battleFacade.Teams.Current.Id == teamId)
					return;

				_currentCount++;
				if (_currentCount >= _killCount)
				{
					Complete();
				}
			}
		}
	}
}
