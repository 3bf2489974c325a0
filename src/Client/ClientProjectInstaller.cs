using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.PixelPerfect;
using SongsOfConquest.Utilities;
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

            InstallSystems();
        }

        /// <summary>
        /// The menus' holder and sounds, the display and the clipboard. The menu sound keys and the
        /// display's pixel grid are serialized data that nothing ships: the menu sounds are silent
        /// and the grid is the default one.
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
