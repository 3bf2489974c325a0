/*
 * Registers the analytics services with a Zenject container and, once the container starts,
 * applies game-config settings to the analytics sender. Install binds a shared AnalyticsUtilities,
 * one instance of each event manager, the LavaAnalytics sender, and a private initializer that
 * copies config values into that sender.
 */
using Fennelia.Analytics;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Adventure.Map;
using UnityEngine;
using Zenject;

namespace Analytics
{
    public static class AnalyticsInstaller
    {
        public static void Install(DiContainer container)
        {
            // Bound to its concrete type, so consumers such as AiEventManager ask for the class
            // itself; AsSingle makes all of them share one instance.
            container.Bind<AnalyticsUtilities>().AsSingle();
            // BindInterfacesTo exposes each manager only through the interfaces it implements.
            // NonLazy creates it as soon as the container is built rather than on first request.
            container.BindInterfacesTo<Analytics.Events.ApplicationEventManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.GameEventManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.DisconnectEventManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.BattleEventManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.CampaignEventManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.AiEventManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.TroopEventsManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.WielderEventsManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.ResearchEventsManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.BuildingEventsManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.NetworkEventManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.MapEditorEventManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.ModEventsManager>().AsSingle().NonLazy();
            container.BindInterfacesTo<Analytics.Events.ArtifactEventsManager>().AsSingle().NonLazy();
            // Not marked NonLazy, but the NonLazy initializer below depends on ILavaAnalytics, so
            // the sender is still created at startup.
            container.BindInterfacesTo<LavaAnalytics>().AsSingle();
            
            container.BindInterfacesTo<AnalyticsInitializer>().AsSingle().NonLazy();
        }
        
        /// <summary>
        /// Implements IInitializable, so Zenject calls Initialize once after the container has
        /// finished injecting.
        /// </summary>
        private class AnalyticsInitializer : IInitializable
        {
            private readonly ILavaAnalytics _lavaAnalytics;
            private readonly IGameConfig _gameConfig;

            public AnalyticsInitializer(ILavaAnalytics lavaAnalytics, IGameConfig gameConfig)
            {
                _lavaAnalytics = lavaAnalytics;
                _gameConfig = gameConfig;
            }

            public void Initialize()
            {
                // Each key falls back to its default when the game config lacks it: custom events
                // stay enabled and each percentage is 1.
                _lavaAnalytics.CanSendCustomEvents = _gameConfig.GetValue<bool>("analytics.enableCustomEvents", true);
                _lavaAnalytics.AllowedVitalPercentage = _gameConfig.GetValue<float>("analytics.allowedVitalPercentage", 1f);
                _lavaAnalytics.AllowedSignificantPercentage = _gameConfig.GetValue<float>("analytics.allowedSignificantPercentage", 1f);
                _lavaAnalytics.AllowedMinorPercentage = _gameConfig.GetValue<float>("analytics.allowedMinorPercentage", 1f);
            }
        }
    }
}
