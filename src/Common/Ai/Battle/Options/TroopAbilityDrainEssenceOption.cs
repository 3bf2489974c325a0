/*
 * Scores Drain Essence for a candidate position by totalling the essences held by enemies next to
 * that position. The option is thrown away when there is nothing to drain, when a stack of five or
 * more belongs to a team whose essence wallet is always empty, or when a small stack on an
 * essence-using team could wipe out an attackable enemy. The total is then adjusted by stack size,
 * scaled by aggression tier and weighted by DrainEssenceScore.
 */
using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using Fennelia.UtilityAI;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
	public class TroopAbilityDrainEssenceOption : AbstractTroopAbilityOption
	{
		/// <summary>
		/// Drain Essence ability class
		/// </summary>
		public TroopAbilityDrainEssenceOption(ICommonBattleFacade battleFacade, ICommonBattleCommandsFacade commandsFacade, ITroopAbilityUtility abilityUtility) : base(battleFacade, commandsFacade, abilityUtility)
		{
		}

		protected override TroopAbilityType Ability => TroopAbilityType.DrainEssence;
		protected override bool UsePositionConsiderations => true;
		protected override bool UseTargetPosition => false;

		public override bool AlwaysGood => true;

		protected override void InitAbilityConsiderations()
		{
			Consider("(Drain Essence) Use ability", input =>
			{
				var data = input.Targets.Get(Troop);

				// True when the team commander's wallet is not always empty; this flag gates both
				// the big-stack rejection and the small-stack kill check below.
				var essenceConsumer = !BattleFacade.Commanders.GetForTeam(Troop.TeamId).EssenceWallet.AlwaysEmpty;

				if (!essenceConsumer && Troop.Stats.Size >= 5) return UtilityCalculation.ThrowAway;

				Int32 essenceForAlly = 0;
				// Only enemies neighbouring the candidate Position count, not those next to the
				// current tile, and each adds the sum of all its essence amounts.
				foreach (IBattleTroopState enemy in data.AllEnemiesOf)
					if (BattleFacade.Level.AreNeighbors(Position.Value.ToInt2(), enemy.Position.ToInt2()))
						foreach ((EssenceType, Int32) essenceEnemy in enemy.Stats.Essences.GetAllEssences())
							essenceForAlly += essenceEnemy.Item2;

				if (essenceForAlly <= 0) //Dont drain if enemy doesnt have essences
					return UtilityCalculation.ThrowAway;

				if (essenceConsumer && Troop.Stats.Size < 3)
				{
					// For stacks under 3 whose team uses essence, the option is discarded as soon
					// as any enemy attackable from this position could be wiped out.
					foreach (IBattleTroopState enemy in BattleFacade.Level.AllAttackableEnemiesFromPosition(Troop, Position.Value))
					{
						Int32 selfSize = Troop.Stats.Size;
						Int32 enemySize = enemy.Stats.Size;

						if (enemy.GetCanRetaliate())
						{
							Boolean enemyCanMelee = BattleFacade.Level.CanMeleeFromCurrentPosition(enemy, Position.Value);
							if (enemyCanMelee)
							{
								Boolean hasFaeyFire = enemy.Bacterias.Any(x => x.BacteriaType == BacteriaTypes.BacteriaFaeyFireActive);
								if (hasFaeyFire)
								{
									AttackPreview enemyKillPreview = input.BattleFacade.Troops.GetAttackPreview(enemy, Troop, DamageType.Melee, areEnemiesTeleporter: true);
									// A retaliating enemy that can melee this position and has
									// Faey Fire active first removes its average kills from our
									// stack, and only then is our strike previewed.
									selfSize -= enemyKillPreview.KillRange.average;
								}
							}
						}

						if (selfSize > 0)
						{
							AttackPreview selfKillPreview = input.BattleFacade.Troops.GetAttackPreview(Troop, enemy, DamageType.Melee, selfSize, enemy.Stats.Size, areEnemiesTeleporter: true);
							enemySize -= selfKillPreview.KillRange.max;
						}

						if (enemySize <= 0)
						{
							return UtilityCalculation.ThrowAway;
						}
					}
				}

				// Essence above four counts double, and big stacks lose points: 7 essence at size
				// 12 gives 7 + 3 - 2 = 8, while 5 essence at size 20 gives 6 - 6 = 0 and is
				// discarded.
				Single numEssenceScore = essenceForAlly + Math.Max(0, essenceForAlly - 4);
				if (Troop.Stats.Size >= 20)
					numEssenceScore -= 6;
				else if (Troop.Stats.Size >= 15)
					numEssenceScore -= 4;
				else if (Troop.Stats.Size >= 10)
					numEssenceScore -= 2;
				if (numEssenceScore <= 0f)
					return UtilityCalculation.ThrowAway;

				if (data.AggressorData.VeryHighAggression) numEssenceScore *= AbilityMaxScore;
				else if (data.AggressorData.HighAggression) numEssenceScore *= AbilityHighScore;
				else if (data.AggressorData.VeryLowAggression) numEssenceScore *= AbilityMinScore;
				else if (data.AggressorData.LowAggression) numEssenceScore *= AbilityLowScore;
				else numEssenceScore *= AbilityAverageScore;

				UtilityCalculation calc = TakeCalculation(40);
				calc.Score = numEssenceScore * input.Defines.Considerations.Ability.DrainEssenceScore;
				return calc;
			});
		}
	}
}
