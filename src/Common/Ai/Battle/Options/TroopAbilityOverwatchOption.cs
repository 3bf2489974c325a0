/*
 * Scores Overwatch by counting enemies that could walk into the troop's deadly ranged zone around
 * the move target. The score reaches its maximum at three such enemies and is weighted by
 * OverwatchScore.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using UnityEngine;
using Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilityOverwatchOption : AbstractTroopAbilityOption
	{
		private const Single PotentialTargetsForMaxScore = 3f;

		public TroopAbilityOverwatchOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility) { }

		protected override TroopAbilityType Ability => TroopAbilityType.Overwatch;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => true;

		protected override void InitAbilityConsiderations()
		{
			Consider("(Overwatch) Possible walk-inside-deadly-range targets",
				input =>
				{
					// The elevation at the move target is added to the deadly range, so a higher
					// tile widens the zone checked below.
					var deadlyRange = Troop.Stats.RangedAttack.DeadlyRange.GetValue() + BattleFacade.Level.GetElevation(MoveAction.TargetPosition);

					// An enemy counts only if it is not ranged, is not in a zone of control, and
					// its movement plus the deadly range covers its distance to the move target.
					bool IsNotSafeFromTargetInRange(IBattleTroopState enemy) => !enemy.GetIsRanged() && !BattleFacade.Level.IsInAZoneOfControl(enemy) && BattleFacade.Level.Distance(MoveAction.TargetPosition, enemy.Position) <= enemy.Stats.Movement.GetValue() + deadlyRange;
					var numPotentialTargets = BattleFacade.Troops.GetAllEnemiesOf(Troop.TeamId).Count(IsNotSafeFromTargetInRange);
					// Example: two such enemies give 2 / 3 ≈ 0.67, three or more give 1, and none
					// returns ThrowAway.
					var numPotentialWalkInsideScore = Mathf.Clamp01(numPotentialTargets / PotentialTargetsForMaxScore);

					if (numPotentialWalkInsideScore == 0f)
						return UtilityCalculation.ThrowAway;

					var calc = TakeCalculation(40);

					calc.Score = numPotentialWalkInsideScore * input.Defines.Considerations.Ability.OverwatchScore;

					return calc;
				});
		}
	}
}
