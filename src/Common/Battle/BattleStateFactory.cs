/*
 * Creates the server's BattleState for a new fight from each side's adventure state. Create fills
 * the header fields, with a threat level computed from each side's point of view, and sets the
 * starting id counter. It then runs AddSide for the attacker on the left spawn and for the
 * defender on the right spawn. Last, it creates a state for every map entity of the battle map.
 * AddSide builds the team, commander and troops through the server battle facade and puts each
 * troop on the spawn point its placement names.
 */
using System.Linq;
using SongsOfConquest.Common.Battle.States;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Battle;
using SongsOfConquest.Server.Map;

namespace SongsOfConquest.Common.Battle
{
	/// <summary>
	/// Builds a new battle from both armies, each troop on the spawn point its placement names.
	/// </summary>
	public class BattleStateFactory : IBattleStateFactory
	{
		private readonly IServerBattleFacade _battleFacade;
		private readonly IObjectSerializer _objectSerializer;
		private readonly IThreatLevelUtility _threatLevelUtility;

		public BattleStateFactory(IServerBattleFacade battleFacade, IObjectSerializer objectSerializer, IThreatLevelUtility threatLevelUtility)
		{
			_battleFacade = battleFacade;
			_objectSerializer = objectSerializer;
			_threatLevelUtility = threatLevelUtility;
		}

		public IBattleState Create(
			int id,
			ITeamState attackingTeam, ICommanderState attackingCommander, ITroopState[] attackingTroops, IArtifactState[] attackingArtifacts, IResearchState[] attackingResearch, BattleTroopPlacementDefinition[] attackingPlacements, MapEntitySurrogateDefinition[] attackingMapEntities, PostBattleAction[] attackerPostBattleActions,
			ITeamState defendingTeam, ICommanderState defendingCommander, ITroopState[] defendingTroops, IArtifactState[] defendingArtifacts, IResearchState[] defendingResearch, BattleTroopPlacementDefinition[] defendingPlacements, MapEntitySurrogateDefinition[] defendingMapEntities,
			bool isQuickBattle, bool isReplay,
			GameMode gameMode,
			BattleMode battleMode,
			MapFormat map)
		{
			// The battle takes place at the defender's position. ThreatLevel is computed with the
			// attacker's arguments first and DefenderThreatLevel with the same arguments swapped,
			// so each value is seen from its own side.
			var state = new BattleState(id)
			{
				Map = map,
				IsQuickBattle = isQuickBattle,
				IsReplay = isReplay,
				GameMode = gameMode,
				BattleMode = battleMode,
				Location = defendingCommander.Position,
				AttackingTeamId = attackingTeam.Id,
				DefendingTeamId = defendingTeam.Id,
				AttackerTroopPlacements = attackingPlacements,
				DefenderTroopPlacements = defendingPlacements,
				AttackerPostBattleActions = attackerPostBattleActions.ToList(),
				ThreatLevel = _threatLevelUtility.GetThreatLevel(attackingCommander, attackingTroops, defendingCommander, defendingTroops),
				DefenderThreatLevel = _threatLevelUtility.GetThreatLevel(defendingCommander, defendingTroops, attackingCommander, attackingTroops),
			};
			// Teams, commanders, artifacts and research keep their adventure ids, and artifacts and
			// research their effects' ids; the ids the battle hands out start above them all.
			state.HighestID = new IBacteriaOwner[] { attackingTeam, defendingTeam, attackingCommander, defendingCommander }
				.Concat(attackingArtifacts).Concat(defendingArtifacts).Concat(attackingResearch).Concat(defendingResearch)
				.SelectMany(x => x.Bacterias.Select(bacteria => bacteria.Id).Append(x.Id)).Max() + 1;

			// The sides are added only after HighestID is set, because AddSide draws new ids for
			// the copied bacterias. The attacker goes first, so its team and commander come before
			// the defender's in their lists.
			AddSide(state, attackingTeam, attackingCommander, attackingTroops, attackingArtifacts, attackingResearch, attackingPlacements, attackingMapEntities, BattleMapEntities.LeftSpawn);
			AddSide(state, defendingTeam, defendingCommander, defendingTroops, defendingArtifacts, defendingResearch, defendingPlacements, defendingMapEntities, BattleMapEntities.RightSpawn);

			// Map entity states are created after both sides are in place, and each receives the
			// finished state.
			foreach (var mapEntity in map.Contents.MapEntities)
			{
				state.MapEntityStates.Add(_battleFacade.MapEntities.CreateState(mapEntity, state));
			}

			return state;
		}

		private void AddSide(BattleState state, ITeamState team, ICommanderState commander, ITroopState[] troops, IArtifactState[] artifacts, IResearchState[] research,
			BattleTroopPlacementDefinition[] placements, MapEntitySurrogateDefinition[] mapEntities, BattleMapEntities spawn)
		{
			var battleTeam = _battleFacade.Teams.Create(team);
			// The surrogates stand in for the side's map entities, so their effects reach the team.
			foreach (var mapEntity in mapEntities)
			{
				// Each bacteria is copied with a fresh unique id, so the team's copies never share
				// ids with the surrogate definitions or with each other.
				battleTeam.Bacterias.AddRange(mapEntity.Bacterias.Select(x => x.Copy(state.GenerateUniqueId())));
			}
			state.BattleTeams.Add(battleTeam);
			state.BattleCommanders.Add(_battleFacade.Commanders.Create(commander, state));
			state.Artifacts.AddRange(artifacts);
			state.ResearchStates.AddRange(research);

			// Spawn point ids count the default points first, then the defence points.
			var blueprint = _battleFacade.MapEntities.GetBlueprint(spawn);
			// The default points come first in the combined array and the defence points after
			// them, which is the numbering that SpawnpointId indexes into.
			var spawnPoints = state.Map.GetEntitySpawnPoints(_objectSerializer, blueprint, TroopSpawnPointType.Default)
				.Concat(state.Map.GetEntitySpawnPoints(_objectSerializer, blueprint, TroopSpawnPointType.Defence)).ToArray();
			foreach (var troop in troops)
			{
				var battleTroop = _battleFacade.Troops.Create(troop, commander.Id, state);
				// SpawnpointId is an index into the combined array. With 3 default points and 2
				// defence points, id 3 is the first defence point. First throws if a troop has no
				// placement, and an id past the end of the array throws as well.
				battleTroop.Position = spawnPoints[placements.First(x => x.TroopId == troop.Id).SpawnpointId].Point;
				state.BattleTroops.Add(battleTroop);
			}
		}
	}
}
