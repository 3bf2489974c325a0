/*
 * Static battle arithmetic: damage rolls, stack kills and leftover health, hurt type, attack range
 * with elevation, experience and outcome. CalculateDamage chains the damage steps:
 * CalculateReceivedDamage rolls and scales raw damage, and GenerateDamageResult turns it into
 * kills, the top unit's remaining health and a hurt type. A stack is treated as size units of
 * maxHealth each, where health is the current health of the top unit only. Range checks read
 * distances and elevations through IMapLookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using SongsOfConquest.Common.Map;
using Fennelia.Utilities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common.Battle
{
    public static class BattleCalculator
    {
        /// <summary>
        /// One troop's summary as CalculateExperience reads it: its team, whether it survived, its
        /// Kills and its per-unit gold value.
        /// </summary>
        public struct TroopResult
        {
            public int TeamId;
            public bool IsAlive;
            public int Kills;
            public int MaxHealth;
            public int GoldValueForOneUnit;
        }

        public static DamageResult CalculateDamage(int attackerOffense, MinMax attackerDamage, int attackerSize, int defenderDefense, int defenderHealth, int defenderMaxHealth, int defenderSize, float rangedDamageMultiplier = 1.0f, float resistanceMultiplier = 1.0f, float highgroundMultiplier = 1.0f, float damageMultiplier = 1.0f)
        {
            // All four multipliers are simply multiplied: resistance 0.8, highground 1.25, ranged
            // 0.5 and damage 1 give 0.5, applied before the 10%–300% clamp inside
            // CalculateReceivedDamage.
            float totalMultiplier = resistanceMultiplier * highgroundMultiplier * rangedDamageMultiplier * damageMultiplier;
            int damageReceived = CalculateReceivedDamage(attackerOffense, attackerDamage, attackerSize, defenderDefense, totalMultiplier);
            var result = GenerateDamageResult(defenderHealth, defenderMaxHealth, defenderSize, Mathf.CeilToInt(damageReceived));

            // GenerateDamageResult resets every multiplier to 1, so the ones actually used are
            // written back here.
            result.RangedDamageMultiplier = rangedDamageMultiplier;
            result.ResistanceMultiplier = resistanceMultiplier;
            result.HighgroundMultiplier = highgroundMultiplier;
            result.DamageMultiplier = damageMultiplier;

            return result;
        }

        public static int DamageDoneToTroopBySpell(IBattleTroopState target, int spellDamage)
        {
            // 25 percent resistance gives a factor of 0.75, so 100 spell damage becomes 75; 100
            // percent or more gives zero or negative damage.
            float resistance = 1 - target.Stats.SpellDamageResistancePercent.GetValue() * 0.01f;
            return Mathf.RoundToInt(spellDamage * resistance);
        }

        public static DamageHurtType CalculateHurtType(int damageReceived, float percentageOfStackKilled)
        {
            DamageHurtType result = DamageHurtType.Normal;
            // For example, 120 damage killing 7 of 10 units is Massive, while 120 damage killing 3
            // of 10 stays Normal.
            if (damageReceived >= 300 || percentageOfStackKilled >= 0.65f)
            {
                result = DamageHurtType.Massive;
            }

            return result;
        }

        public static bool GetIsWithinRange(this IBattleTroopState attacker, Vector2Int defenderPosition, DamageType type, IMapLookup mapLookup)
        {
            return GetIsWithinRange(attacker, attacker.Position, defenderPosition, type, mapLookup);
        }

        public static bool GetIsWithinRange(IBattleTroopState attacker, Vector2Int attackPosition, Vector2Int defenderPosition, DamageType type, IMapLookup mapLookup)
        {
            int distance = mapLookup.Distance(attackPosition, defenderPosition);
            switch (type)
            {
                case DamageType.Melee:
                    // Melee checks only the range maximum; && skips the elevation test once
                    // distance exceeds it, so ElevationAllowsMeleeAttacks only sees distances up
                    // to that maximum.
                    return distance <= attacker.Stats.MeleeAttack.Range.GetValue().max && ElevationAllowsMeleeAttacks(attackPosition, defenderPosition, distance, mapLookup);
                case DamageType.Ranged:
                    MinMax range = attacker.Stats.RangedAttack.Range.GetValue();
                    int endDistance = range.max;

                    if (attackPosition != attacker.Position)
                    {
                        // Attacking from another hex subtracts the current hex's elevation and
                        // adds the attack hex's, each clamped to 0–3: max range 6 moving from
                        // elevation 1 to elevation 3 becomes 6 - 1 + 3 = 8.
                        endDistance -= Mathf.Clamp((int)mapLookup.GetElevation(attacker.Position), 0, 3);
                        endDistance += Mathf.Clamp((int)mapLookup.GetElevation(attackPosition), 0, 3);
                    }

                    return distance <= endDistance && distance >= range.min;

                default:
                    // Spell and any other damage type throw instead of returning false.
                    throw new NotImplementedException($"Cannot check if target is within range for damage type {type}");
            }

        }

        public static bool ElevationAllowsMeleeAttacks(Vector2Int attackPosition, Vector2Int targetPosition, IMapLookup mapLookup)
        {
            int distance = mapLookup.Distance(attackPosition, targetPosition);
            return ElevationAllowsMeleeAttacks(attackPosition, targetPosition, distance, mapLookup);
        }

        public static bool ElevationAllowsMeleeAttacks(Vector2Int attackPosition, Vector2Int targetPosition, int distance, IMapLookup mapLookup)
        {
            // Distance 0 always passes, and 1 needs a traversable step to the target. Distance 2
            // needs a hex toward the target that is reachable from the attacker and leads on to
            // the target, and larger distances throw.
            switch (distance)
            {
                case 0:
                    return true;
                case 1:
                    return mapLookup.IsTraversableElevation(attackPosition, targetPosition);
                case 2:
                    IEnumerable<Vector2Int> hexes = attackPosition.GetNeighboringHexesTowards(targetPosition);
                    return hexes.Any(neighbor => mapLookup.IsTraversableElevation(attackPosition, neighbor) && mapLookup.IsTraversableElevation(neighbor, targetPosition));
                default:
                    throw new ArgumentOutOfRangeException($"Melee attack elevation checks not supported for distance {distance}");
            }


        }

        public static DamageResult GenerateDamageResult(int health, int maxHealth, int size, int damage)
        {
            // Example: health 5, maxHealth 10, size 4 and damage 27 give 3.2 fractional kills,
            // truncated to 3. The last unit keeps 8 health (35 total minus 27), and HurtType is
            // Massive because 3 of 4 died.
            var kills = CalculateStackKills(health, maxHealth, size, damage);
            var healthLeft = CalculateHealthLeft(health, maxHealth, size, damage, kills);
            var percentageOfDeath = (float)kills / (float)size;
            DamageResult damageResult = default;
            damageResult.Type = DamageType.Unknown;
            damageResult.Damage = damage;
            damageResult.Kills = kills;
            damageResult.SizeAfter = Mathf.Max(0, size - kills);
            damageResult.HealthAfter = damageResult.SizeAfter > 0 ? healthLeft : 0;
            // Damage beyond what the killed units held does not count toward the 300 threshold: 3
            // kills of 10 health from 50 damage count as 30.
            damageResult.HurtType = CalculateHurtType(Mathf.Min(kills * maxHealth, damage), percentageOfDeath);
            damageResult.RangedDamageMultiplier = 1.0f;
            damageResult.ResistanceMultiplier = 1.0f;
            damageResult.HighgroundMultiplier = 1.0f;
            damageResult.DamageMultiplier = 1.0f;
            return damageResult;
        }

        public static int CalculateReceivedDamage(int offense, MinMax damage, int troopSize, int defense, float modifier)
        {
            float totalDamage = 0;
            float damageSpawn = damage.GetRandomValue();
            if (damage.min != damage.max)
            {
                // With a damage range, up to 13 rolls are averaged and that average is used per
                // unit, replacing the first roll; a fixed range keeps the single roll.
                int size = Mathf.Min(13, troopSize);//Reducing nummber of calcaulations since damagespawn is random
                float damageSum = 0;
                for (int i = 0; i < size; i++)
                {
                    damageSum += damage.GetRandomValue();

                }

                damageSpawn = damageSum / size;
            }
            totalDamage = damageSpawn * troopSize;

            //Processing
            float minDamage = totalDamage * 0.1f;
            float maxDamage = totalDamage * 3.0f;
            // The clamp bounds come from the base damage before any multiplier. Example: 20 units
            // averaging 3 give 60 with bounds 6–180; offense 12 against defense 8 is ×1.04, and
            // modifier 0.5 then gives 31.2, which rounds to 31.
            totalDamage *= OffenseDefenseDamageMultiplier(offense, defense);
            totalDamage *= modifier;

            float finalDamage = Mathf.Max(minDamage, Mathf.Min(maxDamage, totalDamage));
            // Midpoints round away from zero (2.5 becomes 3), and at least 1 damage is always
            // dealt.
            return Mathf.Max(1, (int)Math.Round(finalDamage, MidpointRounding.AwayFromZero));
        }

        public static float OffenseDefenseDamageMultiplier(int offense, int defense)
        {
            // Example: defense 20 against offense 10 gives 0.95, and the reverse gives 1.10.
            // Excess defense of 200 or more makes this zero or negative, leaving the 10% floor in
            // CalculateReceivedDamage to keep damage positive.
            if (defense > offense)
            {
                return 1 - 0.005f * (defense - offense); // For every point of defence above attack ignore 0.5% damage
            }
            return 1 + 0.01f * (offense - defense); // For every point of attack above defence deal 1% damage
        }

        public static int GetOffenseValue(IBattleTroopState attackingBattleTroop, DamageType damageType)
        {
            // Spell and unlisted types return 0 here and in GetDefenseValue, so together they give
            // a multiplier of exactly 1.
            return damageType switch
            {
                DamageType.Melee => attackingBattleTroop.Stats.MeleeAttack.Offense.GetValue(),
                DamageType.Ranged => attackingBattleTroop.Stats.RangedAttack.Offense.GetValue(),
                DamageType.Spell => 0,
                _ => 0,
            };
        }

        public static int GetDefenseValue(IBattleTroopState defendingBattleTroop, DamageType damageType)
        {
            return damageType switch
            {
                DamageType.Melee => defendingBattleTroop.Stats.Defense.GetValue(),
                DamageType.Ranged => defendingBattleTroop.Stats.Defense.GetValue(),
                DamageType.Spell => 0,
                _ => 0,
            };
        }

        public static int CalculateStackKills(int health, int maxHealth, int size, int damage)
        {
            return (int)CalculateStackKillsWithFractions(health, maxHealth, size, damage);
        }

        public static float CalculateStackKillsWithFractions(int health, int maxHealth, int size, int damage)
        {
            // Damage below the top unit's health kills only a fraction of that unit, always under
            // 1.
            if (damage < health)
            {
                return (float)damage / health;
            }
            damage -= health;

            // Otherwise the top unit dies and the rest is spread over full units, capped at size:
            // health 5, maxHealth 10 and damage 27 give 1 + 22/10 = 3.2.
            return Mathf.Min(1 + (maxHealth > 0 ? (float)damage / maxHealth : 0), size);
        }

        private static int CalculateHealthLeft(int health, int maxHealth, int size, int damage, int numberOfUnitsKilled)
        {
            int workingHealthTotal = health;
            if (size - numberOfUnitsKilled <= 0)
            {
                workingHealthTotal = 0;
                return workingHealthTotal;
            }
            workingHealthTotal -= damage;

            int remainderHealth = Mathf.Abs(workingHealthTotal);
            if (workingHealthTotal < 0)
            {
                // Overkill wraps into the next full unit: health 5 and damage 27 leave -22, and 10
                // - 22 % 10 = 8.
                workingHealthTotal = maxHealth - (remainderHealth % maxHealth);
            }

            if (workingHealthTotal == 0)
            {
                // An exact kill leaves a fresh unit on top: health 5 and damage 5 end at 0, which
                // reports 10.
                workingHealthTotal = maxHealth;
            }

            return workingHealthTotal;
        }

        public static DamageType GetDamageType(IBattleTroopState attacker, Vector2Int attackPosition, Vector2Int defenderPosition, IMapLookup mapLookup)
        {
            // Melee wins when both attack types reach, so a troop with both uses ranged only
            // outside melee range; Invalid means neither reaches.
            if (attacker.GetIsMelee() && GetIsWithinRange(attacker, attackPosition, defenderPosition, DamageType.Melee, mapLookup))
            {
                return DamageType.Melee;
            }

            if (attacker.GetIsRanged() && GetIsWithinRange(attacker, attackPosition, defenderPosition, DamageType.Ranged, mapLookup))
            {
                return DamageType.Ranged;
            }

            return DamageType.Invalid;
        }

        public static int CalculateExperience(Gamestate.ICommanderState receivingCommander, Gamestate.ICommanderState[] commanders, IEnumerable<TroopResult> troops, float commanderKillExperience, float troopKillExperienceMultiplier)
        {
            // A team with no surviving troop earns nothing at all.
            if (!troops.Any(x => x.TeamId == receivingCommander.TeamId && x.IsAlive))
            {
                return 0;
            }

            int result = 0;

            foreach (TroopResult troop in troops)
            {
                if (troop.TeamId == receivingCommander.TeamId)
                {
                    continue;
                }

                // Every troop not on the receiving team adds floor(Kills × GoldValueForOneUnit ×
                // multiplier): 5 kills at 20 gold with multiplier 0.5 add 50.
                result += Mathf.FloorToInt(troop.Kills * troop.GoldValueForOneUnit * troopKillExperienceMultiplier);
            }

            foreach (var commander in commanders)
            {
                // Each non-empty commander on another team with no surviving troop adds the
                // commander bonus once, rounded to an int.
                if (commander.TeamId == receivingCommander.TeamId || commander.GetIsEmpty() || troops.Any(x => x.TeamId == commander.TeamId && x.IsAlive))
                {
                    continue;
                }

                result += Mathf.RoundToInt(commanderKillExperience);
            }

            return result;
        }

        public static BattleOutcome GetBattleOutcome(Gamestate.ICommanderState ownCommander, Gamestate.ICommanderState otherCommander, IEnumerable<IBattleTroopState> allTroops)
        {
            bool ownCommanderHasAliveTroopsLeft = false;
            bool otherCommanderHasAliveTroopsLeft = false;
            foreach (IBattleTroopState battleTroop in allTroops)
            {
                // Survival here means Stats.Size > 0, and troops on teams other than these two
                // commanders' are ignored.
                ownCommanderHasAliveTroopsLeft |= battleTroop.Stats.Size > 0 && battleTroop.TeamId == ownCommander.TeamId;
                otherCommanderHasAliveTroopsLeft |= battleTroop.Stats.Size > 0 && battleTroop.TeamId == otherCommander.TeamId;
            }

            // The outcome is from ownCommander's side: troops on both sides is Inconclusive, only
            // own is Victory, only other is Defeat, and neither is Draw.
            if (ownCommanderHasAliveTroopsLeft)
            {
                if (otherCommanderHasAliveTroopsLeft)
                {
                    return BattleOutcome.Inconclusive;
                }
                else
                {
                    return BattleOutcome.Victory;
                }
            }

            if (otherCommanderHasAliveTroopsLeft)
            {
                return BattleOutcome.Defeat;
            }

            return BattleOutcome.Draw;
        }
    }
}
