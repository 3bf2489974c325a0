/*
 * Registers the AI services of one game context into a Zenject container. The installer is invoked
 * with a binding location, a context, two provider settings objects and the battle defines, which
 * land in its injected fields before InstallBindings runs. InstallBindings installs the generic AI
 * factories and the shared blackboard services for every context, then branches on the context.
 * Adventure gets economy, region, reasoner and decision-input bindings; battle gets the battle AI,
 * its inputs and its commander and troop reasoners. Reasoners and their option-provider lists are
 * bound under string ids, and decision inputs receive their policies through conditional bindings
 * keyed on the type being injected.
 */
using System;
using System.Collections.Generic;
using Fennelia.UtilityAI;
using Fennelia.UtilityAI.Blackboard;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Ai.Adventure.Action;
using SongsOfConquest.Common.Ai.Adventure.Builder;
using SongsOfConquest.Common.Ai.Adventure.Calculator;
using SongsOfConquest.Common.Ai.Adventure.Options;
using SongsOfConquest.Common.Ai.Battle;
using SongsOfConquest.Common.Ai.Blackboard;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Regions;
using SongsOfConquest.Server.Ai.Adventure;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    /// <summary>
    /// The generic arguments are, in order, the five values passed to Install and then the
    /// installer type itself; Zenject matches each value to the injected field of the same type.
    /// </summary>
    public class AiInstaller : Installer<BindingLocation, ContextIdentifier, AiBattleActionsProvider.Settings, AiLongTermBattleOptionProvider.Settings, BattleAiDefines, AiInstaller>
    {
        /// <summary>
        /// Used to gate the server-only bindings in InstallAdventure, and bound as a conditional
        /// instance for BattleAi, AdventureAi and CommanderLevelUpAi.
        /// </summary>
        [Inject] 
        private BindingLocation _location;
        
        /// <summary>
        /// Selects the branch InstallBindings installs; any value other than Adventure or Battle
        /// installs only the shared part and the debug installer.
        /// </summary>
        [Inject]
        private ContextIdentifier _context;
        
        /// <summary>
        /// Passed explicitly to InstallBattle and from there into the AiBattleActionsProvider
        /// constructor; the adventure branch never reads it.
        /// </summary>
        [Inject]
        private AiBattleActionsProvider.Settings _battleActionsProviderSettings;
        
        /// <summary>
        /// Read directly by InstallBattleReasoners for the AiLongTermBattleOptionProvider
        /// constructor, unlike the actions settings, which travel as a parameter.
        /// </summary>
        [Inject]
        private AiLongTermBattleOptionProvider.Settings _longTermBattleActionSettings;
        
        /// <summary>
        /// Only used in InstallBattle, where it is bound as the battle container's BattleAiDefines
        /// instance.
        /// </summary>
        [Inject]
        private BattleAiDefines _battleAiDefines;

        public override void InstallBindings()
        {
            // Factories and the blackboard services below are installed for every context, ahead
            // of the context switch.
            InstallFactories();
            // Single plus NonLazy means one instance of each is created when the container starts,
            // even if nothing requests it; BindInterfacesAndSelfTo makes it resolvable by concrete
            // type and by each of its interfaces.
            Container.BindInterfacesAndSelfTo<BasicBlackboard>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<AiBlackboardController>().AsSingle().NonLazy();
            // Unlike the two lines above, the registry is lazy and is only built on first resolve.
            Container.BindInterfacesAndSelfTo<AiScriptedDataRegistry>().AsSingle();

            // There is no default case, so contexts other than Adventure and Battle get no
            // context-specific bindings.
            switch (_context)
            {
                case ContextIdentifier.Adventure:
                    InstallAdventure();
                    break;
                case ContextIdentifier.Battle:
                    InstallBattle(_battleActionsProviderSettings);
                    break;
            }
            // Runs after the branch for every context and receives the same location and context
            // values as this installer.
            AiDebugInstaller.Install(Container, _location, _context);
        }

        /// <summary>
        /// Each BindFactoryCustomInterface call maps one concrete AI type to a GenericAiFactory
        /// exposed under IGenericFactory of that type's interface. A consumer asking for
        /// IGenericFactory&lt;IAiAction&gt;, for example, gets the factory that creates
        /// CommanderInteractAction.
        /// </summary>
        private void InstallFactories()
        {
            // consideration factories
            Container.BindFactoryCustomInterface<Adventure.Consideration, GenericAiFactory<Adventure.Consideration, IAiConsideration>,
                IGenericFactory<IAiConsideration>>();
            
            // action factories
            Container.BindFactoryCustomInterface<CommanderInteractAction,GenericAiFactory<CommanderInteractAction, IAiAction>,
                IGenericFactory<IAiAction>>();

            // option factories
            Container.BindFactoryCustomInterface<EndAdventureTurnOption,GenericAiFactory<EndAdventureTurnOption, IAiOption<IDecisionInput>>,
                IGenericFactory<IAiOption<IDecisionInput>>>();
            // Same pattern for need calculators: ClaimNeedCalculator is the concrete type behind
            // IGenericFactory<IAiNeedCalculator>.
            Container.BindFactoryCustomInterface<ClaimNeedCalculator, GenericAiFactory<ClaimNeedCalculator, IAiNeedCalculator>,
                IGenericFactory<IAiNeedCalculator>>();

            // Bound after the factories in this method and created eagerly at container start.
            Container.BindInterfacesAndSelfTo<AiFactoryCollection>().AsSingle().NonLazy();
        }

        /// <summary>
        /// Installs the adventure services group by group, then the server-only extras.
        /// ILaunchSettings is not bound in this installer, so it must already be resolvable from
        /// this container or a parent when the Resolve below runs.
        /// </summary>
        private void InstallAdventure()
        {
            // Bound to its own type only, not to its interfaces, and created at startup.
            Container.Bind<AdventureAiDebug>().AsSingle().NonLazy();
            InstallAnalytics();
            InstallSetupAndPreferences();
            InstallRegion();
            InstallCore();
            InstallGrudge();
            InstallBlackboard();
            InstallEconomy();
            InstallSystems();
            InstallAdventureReasoners();
            InstallAdventureDecisionInputData();
            // Resolve runs immediately during installation, not at injection time; if the settings
            // cannot be resolved yet, installation fails on this line.
            var settings = Container.Resolve<ILaunchSettings>();
            // Both conditions must hold: with the data dump enabled on a client, or disabled on
            // the server, no reporter is bound.
            if (settings.EnableAiDataDump && _location == BindingLocation.Server)
            {
                // WithArguments hands the host string from the launch settings to the reporter's
                // constructor; its other constructor parameters are filled by the container.
                Container.BindInterfacesAndSelfTo<AiDataReporter>().AsSingle().WithArguments(settings.ElastisearchHost).NonLazy();
            }

            // Only the server gets the auto-responder, and it is reachable through its interfaces
            // only.
            if (_location == BindingLocation.Server)
            {
                Container.BindInterfacesTo<ServerAdventureAiCommandAutoResponder>().AsSingle();
            }
        }

        /// <summary>
        /// Binds the battle AI and its helpers and the defines, then adds the battle inputs and
        /// reasoners.
        /// </summary>
        private void InstallBattle(AiBattleActionsProvider.Settings battleActionSettings)
        {
            // This conditional binding makes the location visible to BattleAi only; other battle
            // types asking for BindingLocation do not receive it from here.
            Container.BindInstance(_location).AsSingle().WhenInjectedInto<BattleAi>();
            Container.BindInterfacesAndSelfTo<BattleAi>().AsSingle();
            Container.Bind<Common.Ai.Battle.Options.BattleUtilityHelpers>().AsSingle();
            // Like AdventureAIPool, the battle pool is reachable only through its interfaces.
            Container.BindInterfacesTo<BattleAIPool>().AsSingle();
            Container.BindInterfacesAndSelfTo<AiBattleBlackboardObjectLifecycleKnowledgeSource>().AsSingle();
            
            // Registers the very defines object passed to the installer, so every consumer in the
            // battle container shares that instance.
            Container.Bind<Common.Ai.Battle.BattleAiDefines>().FromInstance(_battleAiDefines).AsSingle();
            
            InstallBattleInputData();
            InstallBattleReasoners(battleActionSettings);
        }


        /// <summary>
        /// The small helpers below each register one or two singles; those marked NonLazy are
        /// created at container start, the rest wait for first use.
        /// </summary>
        private void InstallAnalytics()
        {
            Container.BindInterfacesAndSelfTo<Adventure.Analytics.AiAnalyticsEvents>().AsSingle().NonLazy();
        }

        private void InstallGrudge()
        {
            Container.BindInterfacesAndSelfTo<AiGrudgeController>().AsSingle().NonLazy();
        }

        /// <summary>
        /// One pathfinder pool, specialised to AdventureRegionData, is shared by all region users
        /// in the adventure container.
        /// </summary>
        private void InstallRegion()
        {
            Container.BindInterfacesAndSelfTo<SongsOfConquest.Regions.RegionPathfinderPool<AdventureRegionData>>().AsSingle();
        }

        private void InstallSetupAndPreferences()
        {
            Container.BindInterfacesAndSelfTo<AiSetup>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PreferenceController>().AsSingle();
        }

        private void InstallCore()
        {
            // Each BindInstance is limited by WhenInjectedInto to a single target type, so two
            // bindings are needed to give the location to both AdventureAi and CommanderLevelUpAi.
            Container.BindInstance(_location).WhenInjectedInto<AdventureAi>();
            Container.BindInstance(_location).WhenInjectedInto<CommanderLevelUpAi>();
            // Both AIs are created eagerly at container start.
            Container.BindInterfacesAndSelfTo<AdventureAi>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CommanderLevelUpAi>().AsSingle().NonLazy();
            // Pool and terrain are exposed only through their interfaces and cannot be resolved by
            // concrete type.
            Container.BindInterfacesTo<AdventureAIPool>().AsSingle();
            Container.BindInterfacesTo<AiTerrain>().AsSingle();
        }

        /// <summary>
        /// Two blackboard knowledge sources, both lazy singles.
        /// </summary>
        private void InstallBlackboard()
        {
            Container.BindInterfacesAndSelfTo<AiTriggerKnowledgeSource>().AsSingle();
            Container.BindInterfacesAndSelfTo<AiAdventureBlackboardObjectLifecycleKnowledgeSource>().AsSingle();
        }
        /// <summary>
        /// The role evaluator is eager and interface-only, the threat map manager is eager, and the
        /// mood updater is lazy.
        /// </summary>
        private void InstallSystems()
        {
            Container.BindInterfacesTo<AiCommanderRoleEvaluator>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<AiThreatMapManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<AiCommanderMoodUpdater>().AsSingle();
        }
        /// <summary>
        /// Every economy service except AiBudgetEvaluator is created at startup; AiExpenses is
        /// reachable only through its interfaces.
        /// </summary>
        private void InstallEconomy()
        {
            Container.BindInterfacesTo<AiExpenses>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<AiResourceTrader>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PriorityBudget>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PriorityBudgetLifecycle>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<AiBudgetEvaluator>().AsSingle();
        }

        /// <summary>
        /// Each reasoner is bound as one instance under four interfaces and a string id. The id
        /// keeps the two IAiReasoner&lt;ITeamState&gt; bindings apart, so a consumer has to request
        /// the exact id to get the right one. The provider lists below are bound under ids of their
        /// own.
        /// </summary>
        private void InstallAdventureReasoners()
        {
            Container.Bind<IAiReasonerEvents, IAiReasoner<ITeamState>, IAiDebugger, IDisposable>()
                .WithId("ai_scripted_team_reasoner")
                .To<AiScriptedReasoner>()
                .AsSingle().NonLazy();

            Container.Bind<IAiReasonerEvents, IAiReasoner<ITeamState>, IAiDebugger, IDisposable>()
                .WithId("ai_team_reasoner")
                .To<AiTeamReasoner>()
                .AsSingle().NonLazy();

            Container.Bind<IAiReasonerEvents, IAiReasoner<ICommanderState>, IAiDebugger, IDisposable>()
                .WithId("ai_commander_reasoner")
                .To<AiCommanderReasoner>()
                .AsSingle().NonLazy();

            // The level-up reasoner works on LevelUpContext rather than team or commander state.
            Container.Bind<IAiReasonerEvents, IAiReasoner<LevelUpContext>, IAiDebugger, IDisposable>()
                .WithId("ai_commander_level_up_reasoner")
                .To<AiCommanderLevelUpReasoner>()
                .AsSingle().NonLazy();
            
            // The provider is created here, outside the container, so the same object can be
            // registered as an IKnowledgeSource and also placed in the list below; because it is
            // made with new, it gets no constructor injection.
            var aiScriptedOptionProvider = new AiScriptedOptionProvider();
            Container.Bind<IKnowledgeSource>().FromInstance(aiScriptedOptionProvider);
            // Binding the list instance keeps the entry order as written. The OnInstantiated
            // callback runs Container.Inject on each entry to fill its injected members, including
            // AiLongTermReasoningProvider, which has no binding of its own in this installer.
            Container
                .Bind<IList<IAiOptionProvider<ITeamState>>>().WithId("ai_scripted_team_providers")
                .FromInstance(
                    new List<IAiOptionProvider<ITeamState>>
                    {
                        aiScriptedOptionProvider,
                        new AiLongTermReasoningProvider()
                    })
                .OnInstantiated<IList<IAiOptionProvider<ITeamState>>>((_, l) => l.ForEach(p => Container.Inject(p)));
            
            // Same pattern: within the team list, only the region-select provider is also
            // registered as a knowledge source.
            var aiRegionSelectOptionProvider = new AiRegionSelectOptionProvider();
            Container.Bind<IKnowledgeSource>().FromInstance(aiRegionSelectOptionProvider);
            // Six providers for the regular team reasoner; five of them are created inline and
            // reach the container only through this list.
            Container
                .Bind<IList<IAiOptionProvider<ITeamState>>>().WithId("ai_team_providers")
                .FromInstance(
                    new List<IAiOptionProvider<ITeamState>>
                    {
                        new AiCommanderRecruitmentProvider(),
                        new AiMapEntityRecruitmentProvider(),
                        new AiRecruitmentLocationProvider(),
                        aiRegionSelectOptionProvider,
                        new AiBuildingsProvider(),
                        new AiEndAdventureTurnProvider()
                    })
                .OnInstantiated<IList<IAiOptionProvider<ITeamState>>>((_, l) => l.ForEach(p => Container.Inject(p)));

            // The commander list holds one provider, which is also a knowledge source.
            var aiInteractWithAdventureProvider = new AiInteractWithAdventureProvider();
            Container.Bind<IKnowledgeSource>().FromInstance(aiInteractWithAdventureProvider);
            Container
                .Bind<IList<IAiOptionProvider<ICommanderState>>>().WithId("ai_commander_providers")
                .FromInstance(
                    new List<IAiOptionProvider<ICommanderState>>
                    {
                        aiInteractWithAdventureProvider,
                    })
                .OnInstantiated<IList<IAiOptionProvider<ICommanderState>>>((_, l) => l.ForEach(p => Container.Inject(p)));
            
            // The level-up list holds one provider that is not registered as a knowledge source.
            Container
                .Bind<IList<IAiOptionProvider<LevelUpContext>>>().WithId("ai_commander_level_up_providers")
                .FromInstance(
                    new List<IAiOptionProvider<LevelUpContext>>
                    {
                        new AiCommanderLevelUpProvider()
                    })
                .OnInstantiated<IList<IAiOptionProvider<LevelUpContext>>>((_, l) => l.ForEach(p => Container.Inject(p)));
        }

        /// <summary>
        /// Decision inputs get their policies by injection. Each policy is bound AsCached with a
        /// When filter on the type being injected, so one instance per binding is shared by exactly
        /// the types in its filter, and no other type receives it.
        /// NearestSafeRegionPathDecisionInput, for example, matches six bindings:
        /// AllRegionsRebuiltPolicy, RegionDeletedInvalidateAllPolicyProxy, NewAdventureTurnPolicy,
        /// MagicGateStateChangedPolicy, BeaconClaimedPolicy and
        /// AiBeforeNewAdventureThinkLoopPolicy.
        /// </summary>
        private void InstallAdventureDecisionInputData()
        {
            // The troops-changed policy is injected only into its permutation proxy, and the proxy
            // only into CommanderThreatLevelDecisionInput, so that input reaches the policy
            // through the proxy.
            Container.BindInterfacesAndSelfTo<CommanderTroopsChangedPolicy>()
                    .AsCached()
                    .WhenInjectedInto<CommanderTroopsChangedPermutationPolicyProxy>().NonLazy();
            Container.BindInterfacesAndSelfTo<CommanderTroopsChangedPermutationPolicyProxy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(CommanderThreatLevelDecisionInput)).NonLazy();
            // Both inputs named in the filter receive the same cached instance.
            Container.BindInterfacesAndSelfTo<AllRegionsRebuiltPolicy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(RegionExploreValueScoreDecisionInput) 
                                           || c.ObjectType == typeof(NearestSafeRegionPathDecisionInput))
                    .NonLazy();

            // RegionDeletedPolicy goes into two proxies, which are bound in turn to different
            // inputs.
            Container.BindInterfacesAndSelfTo<RegionDeletedPolicy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(RegionWithCommanderDeletedPolicyProxy) 
                                                        || c.ObjectType == typeof(RegionDeletedInvalidateAllPolicyProxy))
                    .NonLazy();
            // The commander-filtered proxy serves RegionExploreValueScoreDecisionInput alone.
            Container.BindInterfacesAndSelfTo<RegionWithCommanderDeletedPolicyProxy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(RegionExploreValueScoreDecisionInput))
                    .NonLazy();
            // The invalidate-all proxy is shared by three inputs, one of which is
            // AdjacentExplorableRegions.
            Container.BindInterfacesAndSelfTo<RegionDeletedInvalidateAllPolicyProxy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(NearestSafeRegionPathDecisionInput)
                                           || c.ObjectType == typeof(RegionTraversalCostDecisionInput)
                                           || c.ObjectType == typeof(AdjacentExplorableRegions))
                    .NonLazy();

            // RegionRoamingThreatDecisionInput receives this policy and also the per-commander
            // new-turn policy below.
            Container.BindInterfacesAndSelfTo<CommanderStateChangedPolicy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(RegionRoamingThreatDecisionInput))
                    .NonLazy();
            
            Container.BindInterfacesAndSelfTo<RegionsWithCommandersForEachCommanderOnNewAdventureTurnPolicy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(RegionRoamingThreatDecisionInput))
                    .NonLazy();
            
            // The think-loop variant of the per-commander policy targets
            // RegionExploreValueScoreDecisionInput instead.
            Container.BindInterfacesAndSelfTo<RegionsWithCommandersForEachCommanderOnNewThinkLoopPolicy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(RegionExploreValueScoreDecisionInput))
                    .NonLazy();
            
            // Three inputs share one cached new-turn policy.
            Container.BindInterfacesAndSelfTo<NewAdventureTurnPolicy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(CommanderSpecializationDecisionInput)
                                           || c.ObjectType == typeof(RegionTraversalCostDecisionInput)
                                           || c.ObjectType == typeof(NearestSafeRegionPathDecisionInput))
                    .NonLazy();
            
            // The magic gate policy and the beacon policy below each serve
            // NearestSafeRegionPathDecisionInput only.
            Container.BindInterfacesAndSelfTo<MagicGateStateChangedPolicy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(NearestSafeRegionPathDecisionInput))
                    .NonLazy();

            Container.BindInterfacesAndSelfTo<BeaconClaimedPolicy>()
                    .AsCached()
                    .When(c => c.ObjectType == typeof(NearestSafeRegionPathDecisionInput))
                    .NonLazy();
            
            // This is the broadest filter: twenty-three input types share one cached think-loop
            // policy. A new input type receives it only if it is added to this condition.
            Container.BindInterfacesAndSelfTo<AiBeforeNewAdventureThinkLoopPolicy>()
                .AsCached()
                .When(c =>  c.ObjectType == typeof(GrudgeDecisionInput) ||
                                        c.ObjectType == typeof(CommanderRegionDecisionInput) ||
                                        c.ObjectType == typeof(CommanderReviveDecisionInput) ||
                                        c.ObjectType == typeof(MapEntityRegionDecisionInput) ||
                                        c.ObjectType == typeof(MapEntityThreatLevelDecisionInput) ||
                                        c.ObjectType == typeof(CommanderRecruitmentScoreAtEntityDecisionInput) ||
                                        c.ObjectType == typeof(ResourceNeedScoreDecisionInput) ||
                                        c.ObjectType == typeof(StandGuardDecisionInput) ||
                                        c.ObjectType == typeof(ArmyRecruitmentDecisionInput) ||
                                        c.ObjectType == typeof(PredicamentsDecisionInput) ||
                                        c.ObjectType == typeof(ScriptedRecruitmentDecisionInput) ||
                                        c.ObjectType == typeof(ModifyThreatPerceptionDecisionInput) ||
                                        c.ObjectType == typeof(AdjacentExplorableRegions) ||
                                        c.ObjectType == typeof(NearestSafeRegionPathDecisionInput) ||
                                        c.ObjectType == typeof(CommanderThreatValueDecisionInput) ||
                                        c.ObjectType == typeof(CommanderArmyValueDecisionInput) ||
                                        c.ObjectType == typeof(EconomyDecisionInput) ||
                                        c.ObjectType == typeof(BuildingDecisionInput) ||
                                        c.ObjectType == typeof(PreferenceDecisionInput) ||
                                        c.ObjectType == typeof(MapEntityRecruitableTroopsDecisionInput) ||
                                        c.ObjectType == typeof(CommanderThreatDecisionInput) ||
                                        c.ObjectType == typeof(MapEntityDefenseDecisionInput) ||
                                        c.ObjectType == typeof(GamePhaseDecisionInput))
                .NonLazy();
            
            //actual input sources
            Container.BindInterfacesAndSelfTo<AdventureDecisionInput>()
                .AsSingle().NonLazy();
            // Each input is a single created at container start, so the policies its filters match
            // are resolved at startup too.
            Container.BindInterfacesAndSelfTo<ArmyRecruitmentDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CommanderThreatLevelDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CommanderThreatValueDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CommanderArmyValueDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CommanderRegionDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CommanderReviveDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CommanderSpecializationDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CommanderRecruitmentScoreAtEntityDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<RegionExploreValueScoreDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<RegionRoamingThreatDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<RegionTraversalCostDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<MapEntityRegionDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<MapEntityThreatLevelDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<GrudgeDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ResourceNeedScoreDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<NearestSafeRegionPathDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<StandGuardDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<AdjacentExplorableRegions>() 
                .AsSingle().NonLazy();
            // None of the policy filters above names TheoreticalMaxTroopValueDecisionInput or
            // AdventureDecisionInput.
            Container.BindInterfacesAndSelfTo<TheoreticalMaxTroopValueDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PredicamentsDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ScriptedRecruitmentDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<ModifyThreatPerceptionDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<EconomyDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<BuildingDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<PreferenceDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<MapEntityRecruitableTroopsDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<CommanderThreatDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<MapEntityDefenseDecisionInput>()
                .AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<GamePhaseDecisionInput>()
                .AsSingle().NonLazy();
        }

        /// <summary>
        /// BattleDecisionInput gets no policy binding here; BattleTargetDecisionInput gets the
        /// battle think-loop policy.
        /// </summary>
        private void InstallBattleInputData()
        {
            Container.BindInterfacesAndSelfTo<BattleDecisionInput>()
                     .AsSingle().NonLazy();        
            // The filter limits this policy to BattleTargetDecisionInput.
            Container.BindInterfacesAndSelfTo<AiBeforeNewBattleThinkLoopPolicy>()
                     .AsCached()
                     .When(c => c.ObjectType == typeof(BattleTargetDecisionInput))
                     .NonLazy();
            Container.BindInterfacesAndSelfTo<BattleTargetDecisionInput>()
                     .AsSingle().NonLazy();
        }

        /// <summary>
        /// The commander reasoner reuses the id ai_commander_reasoner from the adventure branch.
        /// InstallBindings runs at most one branch, so the two bindings are never made in the same
        /// run of this installer.
        /// </summary>
        private void InstallBattleReasoners(AiBattleActionsProvider.Settings battleActionSettings)
        {
            Container.Bind<IAiReasonerEvents, IAiReasoner<ICommanderState>, IAiDebugger, IDisposable>()
                     .WithId("ai_commander_reasoner")
                     .To<AiCommanderReasoner>()
                     .AsSingle().NonLazy();

            // The troop reasoner works on IBattleTroopState and is bound under its own id.
            Container.Bind<IAiReasonerEvents, IAiReasoner<IBattleTroopState>, IAiDebugger, IDisposable>()
                     .WithId("ai_battle_troop_reasoner")
                     .To<AiBattleTroopReasoner>()
                     .AsSingle().NonLazy();
            
            // All three commander providers are also knowledge sources, so each one is created
            // once here and the same object is used in both places.
            var aiStrategyOptionProvider = new AiStrategyOptionProvider();
            Container.Bind<IKnowledgeSource>().FromInstance(aiStrategyOptionProvider);
            
            var aiSpellsProvider = new AiSpellsProvider();
            Container.Bind<IKnowledgeSource>().FromInstance(aiSpellsProvider);
            
            // Takes its settings straight from the injected field.
            var aiLongTermBattleOptionProvider = new AiLongTermBattleOptionProvider(_longTermBattleActionSettings);
            Container.Bind<IKnowledgeSource>().FromInstance(aiLongTermBattleOptionProvider);

            // The list keeps the order strategy, spells, long-term, and its entries are injected
            // through the callback.
            Container
                .Bind<IList<IAiOptionProvider<ICommanderState>>>().WithId("ai_commander_providers")
                .FromInstance(
                    new List<IAiOptionProvider<ICommanderState>>
                    {
                        aiStrategyOptionProvider,
                        aiSpellsProvider,
                        aiLongTermBattleOptionProvider
                    })
                .OnInstantiated<IList<IAiOptionProvider<ICommanderState>>>((_, l) => l.ForEach(p => Container.Inject(p)));

            // Built with the settings passed into InstallBattle, which InstallBindings takes from
            // _battleActionsProviderSettings.
            var aiBattleActionsProvider = new AiBattleActionsProvider(battleActionSettings);
            Container.Bind<IKnowledgeSource>().FromInstance(aiBattleActionsProvider);
            // The troop reasoner's list holds this one provider.
            Container
                .Bind<IList<IAiOptionProvider<IBattleTroopState>>>().WithId("ai_battle_troop_providers")
                .FromInstance(
                    new List<IAiOptionProvider<IBattleTroopState>>
                    {
                        aiBattleActionsProvider
                    })
                .OnInstantiated<IList<IAiOptionProvider<IBattleTroopState>>>((_, l) => l.ForEach(p => Container.Inject(p)));
        }
    }
}
