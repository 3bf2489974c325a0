/*
 * Scores attacking a guarded map entity by passing its guard troops to a pooled
 * CommanderAttackThreatCalculator. Reinitialize looks up the entity's IIsGuardedComponent once.
 * Every Calculate reads the current guard troops, runs them through the troop-list overload of the
 * threat calculator and copies its score and multiplier unchanged.
 */
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure.Calculator
{
    public class CommanderIsGuardedMapEntityCalculator : AbstractPoolableAdventureCalculator, IReinitializable<ICommanderState, IMapEntity>
    {
        [Inject] private IAiPool _aiPool;
        
        private ICommanderState _commander;
        private IMapEntity _mapEntityToAttack;
        private IIsGuardedComponent _isGuardedComponent;
        
        public override int InitialPoolCount => 1;
        
        public void Reinitialize(ICommanderState commander, IMapEntity mapEntityToAttack)
        {
            _commander = commander;
            _mapEntityToAttack = mapEntityToAttack;
            // The entity must have an IIsGuardedComponent; ThreatLevelCalculation dereferences it
            // without a check.
            _isGuardedComponent = _mapEntityToAttack.GetComponent<IIsGuardedComponent>();
        }

        public override void Calculate()
        {
            var (score, multiplier) = ThreatLevelCalculation;
            NeedScore = score;
            NeedMultiplier = multiplier;
        }
        
        private (AiUtilityScore, float) ThreatLevelCalculation
        {
            get
            {
                // Troops are read at calculation time, so changes to the guard between
                // Reinitialize and Calculate are reflected.
                var troops = _isGuardedComponent.GetTroops();
                
                var threatLevelCalculation = _aiPool.Calculator.Take<CommanderAttackThreatCalculator>();
                // The troop-list overload clears the defending commander, so the inner calculator
                // treats these guards as a neutral target. Challenging or Overwhelming guards are
                // therefore discarded.
                threatLevelCalculation.Reinitialize(_commander, troops);
                threatLevelCalculation.Calculate();
                return (threatLevelCalculation.NeedScore, threatLevelCalculation.NeedMultiplier);
            }
        }
    }
}
