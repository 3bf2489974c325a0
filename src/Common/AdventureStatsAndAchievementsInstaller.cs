/*
 * Binds the adventure player stats manager and achievements manager as eager singletons, but only
 * in a container where a client adventure facade is bound; in any other container it logs a
 * message and binds nothing.
 */
using SongsOfConquest.Client.Gamestate;
using Zenject;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Binds the adventure stats and achievements in the client adventure's container.
    /// </summary>
    public class AdventureStatsAndAchievementsInstaller : Installer<AdventureStatsAndAchievementsInstaller>
    {
        public override void InstallBindings()
        {
            if (!Container.HasBinding<IClientAdventureFacade>())
            {
                UnityEngine.Debug.Log("AdventureStatsAndAchievementsInstaller: no client adventure facade bound; no adventure stats or achievements.");
                return;
            }

            // NonLazy builds both managers when the container is built rather than on first
            // injection.
            Container.BindInterfacesAndSelfTo<AdventurePlayerStatsManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<AdventureAchievementsManager>().AsSingle().NonLazy();
        }
    }
}
