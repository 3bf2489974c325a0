using Fennelia.Collections;
using Fennelia.Networking;
using Fennelia.Networking.Client;
using Fennelia.Networking.Server;
using Newtonsoft.Json;
using SongsOfConquest.Battle;
using SongsOfConquest.Client;
using SongsOfConquest.Common.Battle.EventPayloads;
using SongsOfConquest.Common.Events;
using SongsOfConquest.Common.Gamestate.Transformers;
using SongsOfConquest.Server;
using SongsOfConquest.Server.MapGenerators.Battle;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Regions.Debug
{
    /// <summary>
    /// Binds the battle debugger to the region manager held in the client context.
    /// </summary>
    public class BattleRegionDebuggerInstaller : MonoInstaller<BattleRegionDebuggerInstaller>
    {
        [SerializeField] BattleRegionDebugger _battleRegionDebugger;
        [Inject] IGame _game;
        
        public override void InstallBindings()
        {
            // Inject
            Container.Bind<IRegionManager<BattleRegionData>>().FromInstance(_game.client.Context.GetInstance<IRegionManager<BattleRegionData>>()).AsSingle();
            
            // Install
            Container.Bind<BattleRegionDebugger>().FromInstance(_battleRegionDebugger);
        }
    }
}
