/*
 * Scores the Aim ability for a troop at the position its move action targets. The "Should use"
 * consideration checks the enemies twice. First it asks whether a real ranged attack from that
 * position would do damage. If not, it asks whether an enemy lies within the troop's maximum
 * ranged range plus a bacteria range modifier. It records the two answers in instance flags. The
 * "Use Aim ability" consideration then reads those flags, together with the team's aggressor state
 * on the blackboard, to pick a score tier.
 */
using System.Linq;
using UtilityAI = Fennelia.UtilityAI;

namespace SongsOfConquest.Common.Ai.Battle.Options
{
    using Battle = SongsOfConquest.Common.Battle;

    public class TroopAbilityAimOption : AbstractTroopAbilityOption
    {
        /// <summary>
        /// Set when at least one enemy can be damaged by a ranged attack made from the move
        /// action's target position. Read by the second consideration to lower or raise the score
        /// depending on aggression.
        /// </summary>
        private bool _isWithinRangedAttackRange;

        /// <summary>
        /// Set only when the ordinary ranged check found nothing but an enemy is still within the
        /// raw distance test that adds the bacteria range modifier.
        /// </summary>
        private bool _isWithinRangedAttackRangeWithAim;
        
        public TroopAbilityAimOption(
            Battle.ICommonBattleFacade battleFacade,
            Battle.Facade.ICommonBattleCommandsFacade commandsFacade,
            Battle.ITroopAbilityUtility abilityUtility) 
            : base(battleFacade, commandsFacade, abilityUtility)
        { }

        protected override TroopAbilityType Ability => TroopAbilityType.Aim;
        protected override bool UsePositionConsiderations => true;
        
        protected override bool UseTargetPosition => false;
        
        public override bool AlwaysGood => true;
        
        protected override void InitAbilityConsiderations()
        {
            // Both flags are reset to false here, when the considerations are registered; the
            // closures below only ever set them to true.
            _isWithinRangedAttackRange = false;
            _isWithinRangedAttackRangeWithAim = false;
            
            Consider("Should use", input =>
            {
                // evaluate what to do
                var targetData = input.Targets.Get(Troop);

                foreach (var enemy in targetData.AllEnemiesOf)
                {
                    // First pass: for each enemy, it needs a possible ranged attack from the
                    // target position, then the calculator's range check, then a preview that is
                    // forced in range. It stops at the first enemy whose preview has a nonzero
                    // minimum damage.
                    if (Troop.CouldPerformRangedAttackIfAtPosition(input.Converter, input.BattleFacade,
                            MoveAction.TargetPosition))
                    {
                        var isWithinRange = Battle.BattleCalculator.GetIsWithinRange(
                            Troop,
                            MoveAction.TargetPosition,
                            enemy.Position, Battle.DamageType.Ranged,
                            input.BattleFacade.Level);

                        if (isWithinRange)
                        {
                            var isWithinDeadlyRange = input.BattleFacade.Troops.GetIsWithinDeadlyRange(
                                Troop,
                                MoveAction.TargetPosition,
                                enemy.Position,
                                Battle.DamageType.Ranged);
                            var targetPositionIsDifferentFromCurrentPosition =
                                MoveAction.TargetPosition != Troop.Position;
                            var preview = input.BattleFacade.Troops.GetAttackPreview(
                                Troop,
                                enemy,
                                Battle.DamageType.Ranged,
                                forceIsWithinRange: true,
                                forceIsWithinDeadlyRange: isWithinDeadlyRange);

                            // A zero minimum damage means the attack might do nothing, so that
                            // enemy does not count as reachable.
                            if (preview.DamageRange.min > 0)
                            {
                                _isWithinRangedAttackRange = true;
                                break;
                            }
                        }
                    }
                }

                // The second pass runs only when the first found no target. It skips the
                // ranged-attack capability check and the calculator's range test, and compares
                // plain level distance against the widened range.
                if (!_isWithinRangedAttackRange)
                {
                    var rangeModifier = input.GetBacteriaModifierValue(
                        null,
                        BacteriaTypes.LostMineShaft,
                        Bacterias.BacteriaModifierType.TroopRangedRange);
                    // Example: a maximum ranged range of 6 and a modifier of 2 give range 8, so an
                    // enemy at distance 8 passes and one at 9 does not.
                    var range = Troop.Stats.RangedAttack.Range.GetValue().max + rangeModifier;

                    foreach (var enemy in targetData.AllEnemiesOf)
                    {
                        var distance = input.BattleFacade.Level.Distance(MoveAction.TargetPosition, enemy.Position);

                        if (distance <= range)
                        {
                            var isWithinDeadlyRange = input.BattleFacade.Troops.GetIsWithinDeadlyRange(
                                Troop,
                                MoveAction.TargetPosition,
                                enemy.Position,
                                Battle.DamageType.Ranged);
                            var targetPositionIsDifferentFromCurrentPosition =
                                MoveAction.TargetPosition != Troop.Position;
                            var preview = input.BattleFacade.Troops.GetAttackPreview(
                                Troop,
                                enemy,
                                Battle.DamageType.Ranged,
                                forceIsWithinRange: true,
                                forceIsWithinDeadlyRange: isWithinDeadlyRange);

                            if (preview.DamageRange.min > 0)
                            {
                                _isWithinRangedAttackRangeWithAim = true;
                                break;
                            }
                        }
                    }
                }
                
                var aggressorBlackboardObject =
                    Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o =>
                        o.TeamId == Troop.TeamId);

                // An aggressor team discards Aim unless the widened check found a target. Every
                // other case returns Indifferent, so this consideration only vetoes and never adds
                // score.
                if (aggressorBlackboardObject.IsAggressor && !_isWithinRangedAttackRangeWithAim)
                {
                    return UtilityAI.UtilityCalculation.ThrowAway;
                }
                
                return UtilityAI.UtilityCalculation.Indifferent;
            });
            
            Consider("Use Aim ability", input =>
            {
                var aggressorBlackboardObject =
                    Blackboard.GetObjects<IsAggressorBlackboardObject>().FirstOrDefault(o =>
                        o.TeamId == Troop.TeamId);
                
                // The base tier is inverted by aggression. An aggressor gets the minimum tier and
                // a non-aggressor gets the average tier. When a normal ranged target exists, the
                // two swap.
                var score = aggressorBlackboardObject.IsAggressor ? AbilityMinScore : AbilityAverageScore;

                if (_isWithinRangedAttackRange)
                {
                    score = aggressorBlackboardObject.IsAggressor ? AbilityAverageScore : AbilityMinScore;
                }

                // Staying in place with no moves taken, while only the widened range reaches an
                // enemy, overrides everything with the maximum tier.
                if (MoveAction.TargetPosition == Troop.Position 
                    && Troop.MovesTaken == 0 
                    && !_isWithinRangedAttackRange 
                    && _isWithinRangedAttackRangeWithAim)
                {
                    score = AbilityMaxScore;
                }

                var calc = TakeCalculation(40);
                calc.Score = score * input.Defines.Considerations.Ability.AimScore;

                return calc;
            });
        }
    }
}
