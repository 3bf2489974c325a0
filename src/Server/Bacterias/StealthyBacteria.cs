/*
 * Troop bacteria that, once enabled, adds a configured list of other bacteria to its troop, tagged
 * with its own reference as parent. It removes them again when it is disabled or after the troop
 * attacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Common.Gamestate;
using Fennelia.Grid;

using Zenject;

namespace SongsOfConquest.Server.Bacterias
{
	public class StealthyBacteria : AbstractBattleTroopBacteria
	{
		private List<BacteriaDef> _bacteriasToAddAtStart = new();
		/// <summary>
		/// True between HandleEnabled and the next removal, so a second disable or attack after
		/// removal does nothing.
		/// </summary>
		private bool _addedBacterias = false;

		public StealthyBacteria(List<BacteriaDef> bacteriasToAddAtStart, IServerBattleFacade battleFacade) : base(battleFacade)
		{
			if (bacteriasToAddAtStart == null)
			{
				throw new ArgumentNullException(nameof(bacteriasToAddAtStart));
			}
			_bacteriasToAddAtStart = bacteriasToAddAtStart;
		}

		protected override void HandleEnabled()
		{
			_addedBacterias = true;
			var caster = _battleFacade.Commanders.Get(BattleTroop.CommanderId);
			for (var i = 0; i < _bacteriasToAddAtStart.Count; i++)
			{
				var b = _bacteriasToAddAtStart[i];
				// Passing _bacteriaReference as the last argument is what lets
				// RemoveAddedBacterias find these later by ParentId. Caster level and spell damage
				// power are read once, at enable time.
				BacteriaSystemChangeSet.AddBacteria(BattleTroop.Id, BattleTroop.GetType(), b.BacteriaType,
				                                    new BacteriaDuration(b.Duration.Type, b.Duration.Duration),
				                                    new BacteriaCasterInformation { ScalingLevel = caster.Level, SpellDamagePowerPercent = caster.Stats.SpellDamagePowerPercent.GetValue() }, _bacteriaReference);
			}
		}

		protected override void HandleDisabled()
		{
			RemoveAddedBacterias();
		}

		protected override void HandleDidAttack(AttackTrigger attackTrigger, DamageResult damageResponse)
		{
			RemoveAddedBacterias();
		}

		private void RemoveAddedBacterias()
		{
			if (_addedBacterias && BattleTroop != null)
			{
				// Matching on ParentId removes only the bacteria this instance added, not other
				// bacteria of the same type on the troop.
				var troopBacterias = BattleTroop.Bacterias.Where(x => x.ParentId == _bacteriaReference.Id).ToArray();
				for (var i = 0; i < troopBacterias.Length; i++)
				{
					var b = troopBacterias[i];
					BacteriaSystemChangeSet.RemoveBacteria(BattleTroop.Id, BattleTroop.GetType(), b);
				}
			}
			_addedBacterias = false;
		}
	}
}
