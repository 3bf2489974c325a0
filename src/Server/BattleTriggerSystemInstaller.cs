using SongsOfConquest.Common.Battle;
using Zenject;

namespace SongsOfConquest.Server
{
    /// <summary>
    /// Binds the battle's trigger system (ITriggerSystem) in the server battle's container, once
    /// that container has the battle facade; installers binding it go first.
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
