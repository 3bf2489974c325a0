using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.PixelPerfect;
using SongsOfConquest.Utilities;
using Zenject;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Binds the client services that live as long as the program.
    /// </summary>
    public class ClientProjectInstaller : Installer<ClientProjectInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<InputManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<SceneLoader>().AsSingle();
            Container.BindInterfacesAndSelfTo<FrameRateManager>().AsSingle();

            InstallSystems();
        }

        /// <summary>
        /// The menu sounds and the display's grid are the defaults: nothing ships them.
        /// </summary>
        private void InstallSystems()
        {
            Container.BindInterfacesAndSelfTo<MenuSystemManager>().AsSingle();
            Container.Bind<IMenuSoundManifest>().FromInstance(new MenuSoundManifest()).AsSingle();
            Container.BindInterfacesAndSelfTo<MenuSoundManager>().AsSingle();
            DisplayManagerInstaller.InstallBindings(Container, new DisplayInformation.Settings());
            Container.BindInterfacesAndSelfTo<ClipboardUtility>().AsSingle();
        }
    }
}
