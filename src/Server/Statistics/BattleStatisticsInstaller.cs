using SongsOfConquest.Common.Battle;
using Zenject;

namespace SongsOfConquest.Server.Statistics
{
    /// <summary>
    /// Binds the battle statistics manager (IBattleStatisticsManager) in the server battle's
    /// container, once that container has the battle facade; it collects each battle's damage,
    /// kills and casts from the server's executed responses.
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
