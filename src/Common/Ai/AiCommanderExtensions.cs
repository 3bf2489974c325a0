/*
 * Scoring helpers the AI uses to judge commanders. GetFightScore turns level, offense, defense and
 * troop-affecting bacteria modifiers into one number scaled by the Command stat.
 * CalculatePrimaryAndSecondaryEssenceTypes ranks the commander's essence skill levels into a top
 * tier and a second tier, keeping ties together, and uses GetEssenceTypeFromSkillType to map
 * skills to essences. HasMulePotential reports whether any skill counts as a mule skill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Skills;

namespace SongsOfConquest.Common.Ai
{
    public static class AiCommanderExtensions
    {
        /// <summary>
        /// Offense counts in full and defense at 0.7, and the trailing factor of 1 changes nothing.
        /// Example: level 5, offense 10, defense 20 gives 5 + (10 + 14) / 10 = 7.4; adding troop
        /// modifiers summing to 3 gives 10.4, and command 4 yields 10.4 × 4 × 0.1 = 4.16. A command
        /// value of 0 makes the score 0.
        /// </summary>
        public static float GetFightScore(this ICommanderState commander)
        {
            var baseStatImpact = commander.Level + (((commander.Stats.Offense.GetValue() + commander.Stats.Defense.GetValue() * 0.7f) / 10f) * 1f);
            // Only modifier types aimed at troops count toward the score, and each one adds its
            // AmountToAdd. All other modifier types contribute nothing.
            var bacteriaModifierScore = commander.BacteriaModifiers.Where(m =>
            {
                switch (m.Type)
                {
                    case BacteriaModifierType.TroopAttacks:
                    case BacteriaModifierType.TroopDamage:
                    case BacteriaModifierType.TroopDefense:
                    case BacteriaModifierType.TroopInitiative:
                    case BacteriaModifierType.TroopMeleeAttackResistance:
                    case BacteriaModifierType.TroopMeleeOffense:
                    case BacteriaModifierType.TroopMovement:
                    case BacteriaModifierType.TroopRangedAttackResistance:
                    case BacteriaModifierType.TroopRangedOffense:
                    case BacteriaModifierType.TroopRetaliations:
                    case BacteriaModifierType.TroopHealth:
                    case BacteriaModifierType.TroopRangedRange:
                    case BacteriaModifierType.TroopEssenceOrder:
                    case BacteriaModifierType.TroopEssenceCreation:
                    case BacteriaModifierType.TroopEssenceChaos:
                    case BacteriaModifierType.TroopEssenceArcana:
                    case BacteriaModifierType.TroopEssenceDestruction:
                    case BacteriaModifierType.TroopSpellDamageResistance:
                    case BacteriaModifierType.TroopMaxTroopSize:
                    case BacteriaModifierType.TroopDeadlyRange:
                    case BacteriaModifierType.TroopMeleeRange:
                    case BacteriaModifierType.TroopAttacksOfOpportunity:
                        return true;
                    default:
                        return false;
                }
            }).Sum(m => m.AmountToAdd);
            return (baseStatImpact + bacteriaModifierScore) * commander.Stats.Command.GetValue() * 0.1f;
        }

        public static void CalculatePrimaryAndSecondaryEssenceTypes(this ICommanderState commander, out Dictionary<EssenceType, int> essences, out List<EssenceType> primaryEssenceTypes, out List<EssenceType> secondaryEssenceTypes)
        {
            essences = new Dictionary<EssenceType, int>();
            primaryEssenceTypes = new List<EssenceType>();
            secondaryEssenceTypes = new List<EssenceType>();

            // Both tiers start at 0, so an essence skill at level 0 seen first matches the
            // "highest" value and lands in the primary list.
            int highestEssenceValue = 0;
            int secondHighestEssenceValue = 0;

            foreach (var skill in commander.Skills)
            {
                // The range test relies on the enum order from Arcana to Order; any skill value in
                // that range that is not one of the five essence skills makes
                // GetEssenceTypeFromSkillType throw.
                if (skill.Skill is >= SkillTypes.Arcana and <= SkillTypes.Order)
                {
                    EssenceType essenceType = GetEssenceTypeFromSkillType(skill.Skill);

                    int essenceValue = skill.Level;
                    // Every essence skill is recorded whatever its rank; a repeated skill type
                    // overwrites the earlier level.
                    essences[essenceType] = essenceValue;

                    // Levels below the current second tier are ignored. Trace Chaos 3, Order 5,
                    // Arcana 3: Chaos becomes primary at 3; Order 5 pushes Chaos down to secondary
                    // at 3; Arcana ties the second tier and joins it, giving primary [Order] and
                    // secondary [Chaos, Arcana].
                    if (essenceValue >= secondHighestEssenceValue)
                    {
                        if (essenceValue == highestEssenceValue)
                        {
                            primaryEssenceTypes.Add(essenceType);
                        }
                        else if (essenceValue == secondHighestEssenceValue)
                        {
                            secondaryEssenceTypes.Add(essenceType);
                        }
                        else if (essenceValue > highestEssenceValue)
                        {
                            // A new highest value demotes the whole primary tier to secondary,
                            // dropping the old secondary tier.
                            secondaryEssenceTypes.Clear();
                            secondaryEssenceTypes.AddRange(primaryEssenceTypes);
                            secondHighestEssenceValue = highestEssenceValue;
                            primaryEssenceTypes.Clear();
                            primaryEssenceTypes.Add(essenceType);
                            highestEssenceValue = essenceValue;
                        }
                        else
                        {
                            // A value between the two tiers replaces the secondary tier outright.
                            secondaryEssenceTypes.Clear();
                            secondaryEssenceTypes.Add(essenceType);
                            secondHighestEssenceValue = essenceValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the five essence skills to their essence types; any other skill throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static EssenceType GetEssenceTypeFromSkillType(this SkillTypes skillType)
        {
            switch (skillType)
            {
                case SkillTypes.Order:
                    return EssenceType.Order;
                case SkillTypes.Creation:
                    return EssenceType.Creation;
                case SkillTypes.Chaos:
                    return EssenceType.Chaos;
                case SkillTypes.Arcana:
                    return EssenceType.Arcana;
                case SkillTypes.Destruction:
                    return EssenceType.Destruction;
                default:
                    throw new ArgumentOutOfRangeException($"Skill {skillType} does not match any essence type?");
            }
        }

        /// <summary>
        /// Stops at the first mule skill; a commander with no skills returns false.
        /// </summary>
        public static bool HasMulePotential(this ICommanderState commander)
        {
            bool hasMulePotential = false;
            foreach (var skill in commander.Skills)
            {
                if (skill.IsMuleSkill())
                {
                    hasMulePotential = true;
                    break;
                }
            }

            return hasMulePotential;
        }
    }
}
