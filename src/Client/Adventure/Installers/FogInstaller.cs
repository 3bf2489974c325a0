/*
 * Builds one FogRenderer from the serialized scale, offset, processing material, padding and fade
 * speed, and binds it as IFogRenderer. It then gives the fog settings to FogManager only and binds
 * that manager non-lazily through its interfaces.
 */
using Fog;
using SongsOfConquest.Client.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Installers
{
    [CreateAssetMenu(fileName = "FogInstaller", menuName = "Installers/Fog")]
    public class FogInstaller : ScriptableObjectInstaller<FogInstaller>
    {
        [SerializeField]
        [Tooltip("The scale of the generated texture. Greater scale results in more detail and better blur. Must be larger than 0!")]
        private int _scale = 1;
        [SerializeField]
        [Tooltip("The material use when rendering the partial fog layer")]
        private Vector3 _offset;
        [SerializeField]
        [Tooltip("The material use when postprocessing the texture (usually a blur material)")]
        private Material _processMaterial;
        [SerializeField]
        [Tooltip("How close to the edge are we NOT allowed to draw?")] 
        private int _padding = 1;
        [SerializeField]
        [Tooltip("How fast does the fog fade when changes are made?")]
        private float _fogFadeSpeed = 2;
        [SerializeField]
        private FogSettings _settings;

        public override void InstallBindings()
        {
            // Values are passed as set in the inspector, with no checks here, so the tooltip's
            // rule that scale must be above zero falls to whoever edits the asset.
            var fogRenderer = new FogRenderer(_scale, _offset, _processMaterial, _padding, _fogFadeSpeed);
            Container.Bind<IFogRenderer>().FromInstance(fogRenderer).AsSingle();
            
            // The condition limits this FogSettings binding to FogManager, so other types cannot
            // receive it through this binding.
            Container.BindInstance(_settings).WhenInjectedInto<FogManager>();
            Container.BindInterfacesTo<FogManager>().AsSingle().NonLazy();
        }
    }
}
