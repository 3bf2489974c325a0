/*
 * Owns five typed pools of adventure AI decision objects (actions, options, calculators,
 * considerations and utility calculations) and exposes each through the base class's IDecisionPool
 * properties. Zenject injects the container first, then Initialize builds every pool through it.
 * Until Initialize has run, the fields and so the properties are null. Dispose tears down the same
 * five pools.
 */
using System;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Options;
using Zenject;

namespace SongsOfConquest.Common.Ai.Adventure
{
	public class AdventureAIPool : AbstractAiPool, IInitializable, IDisposable
	{
		[Inject]
		private DiContainer _container;

		private ActionPool<AbstractPoolableAdventureAction> _actions;
		private OptionPool<PoolableAdventureOption> _options;
		private CalculatorPool<AbstractPoolableAdventureCalculator> _calculators;
		private ConsiderationPool<IPoolableAdventureConsideration> _considerations;
		private UtilityCalculationPool<IPoolableAdventureUtilityCalculation> _utilityCalculations;

		protected override IDecisionPool ActionPool => _actions;
		protected override IDecisionPool OptionPool => _options;
		protected override IDecisionPool CalculatorPool => _calculators;
		protected override IDecisionPool ConsiderationPool => _considerations;
		protected override IDecisionPool UtilityCalculationPool => _utilityCalculations;

		[Inject]
		public AdventureAIPool()
		{
		}

		public void Initialize()
		{
			// Building each pool through the container lets it receive its own injected
			// dependencies.
			_actions = _container.Instantiate<ActionPool<AbstractPoolableAdventureAction>>();
			_options = _container.Instantiate<OptionPool<PoolableAdventureOption>>();
			_calculators = _container.Instantiate<CalculatorPool<AbstractPoolableAdventureCalculator>>();
			_considerations = _container.Instantiate<ConsiderationPool<IPoolableAdventureConsideration>>();
			_utilityCalculations = _container.Instantiate<UtilityCalculationPool<IPoolableAdventureUtilityCalculation>>();
		}

		public void Dispose()
		{
			// If Initialize never ran, this throws on the first call, because the fields are still
			// null.
			_actions.Dispose();
			_options.Dispose();
			_calculators.Dispose();
			_considerations.Dispose();
			_utilityCalculations.Dispose();
		}
	}
}
