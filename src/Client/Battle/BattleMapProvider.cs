/*
 * Serves the battle state's map through IMapProvider. It writes replacement maps back into that
 * state and raises OnMapReplaced unless the caller asks for a silent swap.
 */
using System;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Map;

namespace SongsOfConquest.Client.Battle
{
    public class BattleMapProvider : IMapProvider, IDisposable
    {
        public Action OnMapReplaced { get; set; }
        private IBattleState _battleState;

        public BattleMapProvider(IBattleState battleState)
        {
            _battleState = battleState;
        }

        public MapFormat GetMap()
        {
            return _battleState.Map;
        }

        public void ReplaceMap(MapFormat map, bool silent)
        {
            // The map is stored in the battle state itself, so anything else reading that state
            // sees the new map.
            _battleState.Map = map;

            if (!silent)
            {
                OnMapReplaced.SafeInvoke();
            }
        }

        public void Dispose()
        {
            _battleState = null;
        }
    }
}
