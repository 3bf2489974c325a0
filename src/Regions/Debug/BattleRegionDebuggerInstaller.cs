/*
 * Binds the battle region manager, taken from the client context, and the scene's
 * BattleRegionDebugger instance so the debugger can be injected.
 */
using Fennelia.Collections;
using Fennelia.Networking;
using Newtonsoft.Json;
using SongsOfConquest.Client;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Server;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Regions.Debug
{
    public class BattleRegionDebuggerInstaller : MonoInstaller<BattleRegionDebuggerInstaller>
    {
        [SerializeField] BattleRegionDebugger _battleRegionDebugger;
        [Inject] IGame _game;
        
        /// <summary>
        /// FromInstance reads the client context right away, so the battle region manager must
        /// already exist there when this installer runs.
        /// </summary>
        public override void InstallBindings()
        {
            // Inject
            Container.Bind<IRegionManager<BattleRegionData>>().FromInstance(_game.client.Context.GetInstance<IRegionManager<BattleRegionData>>()).AsSingle();
            
            // Install
            Container.Bind<BattleRegionDebugger>().FromInstance(_battleRegionDebugger);
        }
    }
}
