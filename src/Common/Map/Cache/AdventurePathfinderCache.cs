/*
 * Adds per-team exploration to the shared pathfinding costs on the adventure map. For human teams,
 * unexplored points count as impassable.
 */
using System.Linq;
using _2_GameDataLayer.Map.Cache;
using Bitwave.Platform.Unity;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Pool;

namespace SongsOfConquest.Common.Map.Cache
{
    public class AdventurePathfinderCache : AbstractPathfinderCache
    {
        private IAdventureState _adventureState;
        private IMapExploration _exploration;

        public AdventurePathfinderCache( IAdventureState adventureState, IStaticMapCache staticCache, IDynamicIdCache dynamicCache,
            IMapEntityMapCache mapEntityCache, int teamId )
            : base( staticCache, dynamicCache, mapEntityCache, teamId )
        {
            _adventureState = adventureState;
            // Both lookups use First, so a team id with no matching team or exploration entry
            // throws.
            RefreshExplorationStates();
        }


        public override void Reset()
        {
            // The team and exploration are fetched again before base Reset, so the rebuild uses
            // the current level's objects.
            RefreshExplorationStates();
            base.Reset();
        }


        private void RefreshExplorationStates()
        {
            _teamState = _adventureState.Teams.First( x => x.Id == _teamId );
            _exploration = _adventureState.LevelState.Exploration.First( x => x.TeamId == _teamState.Id );
        }


        protected override float GetExplorationCost( Vector2Int point )
        {
            // AI teams ignore exploration and pay nothing extra. Human teams get an infinite cost
            // on unexplored points.
            if ( !_teamState.IsAiPlayer() && !_exploration.IsExplored( point ) )
            {
                return float.PositiveInfinity;
            }

            return 0f;
        }


        protected override MapFormat Map => _adventureState.LevelState.Map;
    }
}
