/*
 * Binds a debug container into the DI container for the adventure or battle context, as a non-lazy
 * singleton. When a container is bound at the server location, it publishes itself through a
 * static ServerInstance on Initialize and clears that on Dispose. This gives debug code static
 * access to server-side services. AdventureDebugContainer resolves the region manager, facade,
 * pool, factories and localization from the container on every property read. It creates its two
 * need calculators lazily and caches them.
 */
using System;
using Zenject;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;

namespace SongsOfConquest.Common.Ai
{
    public static class AiDebugInstaller
    {
        public static void Install(DiContainer container, BindingLocation location, ContextIdentifier context)
        {
            // Any other ContextIdentifier falls through, and nothing is bound.
            switch (context)
            {
                case ContextIdentifier.Adventure:
                    // BindInterfacesAndSelfTo also binds IInitializable and IDisposable, so
                    // Zenject calls Initialize and Dispose. NonLazy creates the binding at startup
                    // instead of on first request.
                    container.BindInterfacesAndSelfTo<AdventureDebugContainer>()
                        .FromInstance(new AdventureDebugContainer(container, location))
                        .AsSingle()
                        .NonLazy();
                    break;
                case ContextIdentifier.Battle:
                    container.BindInterfacesAndSelfTo<BattleDebugContainer>()
                        .FromInstance(new BattleDebugContainer(container, location))
                        .AsSingle()
                        .NonLazy();
                    break;
            }
        }
    }
    
    public class AdventureDebugContainer : IInitializable, IDisposable
    {
        public static AdventureDebugContainer ServerInstance;
        
        private readonly DiContainer _container;
        
        private readonly BindingLocation _location;

        private Adventure.Calculator.WalletNeedCalculator _walletNeedCalculator;
        
        private Adventure.Calculator.IncomeNeedCalculator _incomeNeedCalculator;
    
        [Inject] public AdventureDebugContainer(DiContainer container, BindingLocation location)
        {
            _container = container;
            _location = location;
        }
        
        /// <summary>
        /// Resolved again on every access, so this always returns whatever the container holds at
        /// that moment.
        /// </summary>
        public IRegionManager<AdventureRegionData> RegionManager { get => _container.Resolve<IRegionManager<AdventureRegionData>>(); }

        public ICommonAdventureFacade AdventureFacade { get => _container.Resolve<ICommonAdventureFacade>(); }

        
        /// <summary>
        /// The ??= creates the calculator only once. If the factory's result is not this type, the
        /// `as` cast gives null and the next read tries again.
        /// </summary>
        public Adventure.Calculator.WalletNeedCalculator WalletNeedCalculator { get => _walletNeedCalculator ??= Factory.Calculator.Create<Adventure.Calculator.WalletNeedCalculator>() as Adventure.Calculator.WalletNeedCalculator; }

        public Adventure.Calculator.IncomeNeedCalculator IncomeNeedCalculator { get => _incomeNeedCalculator ??= Factory.Calculator.Create<Adventure.Calculator.IncomeNeedCalculator>() as Adventure.Calculator.IncomeNeedCalculator; }

        public IDebuggableAiPool Pool { get => _container.Resolve<IDebuggableAiPool>(); }
        
        public IAiFactoryCollection Factory { get => _container.Resolve<IAiFactoryCollection>(); }
        
        public Localization.ILocalizationHandler Localization => _container.Resolve<Localization.ILocalizationHandler>();

        public void Initialize()
        {
            // Only a server-bound container sets the static. A client-bound one leaves it
            // untouched.
            if (_location == BindingLocation.Server)
            {
                ServerInstance = this;
            }
        }
        
        public void Dispose()
        {
            // Mirrors Initialize, so disposing a client-bound container never clears the server's
            // instance.
            if (_location == BindingLocation.Server)
            {
                ServerInstance = null;
            }

        }
    }
    
    public class BattleDebugContainer : IInitializable, IDisposable
    {
        public static BattleDebugContainer ServerInstance;
        
        private DiContainer _container;
        
        private BindingLocation _location;
        
        [Inject] public BattleDebugContainer(DiContainer container, BindingLocation location)
        {
            _container = container;
            _location = location;
        }

        public void Initialize()
        {
            if (_location == BindingLocation.Server)
            {
                ServerInstance = this;
            }
        }
        
        public void Dispose()
        {
            if (_location == BindingLocation.Server)
            {
                ServerInstance = null;
            }
        }
    }
}
