/*
 * Installs the adventure trigger system only when a server adventure facade is bound; otherwise it
 * logs and binds nothing. Before that, it binds a component trigger controller unless one is
 * already bound.
 */
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Server.Gamestate;
using Zenject;

namespace SongsOfConquest.Server
{
    /// <summary>
    /// Binds the adventure's trigger system in the server adventure's container.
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

            // ServerAdventureInstaller also binds this controller; the check avoids binding it
            // twice when both run in one container.
            if (!Container.HasBinding<IServerComponentTriggerController>())
            {
                Container.BindInterfacesAndSelfTo<ServerComponentTriggerController>().AsSingle();
            }

            Container.BindInterfacesAndSelfTo<AdventureTriggerSystem>().AsSingle();
        }
    }
}
