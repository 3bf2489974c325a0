using SongsOfConquest.Client.Battle;
using Zenject;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Binds, in the client battle's container, the manager that writes the local player's
    /// battle stats and the one that tracks battle achievements (recorded locally through
    /// IAchievementManager), once that container has the client battle facade; installers binding
    /// it go first.
    /// </summary>
    public class BattleStatsAndAchievementsInstaller : Installer<BattleStatsAndAchievementsInstaller>
    {
        public override void InstallBindings()
        {
            if (!Container.HasBinding<IClientBattleFacade>())
            {
                UnityEngine.Debug.Log("BattleStatsAndAchievementsInstaller: no client battle facade bound; no battle stats or achievements.");
                return;
            }

            Container.BindInterfacesAndSelfTo<BattlePlayerStatsManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<BattleAchievementsManager>().AsSingle().NonLazy();
        }
    }
}
