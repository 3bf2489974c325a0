/*
 * Decides, for an attacking and a defending team, which side should play as aggressor and how
 * strongly, and stores the result as one IsAggressorBlackboardObject per team, stamped with the
 * current round. Each team is scored from its alive ranged troops and its commander's essence. The
 * aggressor is chosen from essence availability, then score comparisons, then siege overrides.
 * Each side's modifier is the opponent's share of the total score, clamped into a band for its
 * role. Execute removes both teams' old objects before adding new ones, and Reinitialize must set
 * both teams first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Pathfinding;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai.Battle.Options;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Battle
{
    public class ReevaluateAggressorDefenderReasoningOption : PoolableBattleOption, IReinitializable<ITeamState, ITeamState>
    {
        /// <summary>
        /// Estimated damage per unit of essence, used to turn a commander's essence into score.
        /// </summary>
        private const float AverageDamagePerEssence = 20f;

        [Inject] private ICommonBattleFacade _battleFacade;
        [Inject] private IPlatformNameManager _platformNameManager;
        
        private ITeamState _attackerTeam;
        private ITeamState _defenderTeam;
        
        public sealed override Async Execute()
        {
            RemoveExistingTargetBlackboardObjects();

            AddTargetSelectedBlackboardObject();
            
            return Async.MakePrecompleted();
        }

        private void AddTargetSelectedBlackboardObject()
        {
            float attackerScore = GetTeamScore(_attackerTeam.Id);
            float defenderScore = GetTeamScore(_defenderTeam.Id);
            bool isSiege = _battleFacade.Level.MapType.IsSiege();
            if (isSiege)
            {
                // Defender bias
                defenderScore *= 1.2f - 0.1f * Math.Clamp(_battleFacade.Queue.CurrentRound, 0, 2);
            }

            bool isAttackerAggressor = false;
            bool isDefenderAggressor = false;
            
            bool isAttackerEssenceActive = !_battleFacade.Commanders.Attacker.EssenceWallet.AlwaysEmpty;
            bool isDefenderEssenceActive = !_battleFacade.Commanders.Defender.EssenceWallet.AlwaysEmpty;
            // A side whose commander cannot use essence while the other can becomes aggressor.
            // When both or neither can, the score comparison decides, and exactly one side becomes
            // aggressor.
            if (!isAttackerEssenceActive && isDefenderEssenceActive)
            {
                isAttackerAggressor = true;
            }
            else if (isAttackerEssenceActive && !isDefenderEssenceActive)
            {
                isDefenderAggressor = true;
            }
            else
            {
                isAttackerAggressor = ShouldAttackerBeAggressor(attackerScore, defenderScore);
                isDefenderAggressor = !isAttackerAggressor;
            }

            // In a siege the siege rule replaces the essence-based choice completely, again
            // leaving exactly one aggressor.
            if (isSiege)
            {
                bool shouldDefenderInSiegeBeAggressor = ShouldDefenderInSiegeBeAggressor(attackerScore, defenderScore);
                if (shouldDefenderInSiegeBeAggressor)
                {
                    isAttackerAggressor = false;
                    isDefenderAggressor = true;
                }
                else
                {
                    isAttackerAggressor = true;
                    isDefenderAggressor = false;
                }
            }
            
            float totalScore = attackerScore + defenderScore;
            // Each modifier is the opponent's share of the total; e.g. scores 30 and 70 give the
            // attacker 0.7 and the defender 0.3. If both scores are 0 each side gets an even 0.5.
            float attackerModifier = totalScore > 0f ? 1f - attackerScore / totalScore : 0.5f;
            float defenderModifier = totalScore > 0f ? 1f - defenderScore / totalScore : 0.5f;

            // Example: scores 20 and 80 give the attacker a modifier of 0.8, which is above 0.65,
            // so the attacker is forced to be aggressor.
            if (isSiege && !isAttackerAggressor && attackerModifier > 0.65f)
            {
                // If attacker didn't chose to be aggressor forcefully, never play towards completely bluffing strength
                isAttackerAggressor = true;
                isDefenderAggressor = false;
            }

            if (isAttackerAggressor)
            {
                // An aggressor's modifier is raised to at least 0.65 in a siege or when it lacks
                // essence against an essence-using opponent, and to at least 0.5 otherwise. For
                // example, a field-battle aggressor at 0.3 becomes 0.5.
                float minimumAggressorModifier = isSiege || !isAttackerEssenceActive && isDefenderEssenceActive
                    ? 0.65f
                    : 0.5f;
                attackerModifier = Math.Clamp(attackerModifier, minimumAggressorModifier, 1f);
            }
            else
            {
                // A non-aggressor is capped at 0.35 in a siege and at 0.5 otherwise.
                float nonAggressorMaximumModifier = isSiege ? 0.35f : 0.5f;
                attackerModifier = Math.Clamp(attackerModifier, 0f, nonAggressorMaximumModifier);
            }

            if (isDefenderAggressor)
            {
                // Mirrors the attacker bands, with the essence condition reversed for the
                // defender.
                float minimumAggressorModifier = isSiege || isAttackerEssenceActive && !isDefenderEssenceActive
                    ? 0.65f
                    : 0.5f;
                defenderModifier = Math.Clamp(defenderModifier, minimumAggressorModifier, 1f);
            }
            else
            {
                float nonAggressorMaximumModifier = isSiege ? 0.35f : 0.5f;
                defenderModifier = Math.Clamp(defenderModifier, 0f, nonAggressorMaximumModifier);
            }

            // Only the attacker's modifier changes here; its aggressor flag keeps the value chosen
            // above. If no defending troop can damage an attacking troop right now, the attacker
            // gets 0, otherwise at most 0.35.
            if (isDefenderAggressor && !isDefenderEssenceActive && _battleFacade.Teams.AttackingTeam.AiMode == AiMode.AutoBattle)
            {
                if (!IsInEnemyAttackRange(_battleFacade.Teams.AttackingTeam))
                {
                    attackerModifier = 0f;
                }
                else
                {
                    attackerModifier = Math.Clamp(attackerModifier, 0f, 0.35f);
                }
            }
            
            // Both objects carry the same round, which later considerations compare against the
            // current round.
            Blackboard.AddObject(new IsAggressorBlackboardObject(_attackerTeam.Id, isAttackerAggressor, attackerModifier,
                _battleFacade.Queue.CurrentRound));
            Blackboard.AddObject(new IsAggressorBlackboardObject(_defenderTeam.Id, isDefenderAggressor, defenderModifier,
                _battleFacade.Queue.CurrentRound));
        }

        /// <summary>
        /// The checks run in a fixed order, and the first match decides. A tenfold score lead
        /// counts only for the AI-controlled side holding it; for example, 1100 against 100 makes
        /// an AI attacker aggressor.
        /// </summary>
        private bool ShouldAttackerBeAggressor(float attackerScore, float defenderScore)
        {
            bool attackerIsAi = _battleFacade.Teams.AttackingTeam.AiMode 
                is AiMode.On or AiMode.AutoBattle;
            bool defenderIsAi =_battleFacade.Teams.DefendingTeam.AiMode 
                is AiMode.On or AiMode.AutoBattle;
            
            if (attackerScore > defenderScore * 10f && attackerIsAi)
            {
                // Simple overwhelming force attack
                return true;
            }

            if (defenderScore > attackerScore * 10 && defenderIsAi)
            {
                // We can't stop the power of defense
                return false;
            }

            // All() is true for a team with no alive troops, so an empty defending team also makes
            // the attacker aggressor here.
            if (AllTroopsImmuneToMagic(_battleFacade.Teams.DefendingTeam.Id))
            {
                // Magic attackers like attacking when troops are immune to it
                // Defenders may hate being attacked with melee but they are not immune to it
                return true;
            }

            if (AllTroopsImmuneToMagic(_battleFacade.Teams.AttackingTeam.Id))
            {
                // Magic attackers will never attack when they are immune to their own magic
                // Regardless of how many troops they have
                return false;
            }

            // When no earlier rule applies, the attacker is aggressor when its score is lower than
            // or equal to the defender's, so ties go to the attacker.
            return attackerScore <= defenderScore;
        }

        private bool AllTroopsImmuneToMagic(int teamId) =>
            _battleFacade.Troops.GetAliveTroopsForTeam(teamId).All(troop => troop.IsImmuneToMagic());

        /// <summary>
        /// Returns true only for an AI defender (On or AutoBattle). That defender must either have
        /// score 0 against a non-zero attacker, or face an attacking team whose AiMode is neither
        /// On nor AutoBattle on a siege map without walls.
        /// </summary>
        private bool ShouldDefenderInSiegeBeAggressor(float attackerScore, float defenderScore)
        {
            // Don't play cheap.
            AiMode defenderAiMode = _battleFacade.Teams.DefendingTeam.AiMode;
            if (defenderAiMode != AiMode.On && defenderAiMode != AiMode.AutoBattle)
            {
                return false;
            }

            if (defenderScore == 0 && attackerScore != 0)
            {
                return true;
            }
            
            if (_battleFacade.Level.MapType.IsSiegeWithWalls())
            {
                return false;
            }

            AiMode attackerAiMode = _battleFacade.Teams.AttackingTeam.AiMode;
            if (attackerAiMode != AiMode.On && attackerAiMode != AiMode.AutoBattle)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as any enemy of the given team can reach any of its troops this
        /// turn and deal a positive minimum damage. Ranged enemies compare plain level distance
        /// with their maximum ranged range. Melee enemies use path steps against movement plus
        /// maximum melee range; for example, movement 4, range 1 and a 6-point path give 5 steps,
        /// which is within reach.
        /// </summary>
        private bool IsInEnemyAttackRange(ITeamState teamState)
        {
            foreach (IBattleTroopState ally in _battleFacade.Troops.GetAllAlliesOf(teamState.Id))
            {
                foreach (IBattleTroopState enemy in _battleFacade.Troops.GetAllEnemiesOf(teamState.Id))
                {
                    int distanceFromEnemyToAlly = 0;
                    int maxAttackRange = 0;
                    DamageType attackType = DamageType.Invalid;
                    if (enemy.GetIsRanged())
                    {
                        distanceFromEnemyToAlly = _battleFacade.Level.Distance(enemy.Position, ally.Position);
                        maxAttackRange = enemy.Stats.RangedAttack.Range.GetValue().max;
                        attackType = DamageType.Ranged;
                    }
                    else
                    {
                        var path = _battleFacade.Level.PointsInPath(enemy, enemy.Position, ally.Position);
                        // Enemies with no valid path to this ally are skipped rather than treated
                        // as out of range.
                        if (!path.GetIsValid()) continue;
                        distanceFromEnemyToAlly = path.Length - 1;
                        int movement = enemy.Stats.Movement.GetValue();
                        int attackRange = enemy.Stats.MeleeAttack.Range.GetValue().max;
                        maxAttackRange = movement + attackRange;
                        attackType = DamageType.Melee;
                    }
                    
                    if (distanceFromEnemyToAlly > maxAttackRange) continue;

                    // A preview whose minimum damage is 0 or less does not count as a threat.
                    if (_battleFacade.Troops.GetAttackPreview(enemy, ally, attackType)
                            .DamageRange.min <= 0) continue;

                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Only ranged troops add to the score, each as maximum damage times stack size; for
        /// example, damage 5 and size 10 add 50. The team's commander is picked by comparing teamId
        /// with the attacking team's Id.
        /// </summary>
        private float GetTeamScore(int teamId)
        {
            float score = 0f;

            // Calculate troop threat level.
            var rangedUnits = _battleFacade.Troops.GetAliveTroopsForTeam(teamId)
                .Where(x => x.GetIsRanged());
            foreach (var unit in rangedUnits)
            {
                score += unit.Stats.Damage.GetValue().max * unit.Stats.Size;
            }

            // Calculate essence threat level.
            var commander = _battleFacade.Teams.AttackingTeam.Id == teamId
                ? (ICommanderState) _battleFacade.Commanders.Attacker
                : _battleFacade.Commanders.Defender;
            if (commander == null || commander.EssenceWallet.AlwaysEmpty)
            {
                return score;
            }

            // Essence adds amount × 20 × skill tier × (1 + spell power percent / 200); for
            // example, 3 essence at tier 2 with 50% power adds 150.
            float spellDamageMultiplier = 1f + commander.Stats.SpellDamagePowerPercent.GetValue() / 200f;
            foreach ((EssenceType type, int amount) in _battleFacade.Commanders.GetTotalEssenceAmounts(commander.Id))
            {
                score += amount * AverageDamagePerEssence
                                * GetSpellTierMultiplier(type, commander)
                                * spellDamageMultiplier;
            }

            return score;
        }

        /// <summary>
        /// Maps each essence type to one skill and uses the commander's highest level in that skill
        /// as the multiplier, or 1 when the commander lacks it. Any essence type outside the five
        /// listed throws.
        /// </summary>
        private float GetSpellTierMultiplier(EssenceType type, ICommanderState commander)
        {
            SkillTypes skillType;
            switch (type)
            {
                case EssenceType.Order: skillType = SkillTypes.MovementControl;
                    break;
                case EssenceType.Creation: skillType = SkillTypes.HealingSurge;
                    break;
                case EssenceType.Chaos: skillType = SkillTypes.GatesOfTheBeyond;
                    break;
                case EssenceType.Arcana: skillType = SkillTypes.MagicRelocation;
                    break;
                case EssenceType.Destruction: skillType = SkillTypes.SorceryProficiency;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"What the hell kind of essence is {type}?");
            }
            
            var skillLevel = commander.Skills
                .Where(sr => sr.Skill == skillType)
                .Max(sr => (int?)sr.Level);
            if (!skillLevel.HasValue)
            {
                return 1;
            }

            return skillLevel.Value;
        }

        private void RemoveExistingTargetBlackboardObjects()
        {
            // Clears the old objects of both teams, so each team keeps at most one aggressor
            // object from this option.
            Blackboard.GetObjects<IsAggressorBlackboardObject>()
                .Where(o => o.TeamId == _attackerTeam.Id ||
                            o.TeamId == _defenderTeam.Id)
                .ForEach(o => Blackboard.RemoveObject(o));
        }

        public void Reinitialize(ITeamState attackerTeam, ITeamState defenderTeam)
        {
            _attackerTeam = attackerTeam;
            _defenderTeam = defenderTeam;
        }

        public override void Reset()
        {
            base.Reset();
            _attackerTeam = null;
            _defenderTeam = null;
        }

        protected sealed override void InitConsiderations()
        {
            Consider("Always", _ =>
            {
                // Fixed score 100, so this option is always eligible to run.
                var calc = EditableOptionUtilities.TakeCalculation(AiPool, 40);
                calc.Score = 100;
                return calc;
            });
        }

        /// <summary>
        /// Reports the attacker's team, although the option writes objects for both teams.
        /// </summary>
        public override int TeamId => _attackerTeam.Id;

        public override string Name => $"Re-evaluate who is aggressor/defender of {_platformNameManager.GetName(_attackerTeam)} and {_platformNameManager.GetName(_defenderTeam)}";

        public override byte Icon => AiDebuggerIcon.strategic;
    }
}
