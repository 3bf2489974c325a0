/*
 * Completes when a SwapPosition cast and poison-cloud damage to a non-local troop both happen, and
 * that troop is one of the swap targets or teleported troops. Three pieces of state are kept
 * across commands until Reset: the swapped flag, the valid flag and the set of target ids. Casting
 * any other spell clears all three. The check runs after the cast is handled and again after the
 * damage, so the two events may come in either order.
 */
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Common.Battle;

namespace SongsOfConquest.Common
{
	public class SwapIntoPoisonCloudAchievementTracker : AbstractAchievementTracker
	{
		private IClientBattleFacade _battleFacade;
		private bool _isSwapped = false;
		private bool _isValid = false;
		/// <summary>
		/// Holds the ids of troops that were teleported or hit by a swap. Only Reset clears this
		/// set.
		/// </summary>
		private HashSet<int> _targetIds = new HashSet<int>();

		public SwapIntoPoisonCloudAchievementTracker(IClientBattleFacade battleFacade, IAchievementManager achievementManager,
			AchievementName achievementName)
			: base(achievementManager, achievementName)
		{
			this._battleFacade = battleFacade;
		}

		public override bool TrackOnOtherPlayersTurns => false;

		public override void Reset()
		{
			_isSwapped = false;
			_isValid = false;
			_targetIds.Clear();
		}

		public override void CommandExecuted(ICommandResponse response)
		{
			var teleportResponse = response as TeleportBattleTroopCommand.Response;
			if (teleportResponse != null)
			{
				// Teleported troops are added even before any swap has been cast.
				foreach (var entry in teleportResponse.Entries)
				{
					_targetIds.Add(entry.Id);
				}
			}

			var castResponse = response as CastBattleSpellCommand.Response;
			if (castResponse != null)
			{
				if (castResponse.Spell != SpellTypes.SwapPosition)
				{
					Reset();
					return;
				}

				_isSwapped = true;
				foreach (var target in castResponse.CastResponse.TargetsAffected)
				{
					_targetIds.Add(target.Id);
				}
			}

			// This check catches the case where the poison damage came first and the swap cast
			// arrives later, which completes at once.
			if (_isSwapped && _isValid)
			{
				Complete();
				return;
			}

			var damageResponse = response as DamageBattleTroopCommand.Response;
			if (damageResponse == null)
				return;

			BacteriaTypes? bacteriaTypes;
			if (!damageResponse.TryGetBacteriaType(out bacteriaTypes))
				return;

			// Only damage from PoisonCloud, MyconidSlimeCloud or AoEPoisonCloud counts.
			if (bacteriaTypes != BacteriaTypes.PoisonCloud &&
			    bacteriaTypes != BacteriaTypes.MyconidSlimeCloud &&
			    bacteriaTypes != BacteriaTypes.AoEPoisonCloud)
				return;

			int stateId = damageResponse.Damage.StateId;
			var state = _battleFacade.Troops.Get(stateId);
			int teamId = state.TeamId;
			var isLocalTeam = _battleFacade.Teams.GetIsLocal(teamId);
			if (isLocalTeam)
				return;

			foreach (int targetId in _targetIds)
			{
				if (targetId == stateId)
				{
					// Once set, the valid flag stays true until Reset.
					_isValid = true;
					break;
				}
			}

			if (_isSwapped && _isValid)
			{
				Complete();
			}
		}
	}
}
