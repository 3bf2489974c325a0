using Zenject;

namespace SongsOfConquest.Server
{
    /// <summary>
    /// Binds the battle's trigger system in the server battle's container.
    /// </summary>
    public class BattleTriggerSystemInstaller : Installer<BattleTriggerSystemInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<BattleTriggerSystem>().AsSingle();
        }
    }
}
