using SongsOfConquest.Common.Battle;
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
            if (!Container.HasBinding<ICommonBattleFacade>())
            {
                UnityEngine.Debug.Log("BattleTriggerSystemInstaller: no battle facade bound; no trigger system.");
                return;
            }

            Container.BindInterfacesAndSelfTo<BattleTriggerSystem>().AsSingle();
        }
    }
}
