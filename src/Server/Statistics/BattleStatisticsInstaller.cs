using SongsOfConquest.Common.Battle;
using Zenject;

namespace SongsOfConquest.Server.Statistics
{
    /// <summary>
    /// Binds the battle statistics manager in the server battle's container.
    /// </summary>
    public class BattleStatisticsInstaller : Installer<BattleStatisticsInstaller>
    {
        public override void InstallBindings()
        {
            if (!Container.HasBinding<ICommonBattleFacade>())
            {
                UnityEngine.Debug.Log("BattleStatisticsInstaller: no battle facade bound; no battle statistics.");
                return;
            }

            Container.BindInterfacesAndSelfTo<BattleStatisticsManager>().AsSingle().NonLazy();
        }
    }
}
