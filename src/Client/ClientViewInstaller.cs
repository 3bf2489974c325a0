using Cinemachine;
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Binds the view-side services of a client scene.
    /// </summary>
    public class ClientViewInstaller : MonoInstaller
    {
        private const string MainCameraTag = "MainCamera";

        [SerializeField] private Camera _mainCamera;

        public override void InstallBindings()
        {
            // An unassigned camera gets a placeholder, so the tag and the brain below always have
            // a camera.
            var mainCamera = PlaceholderAssets.OrPlaceholder(_mainCamera, "Main Camera");
            // This tag is how Camera.main finds this camera.
            mainCamera.gameObject.tag = MainCameraTag;
            // The main camera shows the live virtual camera's view, as its brain does.
            if (mainCamera.GetComponent<CinemachineBrain>() == null)
            {
                mainCamera.gameObject.AddComponent<CinemachineBrain>();
            }

            Container.BindInterfacesAndSelfTo<CameraLookup>().AsSingle();
            Container.BindInterfacesAndSelfTo<CameraSignals>().AsSingle();
            Container.BindInterfacesAndSelfTo<SpecialEffectsManager>().AsSingle();
            Container.Bind<SpecialAffectSignals>().AsSingle();
            Container.BindInterfacesAndSelfTo<SceneLoadingWaiter>().AsSingle();
            Container.BindInterfacesAndSelfTo<AudioListenerController>().AsSingle();
            Container.BindInterfacesAndSelfTo<CommandWaiter>().AsSingle();
            Container.BindInterfacesAndSelfTo<HUDActionSignals>().AsSingle();
            Container.BindInterfacesAndSelfTo<DisconnectListener>().AsSingle();
        }
    }
}
