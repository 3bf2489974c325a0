/*
 * Scores Faey Fire for a candidate position using one of two cases. If the position is the troop's
 * current tile and every melee threat can retaliate and makes a poor target, the score is 1.
 * Otherwise the score grows with the share of enemies that a ranged shot could wipe out, and it is
 * halved when the move target differs from the current tile. When no enemy can be wiped out, the
 * score stays at AbilityMinScore.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Bacterias;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilityFaeyFireOption : AbstractTroopAbilityOption
	{
		public TroopAbilityFaeyFireOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
		{
		}

		protected override TroopAbilityType Ability => TroopAbilityType.FaeyFire;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => true;

		protected override void InitAbilityConsiderations()
		{
			Consider("(Faey Fire) Kill consideration", input =>
			{
				var rangeScore = AbilityMinScore;

				var attackingMelee = false;
				if (Position == Troop.Position)
				{
					var allThreats = BattleFacade.Level.AllEnemiesWithinMeleeAttackRange(Troop);

					var existsThreat = allThreats.Any();
					if (existsThreat) //If there are enemies that tha troop can do melee
					{
						var size = Troop.Stats.Size;
						var evitarMuerte = false;

						// evitarMuerte becomes true if any threat cannot retaliate, would be wiped
						// out by our average melee kills, or would kill fewer of ours on
						// retaliation than we kill of it. Enemies that already have Faey Fire
						// active are skipped.
						foreach (var enemy in allThreats)
						{
							if (!enemy.GetCanRetaliate())
							{
								evitarMuerte = true;
								break;
							}

							var faeyFireActivated = enemy.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.BacteriaFaeyFireActive);
							if (faeyFireActivated)
							{
								continue;
							}

							var damagePreviewAlly = input.BattleFacade.Troops.GetAttackPreview(Troop, enemy, DamageType.Melee, areEnemiesTeleporter: true);
							var enemySizeAfter = enemy.Stats.Size - damagePreviewAlly.KillRange.average;

							if (enemySizeAfter <= 0)
							{
								evitarMuerte = true;
								break;
							}

							var damagePreviewEnemy = input.BattleFacade.Troops.GetAttackPreview(enemy, Troop, DamageType.Melee, enemySizeAfter, size, areEnemiesTeleporter: true);
							if (damagePreviewEnemy.KillRange.average < damagePreviewAlly.KillRange.average)
							{
								evitarMuerte = true;
								break;
							}
						}

						// attackingMelee holds only when no threat set evitarMuerte, and this
						// gives the full score of 1 before the weight is applied.
						if (!evitarMuerte)
							attackingMelee = true;
					}
				}

				if (attackingMelee)
					rangeScore = 1;
				else
				{
					var enemigosThatOurTroopCanKill = BattleFacade.Troops.GetAllEnemiesOf(Troop.TeamId).ToList();
					var numberOfSafeMoves = 0;

					foreach (var enemy in enemigosThatOurTroopCanKill)
					{
						var ourAttackPrediction = BattleFacade.Troops.CalculateDamage(Troop, enemy, DamageType.Ranged, areEnemiesTeleporter: true, ignoreMorale: false, ignoreFatigue: false, ignoreOvermoved: false, distanceDamagePercentage: 0.4f);
		
						if (ourAttackPrediction.SizeAfter <= 0)
							numberOfSafeMoves++;
					}

					if (numberOfSafeMoves > 0)
					{
						// Example: if a ranged shot at 0.4 distance damage wipes out 2 of 5
						// enemies, the score is 0.4 when staying on the current tile (4/4) and 0.2
						// when moving (2/4). AbilityLowScore then acts as a floor.
						var currentSecurityScore = MoveAction.TargetPosition == Troop.Position ? 4 : 2;
						var greedPercentage = (Single) numberOfSafeMoves / enemigosThatOurTroopCanKill.Count;
						var security = (Single) currentSecurityScore / 4f;
						rangeScore = Math.Max(AbilityLowScore, greedPercentage * security);
					}
				}

				var calc = TakeCalculation(40);
				calc.Score = rangeScore * input.Defines.Considerations.Ability.FaeyFireScore;
				return calc;
			});
		}
	}
}
