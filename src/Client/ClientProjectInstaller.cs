using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Loading;
using Zenject;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Binds the client services that live as long as the program, in the project (root)
    /// container: the one input manager (read by the system popups of the project and by every
    /// client scene below it), the scene loader and the frame rate manager.
    /// </summary>
    public class ClientProjectInstaller : Installer<ClientProjectInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<InputManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<SceneLoader>().AsSingle();
            Container.BindInterfacesAndSelfTo<FrameRateManager>().AsSingle();
        }
    }
}
