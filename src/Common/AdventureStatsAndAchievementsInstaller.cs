using SongsOfConquest.Client.Gamestate;
using Zenject;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Binds, in the client adventure's container, the manager that writes the local player's
    /// adventure stats and the one that tracks adventure achievements (recorded locally through
    /// IAchievementManager), once that container has the client adventure facade; installers
    /// binding it go first.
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

            Container.BindInterfacesAndSelfTo<AdventurePlayerStatsManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<AdventureAchievementsManager>().AsSingle().NonLazy();
        }
    }
}
