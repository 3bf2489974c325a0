/*
 * Estimates army strength and maps the ratio between two armies onto ThreatLevel bands. An army's
 * value sums three parts. Each troop scores its normalized cost times stack size, scaled by the
 * ratio of its current-stat to original-stat score, capped at 1.5. Extra troop references count
 * cost times size. The essence score weights the commander's and troops' essences by the
 * commander's matching skill levels. GetThreatLevel divides the defending value by the attacking
 * value and picks the first band whose threshold covers the ratio; the same thresholds feed
 * normalized values and a win-probability estimate.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Common
{
	public class ThreatLevelUtility : IThreatLevelUtility
	{
		/// <summary>
		/// Each skill-weighted essence point counts as this much damage before the commander's
		/// spell-damage boost.
		/// </summary>
		private const float AverageDamagePerEssence = 40;
		
		private readonly ITroopLookup _troopLookup;
		private readonly IWielderLookup _wielderLookup;

		public ThreatLevelUtility(ITroopLookup troopLookup, IWielderLookup wielderLookup)
		{
			_troopLookup = troopLookup;
			_wielderLookup = wielderLookup;
		}

		/// <summary>
		/// This takes into account non-combatants, so it's not the best for delineating threat. This function
		/// should be used for AI decision making directly, but <see cref="GetThreatLevel"/> should be used for AI
		/// threat delineation.
		/// </summary>
		public float GetThreatValue(
			ICommanderState commander, IEnumerable<ICommonTroopState> troops,
			IEnumerable<TroopReference> extraTroops = null, float troopModifier = 1f)
		{
			// troopModifier scales troop and extra-troop values only, never the essence score.
			return GetArmyValue(troops, troopModifier) + GetArmyValue(extraTroops, troopModifier) +
			       GetEssenceScore(commander, troops);
		}

		public ThreatLevelPayload GetThreatLevel(
			ICommanderState attackingCommander, IEnumerable<ICommonTroopState> attackingTroops,
			ICommanderState defendingCommander, IEnumerable<ICommonTroopState> defendingTroops,
			IEnumerable<TroopReference> attackingExtraTroops = null, IEnumerable<TroopReference> defendingExtraTroops = null)
		{
			// Both sides are scored with the default troop modifier of 1.
			float attackingThreatValue = GetThreatValue(attackingCommander, attackingTroops,
				attackingExtraTroops);
			float defendingThreatValue = GetThreatValue(defendingCommander, defendingTroops,
				defendingExtraTroops);
			return GetThreatLevel(attackingThreatValue, defendingThreatValue);
		}

		public ThreatLevelPayload GetThreatLevel(float attackingThreatValue, float defendingThreatValue)
		{
			// The private overload takes the defending value first; its ratio is defending over
			// attacking, so a larger result means a stronger defender.
			var threatLevel = GetThreatLevel(defendingThreatValue, attackingThreatValue,
				out float threatValue);
			return new ThreatLevelPayload
			{
				threatLevel = threatLevel,
				threatValue = threatValue
			};
		}

		public float ProbabilityToWin(ThreatLevel attackerPerceivedThreatLevel, AiDifficulty defenderDifficulty,
			ThreatLevel defenderPerceivedThreatLevel, AiDifficulty attackerDifficulty, out bool consideredAutomaticWin)
		{
			// The defender's perceived level, read against the attacker's difficulty, gives a
			// min/max range; if even its max is at most 1, the attacker is treated as a certain
			// winner.
			var defenderObfuscation = defenderPerceivedThreatLevel.GetThreatLevelDeathPercent(attackerDifficulty);
			if (defenderObfuscation.max <= 1f)
			{
				consideredAutomaticWin = true;
				return 1f;
			}

			// Equal perceived levels short-circuit to an even chance.
			if (attackerPerceivedThreatLevel == defenderPerceivedThreatLevel)
			{
				consideredAutomaticWin = false;
				return 0.5f;
			}

			// InverseLerp gives where 1 falls within [min,max], clamped to 0..1, e.g. min 0.5 and
			// max 1.5 give 0.5. The attacker's own range is inverted, the product is clamped, and
			// 0.99 or more counts as an automatic win.
			float probability = Mathf.InverseLerp(defenderObfuscation.min, defenderObfuscation.max, 1f);
			var attackerScore = attackerPerceivedThreatLevel.GetThreatLevelDeathPercent(defenderDifficulty);
			float attackerProbability = 1f - Mathf.InverseLerp(attackerScore.min, attackerScore.max, 1f);
			float combinedProbability = Mathf.Clamp01(probability * attackerProbability);
			consideredAutomaticWin = combinedProbability >= 0.99f;
			return combinedProbability;
		}

		public float GetArmyValue(IEnumerable<ICommonTroopState> troops, float troopModifier = 1f)
		{
			// A null sequence counts as zero; a modifier of 0.5 halves every troop's value.
			if (troops == null)
				return 0;
			float value = 0;
			foreach (var troopState in troops)
			{
				value += GetTroopValue(troopState) * troopModifier;
			}

			return value;
		}

		private float GetArmyValue(IEnumerable<TroopReference> troops, float troopModifier = 1f)
		{
			// Bare references are summed the same way, valued from cost and size alone.
			if (troops == null)
				return 0;
			float value = 0;
			foreach (var troopState in troops)
			{
				value += GetTroopValue(troopState) * troopModifier;
			}

			return value;
		}

		private float GetTroopValue(ICommonTroopState troopState)
		{
			if (troopState == null)
				return 0;
			// The score is computed from original and from current stats, and only their ratio is
			// used, so buffs raise the value by at most 50% while debuffs have no lower bound.
			int troopCost = _troopLookup.GetDefinition(troopState.Reference).Cost.GetNormalizedValue();
			bool isRanged = troopState.GetIsRanged();
			float minTroopValue = GetTroopValue(isRanged, troopCost, troopState.Stats.Damage.OriginalValue, troopState.Stats.MeleeAttack.Offense.OriginalValue,
				troopState.Stats.RangedAttack.Offense.OriginalValue, troopState.Stats.MaxHealth.OriginalValue, troopState.Stats.Defense.OriginalValue, troopState.Stats.Attacks.OriginalValue,
				troopState.Stats.Retaliations.OriginalValue, troopState.Stats.AttacksOfOpportunity.OriginalValue,
				troopState.Stats.Initiative.OriginalValue, troopState.Stats.Movement.OriginalValue,
				troopState.Stats.DamageMultiplier.OriginalValue,
				troopState.Stats.RangedAttack.ResistancePercent.OriginalValue,
				troopState.Stats.MeleeAttack.ResistancePercent.OriginalValue);
			float defValue = GetTroopValue(isRanged, troopCost, troopState.Stats.Damage.GetValue(), troopState.Stats.MeleeAttack.Offense.GetValue(),
				troopState.Stats.RangedAttack.Offense.GetValue(), troopState.Stats.MaxHealth.GetValue(), troopState.Stats.Defense.GetValue(),
				troopState.Stats.Attacks.GetValue(), troopState.Stats.Retaliations.GetValue(), troopState.Stats.AttacksOfOpportunity.GetValue(),
				troopState.Stats.Initiative.GetValue(), troopState.Stats.Movement.GetValue(),
				troopState.Stats.DamageMultiplier.GetValue(),
				troopState.Stats.RangedAttack.ResistancePercent.GetValue(),
				troopState.Stats.MeleeAttack.ResistancePercent.GetValue());
			float increase = math.min(1.5f, defValue / minTroopValue);
			// Cost 100, current score 1.2 times the original, stack of 10: 100 * 1.2 * 10 = 1200.
			return troopCost * increase * troopState.Stats.Size;
		}

		private float GetTroopValue(TroopReference troopReference)
		{
			// Empty stacks return before the definition lookup.
			if (troopReference.Size == 0)
				return 0;
			int troopCost = _troopLookup.GetDefinition(troopReference).Cost.GetNormalizedValue();
			return troopCost * troopReference.Size;
		}

		private static float GetTroopValue(bool isRanged, int troopCost, MinMax damage, int meleeOffense, int rangedOffense, int health, int defense, int attacks,
			int retaliations, int attacksOfOpportunity, int initiative, int movement, int damageMultiplier = 0,
			int rangedResistance = 0, int meleeResistance = 0)
		{
			// Each resistance percent point counts as a quarter of a defense point.
			float resistanceBonus = (rangedResistance + meleeResistance) * 0.25f;
			// Min plus max is twice the average; only melee halves it, so ranged troops keep
			// double weight on damage.
			float damageAverage = damage.min + damage.max;
			if (!isRanged)
			{
				damageAverage *= 0.5f;
			}

			// Offense and damage multiplier add 1% each; offense 10 and multiplier 5 give 1.15.
			float offense = 1f + ((isRanged ? rangedOffense : meleeOffense) + damageMultiplier) * 0.01f;
			float defense1 = health * (1f + (defense + resistanceBonus) * 0.01f) / 4f; // Due to official 4 squares to generic unit size.
			float value = (damageAverage * offense + defense1);
			// Attack counts outside 1..3 are treated as 3; each attack beyond the first adds 30%,
			// so 3 attacks give 1.6x.
			if (attacks <= 0 || attacks > 3)
			{
				attacks = 3;
			}

			if (attacks > 1)
			{
				value *= 1f + (0.3f * (attacks - 1));
			}

			// Retaliations are clamped the same way but add only 5% each, up to 1.1x.
			if (retaliations <= 0 || retaliations > 3)
			{
				retaliations = 3;
			}

			if (retaliations > 1)
			{
				value *= 1f + (0.05f * (retaliations - 1));
			}

			// Movement 6 or more adds 5% per point above 5, so movement 8 gives 1.15x.
			if (movement >= 6)
			{
				value *= 1f + (0.05f * (movement - 5));
			}

			// Currently, an average troop damage = troop cost.
			return (value) / troopCost * 100;
		}

		private float GetEssenceScore(ICommanderState commander, IEnumerable<ICommonTroopState> troops)
		{
			// Returns the commander's level in the skill paired with the essence, or 1 when the
			// commander lacks that skill; it reads commander, so it runs only after the null check
			// below.
			float GetSpellTierMultiplier(EssenceType type)
			{
				SkillTypes skillType;
				switch (type)
				{
					case EssenceType.Order:
						skillType = SkillTypes.Void;
						break;
					case EssenceType.Creation:
						skillType = SkillTypes.Water;
						break;
					case EssenceType.Chaos:
						skillType = SkillTypes.Fire;
						break;
					case EssenceType.Arcana:
						skillType = SkillTypes.Wind;
						break;
					case EssenceType.Destruction:
						skillType = SkillTypes.Earth;
						break;
					default:
						throw new ArgumentOutOfRangeException($"What the hell kind of essence is {type}?");
				}

				foreach (var skillReference in commander.Skills)
				{
					if (skillReference.Skill == skillType)
						return skillReference.Level;
				}

				return 1;
			}

			if (commander == null)
				return 0;
			
			var commanderDefinition = _wielderLookup.Get(commander.Reference);
			// Without a functioning essence wallet the score is zero, even if the troops carry
			// essences.
			if (!commanderDefinition.Usage.HasFunctioningEssenceWallet())
				return 0;
			
			int order = commander.Stats.Essences.GetValue(EssenceType.Order);
			int creation = commander.Stats.Essences.GetValue(EssenceType.Creation);
			int chaos = commander.Stats.Essences.GetValue(EssenceType.Chaos);
			int arcana = commander.Stats.Essences.GetValue(EssenceType.Arcana);
			int destruction = commander.Stats.Essences.GetValue(EssenceType.Destruction);
			// Troop essences are pooled with the commander's and weighted by the commander's skill
			// levels.
			if (troops != null)
			{
				foreach (var troopState in troops)
				{
					order += troopState.Stats.Essences.GetValue(EssenceType.Order);
					creation += troopState.Stats.Essences.GetValue(EssenceType.Creation);
					chaos += troopState.Stats.Essences.GetValue(EssenceType.Chaos);
					arcana += troopState.Stats.Essences.GetValue(EssenceType.Arcana);
					destruction += troopState.Stats.Essences.GetValue(EssenceType.Destruction);
				}
			}

			// Spell damage percent counts at half weight, so 40% gives 1.2x; 3 Order essence with
			// Void level 2 and no boost gives 3 * 2 * 40 = 240.
			float damageBoost = 1 + (commander.Stats.SpellDamagePowerPercent.GetValue() / 200f);
			return (order * GetSpellTierMultiplier(EssenceType.Order) +
			        creation * GetSpellTierMultiplier(EssenceType.Creation) +
			        chaos * GetSpellTierMultiplier(EssenceType.Chaos) +
			        arcana * GetSpellTierMultiplier(EssenceType.Arcana) +
			        destruction * GetSpellTierMultiplier(EssenceType.Destruction)) * (AverageDamagePerEssence * damageBoost);
		}

		private static ThreatLevel GetThreatLevel(float defendingArmyValue, float attackingArmyValue, out float threatValue)
		{
			// Both values are floored at 1, so an empty army never divides by zero; defending 300
			// against attacking 150 gives 2.0.
			float attackerAdvantage = Mathf.Max(1, defendingArmyValue) / Mathf.Max(1, attackingArmyValue);
			// threatValue is the ratio over the MostDangerous threshold, clamped to 0..1.
			threatValue = math.clamp(attackerAdvantage / GetAdvantageValue(ThreatLevelExtensions.MostDangerous), 0f, 1f);
			var values = (ThreatLevel[]) Enum.GetValues(typeof(ThreatLevel));
			{
				// Bands are scanned in enum value order and the first threshold at or above the
				// ratio wins, so the result relies on that order matching ascending thresholds.
				for (int i = 0; i < values.Length; i++)
				{
					if (attackerAdvantage <= GetAdvantageValue(values[i]))
					{
						return values[i];
					}
				}
			}
			// Ratios above every threshold fall back to MostDangerous.
			return ThreatLevelExtensions.MostDangerous;
		}
		
		private static float GetAdvantageValue(ThreatLevel threatLevel)
		{
			switch (threatLevel)
			{
				case ThreatLevel.Insignificant:
					return 0.25f;
				case ThreatLevel.Simple:
					return 0.5f;
				case ThreatLevel.Fair:
					return 0.8f;
				case ThreatLevel.Risky:
					return 1.2f;
				case ThreatLevel.Worthy:
					return 1.6f;
				case ThreatLevel.Challenging:
					return 2.1f;
				case ThreatLevel.Overwhelming:
					return 2.6f;
				case ThreatLevel.Deadly:
					return 3.2f;
				case ThreatLevel.Futile:
					return 4f;
				default:
					// A ThreatLevel member without a threshold here throws once a scan reaches it.
					throw new NotImplementedException($"Missing implementation for {threatLevel}");
			}
		}

		public float GetNormalizedThreatValue(ThreatLevel threatLevel)
		{
			// Dividing by the MostDangerous threshold maps that level to 1.
			return GetAdvantageValue(threatLevel) / GetAdvantageValue(ThreatLevelExtensions.MostDangerous);
		}

		public ThreatLevel GetThreatLevelFromNormalizedValue(float value)
		{
			var values = (ThreatLevel[]) Enum.GetValues(typeof(ThreatLevel));
			{
				// Mirrors the private scan on the 0..1 scale; values above every band return
				// MostDangerous.
				for (int i = 0; i < values.Length; i++)
				{
					if (value <= GetNormalizedThreatValue(values[i]))
					{
						return values[i];
					}
				}
			}

			return ThreatLevelExtensions.MostDangerous;
		}
	}
}
