/*
 * Answers level queries for the server and sets up the level's starting state: map format,
 * exploration states, start info and commander spawn points. InitialTeamExploration reveals the
 * whole map for neutral teams, or for every team when the setting is Complete. Other teams explore
 * around their commanders and owned entities, with a multiplier of 2 under the Double setting.
 * Spawn points come from entities that have both a commander-spawnpoint component and a claimable
 * component.
 */
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map.Cache;

namespace SongsOfConquest.Server.Gamestate.Facade
{
	public class ServerLevelFacade : CommonLevelFacade, IServerLevelFacade
    {		
		public ServerLevelFacade(IAdventureState adventureState, IMapManager mapManager, IMapProvider mapProvider, IServerMapEntityFacade mapEntityFacade, IPathfinder pathfinder,
			ICartographyConverter converter, IServerTeamFacade serverTeamFacade, ICacheManager cacheManager)
			: base(adventureState, mapManager, mapProvider, mapEntityFacade, pathfinder, converter, serverTeamFacade, cacheManager)
		{
		}

        public MapFormat GetMapFormat()
        {
			return _adventureState.LevelState.Map;
		}

        public List<MapExploration> GetTeamExplorationStates()
        {
            // ToList hands callers a new list, so adding or removing items in it leaves the
            // state's collection unchanged.
            return _adventureState.LevelState.Exploration.ToList();
        }

		public void InitialTeamExploration()
		{
			// The multiplier defaults to 1 and becomes 2 only for Double. It is passed to both
			// commander and entity exploration.
			float cityExplorationMultiplier = 1;
			if (_adventureState.MapSettings.InitialExploration == InitialExploration.Double)
			{
				cityExplorationMultiplier = 2;
			}
			
			foreach (var team in _adventureState.Teams)
			{
				// Neutral team explores the entire map
				if (team.GetIsNeutral() || _adventureState.MapSettings.InitialExploration == InitialExploration.Complete)
				{
					ExploreAll(team.Id);
				}
				else
				{
					// Explore around commanders
					foreach (var commander in _adventureState.Commanders.Where(c => c.TeamId == team.Id))
					{
						ExploreCommander(commander, cityExplorationMultiplier);
					}
					
					// Explore around map entities
					var teamEntities = _mapEntityFacade.GetAllOwnedEntities(team.Id);
					foreach (var entity in teamEntities)
					{
						ExploreMapEntity(entity, team.Id, cityExplorationMultiplier);
					}
				}
			}
		}

		private void ExploreAll(int teamId)
		{
            // Single throws unless exactly one exploration entry exists for the team. The team's
            // dynamic id cache is reset after the reveal.
            _adventureState.LevelState.Exploration.Single(x => x.TeamId == teamId).ExploreAll();
            _cacheManager.GetDynamicIdCache(teamId).Reset(true);
		}

		/// <summary>
		/// The result is lazy: filtering runs each time it is enumerated, unlike GetAllSpawnPoints,
		/// which fills an array at once.
		/// </summary>
		public IEnumerable<CommanderSpawnPoint> GetSpawnPoints(CommanderSpawnPointType spawnPointType)
		{
            return _mapEntityFacade.GetAllEntitiesWithComponent<ICommanderSpawnpointComponent>()
	            .Where(entity => IsSpawnPoint(entity) && entity.GetComponent<ICommanderSpawnpointComponent>().Type == spawnPointType)
	            .Select(CreateCommanderSpawnPoint);
        }
        
        public IEnumerable<CommanderSpawnPoint> GetAllSpawnPoints()
        {
            return _mapEntityFacade.GetAllEntitiesWithComponent<ICommanderSpawnpointComponent>()
                .Where(IsSpawnPoint)
                .Select(CreateCommanderSpawnPoint)
                .ToArray();
		}

		/// <summary>
		/// Both components are required because CreateCommanderSpawnPoint reads both. An entity
		/// with only a spawnpoint component is skipped.
		/// </summary>
		private static bool IsSpawnPoint(IMapEntity entity)
		{
			return entity.HasComponent<ICommanderSpawnpointComponent>() && entity.HasComponent<IClaimableComponent>(); 
		}

		private static CommanderSpawnPoint CreateCommanderSpawnPoint(IMapEntity entity)
        {
	        var spawnpointComponent = entity.GetComponent<ICommanderSpawnpointComponent>();
	        var claimableComponent = entity.GetComponent<IClaimableComponent>();
	        
	        // The spawn position is the entity position plus the component offset. For example,
	        // (10,4) + (1,-1) gives (11,3).
	        return new CommanderSpawnPoint(spawnpointComponent.Identifier, spawnpointComponent.Type, entity.Position + spawnpointComponent.PositionOffset,
		        spawnpointComponent.Commander, spawnpointComponent.GetData(), spawnpointComponent.AiBehavior,
		        claimableComponent.ClaimedTeamId, spawnpointComponent.Triggers, spawnpointComponent.BattleMapName,
		        spawnpointComponent.BattleMusic, spawnpointComponent.BattleSurrounding, 
                spawnpointComponent.WielderVault, spawnpointComponent.Direction);
        }

		public void SetStartInfo(LevelStartInfo startInfo)
		{
			_adventureState.LevelState.StartInfo = startInfo;
		}
	}
}
