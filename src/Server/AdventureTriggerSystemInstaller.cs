using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Server
{
    /// <summary>
    /// Binds the adventure's trigger system (ITriggerSystem) in the server adventure's container,
    /// with the component trigger controller it builds its trigger requests with (unless one is
    /// bound already), once that container has the server adventure facade; installers binding
    /// the facade go first.
    /// </summary>
    public class AdventureTriggerSystemInstaller : Installer<AdventureTriggerSystemInstaller>
    {
        public override void InstallBindings()
        {
            if (!Container.HasBinding<IServerAdventureFacade>())
            {
                UnityEngine.Debug.Log("AdventureTriggerSystemInstaller: no server adventure facade bound; no trigger system.");
                return;
            }

            if (!Container.HasBinding<IServerComponentTriggerController>())
            {
                Container.BindInterfacesAndSelfTo<ServerComponentTriggerController>().AsSingle();
            }

            Container.BindInterfacesAndSelfTo<AdventureTriggerSystem>().AsSingle();
        }
    }
}
