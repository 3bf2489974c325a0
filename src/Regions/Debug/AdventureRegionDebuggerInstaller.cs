/*
 * Binds what AdventureRegionDebugger injects: the adventure region manager from the server
 * context, a region pathfinder with its pool, and the scene's debugger instance.
 */
using Fennelia.Networking;
using Newtonsoft.Json;
using SongsOfConquest.Client;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Server;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Regions.Debug
{
    public class AdventureRegionDebuggerInstaller : MonoInstaller<AdventureRegionDebuggerInstaller>
    {
        /// <summary>
        /// FormerlySerializedAs lets Unity load a reference saved under the name _regionDebugger
        /// into this field.
        /// </summary>
        [FormerlySerializedAs("_regionDebugger")] [SerializeField] AdventureRegionDebugger _adventureRegionDebugger;
        [Inject] IGame _game;
        
        /// <summary>
        /// The region manager is bound through FromMethod, so the server context is read when the
        /// manager is first resolved rather than while bindings are installed.
        /// </summary>
        public override void InstallBindings()
        {
            // Inject
            Container.Bind<IRegionManager<AdventureRegionData>>().FromMethod(_ => _game.server.Context.GetInstance<IRegionManager<AdventureRegionData>>()).AsSingle();
            Container.BindInterfacesAndSelfTo<RegionPathfinderPool<AdventureRegionData>>().AsSingle();
            Container.BindInterfacesAndSelfTo<RegionPathfinder<AdventureRegionData>>().AsSingle();
            
            // Install
            Container.Bind<AdventureRegionDebugger>().FromInstance(_adventureRegionDebugger);
        }
    }
}
