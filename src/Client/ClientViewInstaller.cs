using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Utilities;
using Zenject;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Binds the view-side services of a client scene: input, the camera lookup and signals,
    /// special effects, the scene loading waiter and the audio listener.
    /// </summary>
    public class ClientViewInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<InputManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<CameraLookup>().AsSingle();
            Container.BindInterfacesAndSelfTo<CameraSignals>().AsSingle();
            Container.BindInterfacesAndSelfTo<SpecialEffectsManager>().AsSingle();
            Container.Bind<SpecialAffectSignals>().AsSingle();
            Container.BindInterfacesAndSelfTo<SceneLoadingWaiter>().AsSingle();
            Container.BindInterfacesAndSelfTo<AudioListenerController>().AsSingle();
        }
    }
}
