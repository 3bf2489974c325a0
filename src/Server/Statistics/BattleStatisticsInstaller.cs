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
            Container.BindInterfacesAndSelfTo<BattleStatisticsManager>().AsSingle().NonLazy();
        }
    }
}
