/*
 * Battle troop predicates and an initiative projection, all read from troop state. A troop is
 * alive while Size > 0, counts as melee or ranged when the matching attack's original offense is
 * positive, and restrictions then narrow what it may do; the attack checks layer team and target
 * conditions on top. CalculateModifiedInitiativeForRound predicts initiative for a later round
 * step by taking back the initiative modifiers of bacterias whose round-based duration will have
 * run out by then. The fakeHasAttacks flags let a caller ignore the remaining attack count while
 * keeping every other condition.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Battle;

namespace SongsOfConquest.Common.Battle
{
    public static class BattleTroopStateExtensions
    {
        public static bool GetIsAlive(this IBattleTroopState troop)
        {
            return troop.Stats.Size > 0;
        }
        
        public static bool GetIsMelee(this IBattleTroopState troop)
        {
            return troop.Stats.MeleeAttack.Offense.OriginalValue > 0;
        }

        public static bool GetIsRanged(this IBattleTroopState troop)
        {
            return troop.Stats.RangedAttack.Offense.OriginalValue > 0;
        }

        public static bool GetDidMove(this IBattleTroopState troop)
        {
            return troop.MovesTaken > 0;
        }

        public static bool GetDidAttack(this IBattleTroopState troop)
        {
            return troop.AttacksMade > 0;
        }

        /// <summary>
        /// Only an attack ends movement, so a troop that has already moved can still move while it
        /// is alive.
        /// </summary>
        public static bool GetCanMoveInCurrentState(this IBattleTroopState troop)
        {
            return GetIsAlive(troop) && !GetDidAttack(troop);
        }

        /// <summary>
        /// fakeHasAttacks bypasses only AttacksLeft; a dead troop still fails.
        /// </summary>
        public static bool GetCanAttackAtAll(this IBattleTroopState troop, bool fakeHasAttacks = false)
        {
            return GetIsAlive(troop) && (fakeHasAttacks || troop.AttacksLeft > 0);
        }

        public static bool GetCanAttackMelee(this IBattleTroopState troop, bool fakeHasAttacks = false)
        {
            return GetIsMelee(troop) && GetCanAttackAtAll(troop, fakeHasAttacks);
        }

        /// <summary>
        /// A troop under the Reloading restriction cannot fire even with attacks left.
        /// </summary>
        public static bool GetCanAttackRanged(this IBattleTroopState troop, bool fakeHasAttacks = false)
        {
            return GetIsRanged(troop) && GetCanAttackAtAll(troop, fakeHasAttacks) && !troop.Restrictions.Contains(BattleTroopRestriction.Reloading);
        }

        /// <summary>
        /// Retaliation is melee-only and needs retaliations left and no CantRetaliate restriction.
        /// </summary>
        public static bool GetCanRetaliate(this IBattleTroopState troop)
        {
            return GetIsAlive(troop) && troop.RetaliationsLeft > 0 && GetIsMelee(troop) && !troop.Restrictions.Contains(BattleTroopRestriction.CantRetaliate);
        }

        /// <summary>
        /// Same-team troops can never attack each other, and Invulnerable or dead defenders can
        /// never be attacked.
        /// </summary>
        public static bool GetCanAttackOtherTroopAtAll(this IBattleTroopState attacker, IBattleTroopState defender, bool fakeHasAttacks = false)
        {
            return attacker.TeamId != defender.TeamId && GetCanAttackAtAll(attacker, fakeHasAttacks) && GetCanBeAttacked(defender);
        }

        public static bool GetCanAttackOtherTroopMelee(this IBattleTroopState attacker, IBattleTroopState defender, bool fakeHasAttacks = false)
        {
            return attacker.TeamId != defender.TeamId && GetCanAttackMelee(attacker, fakeHasAttacks) && GetCanBeAttacked(defender);
        }

        public static bool GetCanAttackOtherTroopRanged(this IBattleTroopState attacker, IBattleTroopState defender, bool fakeHasAttacks = false)
        {
            return attacker.TeamId != defender.TeamId && GetCanAttackRanged(attacker, fakeHasAttacks) && GetCanBeAttacked(defender);
        }

        public static bool GetCanBeAttacked(this IBattleTroopState troop)
        {
            return GetIsAlive(troop) && !troop.Restrictions.Contains(BattleTroopRestriction.Invulnerable);
        }

        /// <summary>
        /// Skips the team check used for troops; the entity must expose an attackable component
        /// whose interaction check for this attacker succeeds.
        /// </summary>
        public static bool GetCanAttackMapEntityAtAll(this IBattleTroopState attacker, IMapEntity mapEntity, bool fakeHasAttacks = false)
        {
            return GetCanAttackAtAll(attacker, fakeHasAttacks) && mapEntity.TryGetComponent(out Facade.IBattleAttackableComponent attackableComponent) && attackableComponent.CanInteract(attacker.Id).Result.IsSuccess();
        }

        /// <summary>
        /// True unless the troop carries that one dive bacteria type, which includes a troop with
        /// no bacterias.
        /// </summary>
        public static bool GetsRangedDamagePenaltyForMoving(this IBattleTroopState troop)
        {
            return troop.Bacterias.All(x => x.BacteriaType != BacteriaTypes.BtWarHawksDesperateBowlingFromDive);
        }

        public static bool IsImmuneToMagic(this IBattleTroopState troop)
        {
            return troop.Restrictions.Contains(BattleTroopRestriction.MagicImmunity);
        }

        /// <summary>
        /// Each troop becomes a reference carrying its current stack size before MergeTroopRefs is
        /// applied.
        /// </summary>
        public static List<TroopReference> MergeTroopsIntoRefs(this IEnumerable<IBattleTroopState> troops)
        {
            
            return troops.Select(x => new TroopReference(x.Reference, x.Stats.Size)).MergeTroopRefs();
        }

        /// <summary>
        /// Durations not counted in battle rounds; bacterias with these never expire in the
        /// projection and are skipped.
        /// </summary>
        private static readonly HashSet<BacteriaDurationType> _durationExcludeTypes =
            new HashSet<BacteriaDurationType>
            {
                BacteriaDurationType.Permanent,
                BacteriaDurationType.EntireBattle,
                BacteriaDurationType.AdventureRound,
                BacteriaDurationType.AdventureChapter,
                BacteriaDurationType.AdventureTeamRound,
                BacteriaDurationType.AdventureNumberOfBattles,
            };
        
        /// <summary>
        /// A roundStep of 0 or less returns the current initiative unchanged. The troop's own
        /// bacterias are gathered first, with duplicate ids dropped, then bacterias reached through
        /// its modifiers on other owners, skipping ids already seen; a modifier pointing back at
        /// the troop itself gets a null owner, so the troop's id is used for the round check. A
        /// bacteria counts as expired when Duration - step &lt;= 0, and its TroopInitiative amounts
        /// are subtracted, removing the bonus. Example: initiative 8, a +2 bacteria of
        /// BattleStackRound duration 1, roundStep 1: in the current round 1-1=0, giving 6; outside
        /// it step 0, 1-0=1, so it stays 8.
        /// </summary>
        public static int CalculateModifiedInitiativeForRound(this IBattleTroopState troop, int roundStep,
            IBacteriaLookup bacteriaLookup, IServerBattleFacade facade, System.Func<int, bool> isInCurrentRoundFunc)
        {
            if (roundStep <= 0)
            {
                return troop.Stats.Initiative.GetValue();
            }

            var initiative = troop.Stats.Initiative.GetValue();

            var bacterias = new List<(BacteriaReference reference, bool hasOne, IBacteriaOwner owner)>();
            var references = new HashSet<int>();
            foreach (var reference in troop.Bacterias)
            {
                if (references.Contains(reference.Id))
                {
                    continue;
                }

                references.Add(reference.Id);
                bacterias.Add((reference, true, null));
            }

            if (troop.BacteriaModifiers != null)
            {
                foreach (var bacteriaModifier in troop.BacteriaModifiers)
                {
                    var owner = facade.Bacterias.GetOwner(bacteriaModifier.BacteriaReferenceOwnerId,
                        bacteriaModifier.BacteriaReferenceOwnerType);
                    var reference = owner?.Bacterias.FirstOrDefault(x => x.Id == bacteriaModifier.BacteriaReferenceId);
                    if (reference == null || references.Contains(reference.Id))
                    {
                        continue;
                    }


                    references.Add(reference.Id);
                    bacterias.Add((reference, false, owner.Id == troop.Id ? null : owner));
                }
            }

            foreach (var (reference, isOwnBacteria, owner) in bacterias)
            {
                if (_durationExcludeTypes.Contains(reference.Duration.Type))
                {
                    continue;
                }

                var isInCurrentRound = isInCurrentRoundFunc(owner?.Id ?? troop.Id);
                var currentRoundStep = roundStep;
                // An owner outside the current round has not yet taken its turn, so the step
                // counts one fewer, or two fewer for durations with a tail.
                if (reference.Duration.Type == BacteriaDurationType.BattleStackRound && !isInCurrentRound)
                {
                    currentRoundStep -= 1;
                }
                else if (reference.Duration.Type == BacteriaDurationType.BattleStackRoundWithTail && !isInCurrentRound)
                {
                    currentRoundStep -= 2;
                }

                if (reference.Duration.Duration - currentRoundStep > 0)
                {
                    continue;
                }
                
                var information = bacteriaLookup.GetInformation(reference.BacteriaType);
                // A ParentId above -1 marks the bacteria as enemy-sourced for the OnlyFriendly and
                // OnlyEnemies filters.
                var isEnemyBacterias = reference.ParentId > -1;

                for (int i = 0; i < information.ModifierData.Count; i++)
                {
                    var modifierData = information.ModifierData[i];
                    if (modifierData.Type != BacteriaModifierType.TroopInitiative)
                    {
                        continue;
                    }
                    
                    var filterOk = false;
                    // Filters apply only to the troop's own bacterias; a modifier that reaches it
                    // through another owner is always taken back.
                    if (isOwnBacteria)
                    {
                        int filterOkCount = 0;
                        foreach (var filter in modifierData.Filters)
                        {
                            switch (filter.FilterType)
                            {
                                case BacteriaPropagationFilterType.OnlyFriendly:
                                    if (!isEnemyBacterias) filterOkCount += 1;
                                    break;
                                case BacteriaPropagationFilterType.OnlyEnemies:
                                    if (isEnemyBacterias) filterOkCount += 1;
                                    break;
                                case BacteriaPropagationFilterType.OnlyTroopOfType:
                                    if (GetIsTroopOfType(troop, filter.Troop, facade)) filterOkCount += 1;
                                    break;
                                case BacteriaPropagationFilterType.OnlyWithStatus:
                                    if (troop.Statuses.Contains(filter.Status)) filterOkCount += 1;
                                    break;
                            }
                        }

                        // AND needs every filter matched, so an empty filter list passes; OR needs
                        // one match, so an empty list fails, as does any other evaluation value.
                        filterOk = modifierData.FilterEvaluation switch
                        {
                            BacteriaPropagationFilterEvaluation.AND => filterOkCount ==
                                                                       modifierData.Filters.Count(),
                            BacteriaPropagationFilterEvaluation.OR => filterOkCount > 0,
                            _ => false,
                        };
                    }
                    else
                    {
                        filterOk = true;
                    }

                    if (filterOk)
                    {
                        initiative -= modifierData.AmountToAdd;
                    }
                }
            }

            return initiative;
        }

        /// <summary>
        /// Matches only when the facade returns this same troop object for the owner's id and
        /// faction, unit and upgrade type all equal the filter's reference.
        /// </summary>
        private static bool GetIsTroopOfType(IBacteriaOwner owner, TroopReference troop, IServerBattleFacade battleFacade)
        {
            var actualTroop = battleFacade.Troops.Get(owner.Id);
            if (actualTroop != null && owner == actualTroop && actualTroop.Reference.FactionIndex == troop.FactionIndex &&
                actualTroop.Reference.UnitIndex == troop.UnitIndex &&
                actualTroop.Reference.UpgradeType == troop.UpgradeType)
            {
                return true;
            }

            return false;
        }
    }
}
