using UnityEngine;
using Fennelia.Cartography;
using Fennelia.Networking;
using Fennelia.Pathfinding;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using System.Linq;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate.Commander;

namespace SongsOfConquest.Client.Gamestate.Facade
{
    /// <summary>
    /// Client level queries: ground sounds and effects, win conditions, and reachability checks.
    /// Lookups use the team currently in local control.
    /// </summary>
    public class ClientLevelFacade : CommonLevelFacade, IClientLevelFacade
    {
        private ICartographyVisualManifest _visualManifest;
        private IClientTeamFacade _clientTeamFacade;
        private string _partialMap;
        
        public ClientLevelFacade(
            IAdventureState adventureState,
            IMapManager mapManager,
            IMapProvider mapProvider,
            IClientMapEntityFacade mapEntityFacade,
            IPathfinder pathfinder,
            ICartographyConverter converter,
            ICartographyVisualManifest visualManifest,
            IClientTeamFacade teamFacade,
            ICacheManager cacheManager) : base(adventureState, mapManager, mapProvider, mapEntityFacade, pathfinder,
            converter, teamFacade, cacheManager)
        {
            _visualManifest = visualManifest;
            _clientTeamFacade = teamFacade;
        }

        public AdventureWinCondition[] GetWinConditions() => _adventureState.LevelState.Map.Metadata.WinConditions;
        
        public MapGroundType GetGroundType(Vector2Int point)
        {
            // Ground type comes from the static cache of the team in local control. This means it
            // follows whichever local team is playing.
            return _cacheManager.GetStaticCache(_clientTeamFacade.LocalTeamInControlId).GetGroundType(point);
        }

        public string GetGroundSoundKey(Vector2Int point)
        {
            // Right now, roads are stored as a byte because the server doesn't use the client layer. if we create a client server this will need to change to the string[]
            string roadAtPoint = ConvertRoadByteToString( GetRoad(point));
            // A road overrides terrain, so any tile with a known road uses the road name as its
            // sound key. Unknown road values fall back to the terrain theme.
            if (!string.IsNullOrEmpty(roadAtPoint))
                return roadAtPoint;
            
            return _visualManifest.GetTheme(GetTheme(point)).GetSoundKey(GetType(point));
        }

        public string GetGroundSpecialEffectKey(Vector2Int point)
        {
            // Right now, roads are stored as a byte because the server doesn't use the client layer. if we create a client server this will need to change to the string[]
            string roadAtPoint = ConvertRoadByteToString( GetRoad(point));
            if (!string.IsNullOrEmpty(roadAtPoint))
                return roadAtPoint;
            return _visualManifest.GetTheme(GetTheme(point)).GetType(GetType(point)).SpecialEffectKey;
        }

        /// <summary>
        /// True only if the entity exists, has interaction points, and the commander is in the
        /// Default state. The commander must also have enough moves left to cover the path plus the
        /// interaction cost.
        /// </summary>
        public  bool CanMoveToAndInteract( int mapEntityId, int commanderStateId)
        {
            var mapEntity = _mapEntityFacade.Get(mapEntityId);
            
            if (mapEntity == null)
                return false;
            
            IInteractableComponent comp = mapEntity.GetComponent<IInteractableComponent>();
            
            if(comp == null || comp.LocalInteractionPoints.Length == 0)
                return false;
            
            // Commanders not in the Default state, such as those stored in a building, are treated
            // as unable to move.
            var commanderState =
                _adventureState.Commanders.FirstOrDefault(x => x.Id == commanderStateId && x.InternalState == CommanderInternalState.Default);
            
            if (commanderState == null)
                return false;

            var interactionPoints = comp.CalculatedInteractionPoints;
            var moveCost = 0f;

            // we need to make sure to remove the cost of the final tile in this path
            if (
                TryGetShortestPathToPoints(commanderState.TeamId, commanderState.Position, interactionPoints,
                    out _, out var path))
            {
                // A path of one point means the commander already stands on an interaction point,
                // so move cost stays zero and only the interaction cost applies.
                if (path.Length > 1)
                {
                    // The cost taken is the second-to-last entry, so the step onto the final tile
                    // is not counted. With costs 1, 2, 3 and 4 stored along the path, 3 is used.
                    moveCost = path[^2].travelCost;
                    
                    if (moveCost > commanderState.MovesLeft)
                        return false;
                }
            }
            else
            {
                return false;
            }
              
            
            
            // Uses <=, so using exactly all remaining moves still counts as reachable. With 5
            // moves left, a move cost of 3 plus an interaction cost of 2 passes.
            return moveCost + mapEntity.GetInteractionCost(commanderState.Id) <= commanderState.MovesLeft;
        }


        /// <summary>
        /// Road bytes map to road names. Zero and any value other than 1 or 2 return null, which
        /// callers treat as no road.
        /// </summary>
        private string ConvertRoadByteToString(byte roadType)
        {
            if (roadType > 0)
            {
                switch (roadType)
                {
                    case 1:
                        return "DirtRoad";
                    case 2:
                        return "CobblestoneRoad";
                }
            }

            return null;
        }

        public float GetEntityHeight(Vector2Int point)
        {
            // The tile centre at the tile's own elevation gives the ground the entity stands on.
            return _converter.PointToWorld(point.ToInt2()).y;
        }
    }
}
