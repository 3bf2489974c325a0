/*
 * Holds the five decision pools the battle AI draws from (actions, options, calculators,
 * considerations and utility calculations) and exposes each one through the matching abstract
 * property of the base pool. The pools are built through the Zenject container in Initialize, so
 * their own injected dependencies are filled. Until Initialize runs, every property returns null.
 * Dispose releases all five pools in the order they were created.
 */
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using Fennelia.UtilityAI.Settings;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using UnityEngine;
using Zenject;
using SongsOfConquest.Common.Ai.Battle.Action;
using SongsOfConquest.Common.Ai.Battle.Options;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Pooling;

namespace SongsOfConquest.Common.Ai.Battle
{
    public class BattleAIPool : AbstractAiPool, IInitializable, System.IDisposable
    {
        /// <summary>
        /// Used only in Initialize, to build the pools with injection.
        /// </summary>
        [Inject] private DiContainer _container;

        private ActionPool<AbstractPoolableBattleAction> _actions;
        protected override IDecisionPool ActionPool => _actions;
        private OptionPool<PoolableBattleOption> _options;
        protected override IDecisionPool OptionPool => _options;
        private CalculatorPool<AbstractPoolableBattleCalculator> _calculators;
        protected override IDecisionPool CalculatorPool => _calculators;
        private ConsiderationPool<IPoolableBattleConsideration> _considerations;
        protected override IDecisionPool ConsiderationPool => _considerations;
        private UtilityCalculationPool<IPoolableBattleUtilityCalculation> _utilityCalculations;
        protected override IDecisionPool UtilityCalculationPool => _utilityCalculations;

        /// <summary>
        /// The constructor stays empty because Zenject fills injected fields only after
        /// construction, so _container is not yet available here.
        /// </summary>
        [Inject]
        public BattleAIPool()
        {
        }

        public void Initialize()
        {
            _actions = _container.Instantiate<ActionPool<AbstractPoolableBattleAction>>();
            _options = _container.Instantiate<OptionPool<PoolableBattleOption>>();
            _calculators = _container.Instantiate<CalculatorPool<AbstractPoolableBattleCalculator>>();
            _considerations = _container.Instantiate<ConsiderationPool<IPoolableBattleConsideration>>();
            _utilityCalculations = _container.Instantiate<UtilityCalculationPool<IPoolableBattleUtilityCalculation>>();
        }

        /// <summary>
        /// Requires that Initialize has run, since each pool is dereferenced without a null check.
        /// </summary>
        public void Dispose()
        {
            _actions.Dispose();
            _options.Dispose();
            _calculators.Dispose();
            _considerations.Dispose();
            _utilityCalculations.Dispose();
        }
    }
}
