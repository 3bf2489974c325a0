/*
 * Binds the battle player stats manager and achievements manager as eager singletons, but only in
 * a container where a client battle facade is bound; in any other container it logs a message and
 * binds nothing.
 */
using SongsOfConquest.Client.Battle;
using Zenject;

namespace SongsOfConquest.Common
{
    /// <summary>
    /// Binds the battle stats and achievements in the client battle's container.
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

            // NonLazy builds both managers when the container is built rather than on first
            // injection.
            Container.BindInterfacesAndSelfTo<BattlePlayerStatsManager>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<BattleAchievementsManager>().AsSingle().NonLazy();
        }
    }
}
