using Zenject;
using System.Collections.Generic;
using SongsOfConquest.Common.Gamestate;
using System;
using System.Linq;
using UnityEngine;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common;
using SongsOfConquest.Server.Bacterias;
using Bitwave.Platform.ModIO.Interface;
using ModManagement;

namespace SongsOfConquest.Server.Battle.Bacterias
{
    /// <summary>
    /// Builds the node graph: battle, then teams, then commanders, then troops and artifacts.
    /// Research links upward to the team, and neutral entities hang off the battle. Inherited
    /// relations point down the tree and directed relations point back up.
    /// </summary>
    public class BattleBacteriaSystemGraphBuilder : IBacteriaSystemGraphBuilder, IDisposable
    {
        private IServerBattleFacade                 _battleFacade;
        private BacteriaSystemNode.Pool             _nodePool;
        private List<IBacteriaSystemNode>           _allSpawnedNodes = new List<IBacteriaSystemNode>();

        private const string _graphPlotterPrefix = "BattleBacteriaGraph_Team_";

        public BattleBacteriaSystemGraphBuilder
        (
            IServerBattleFacade battleFacade,
            BacteriaSystemNode.Pool nodePool
        )
        {
            if(battleFacade == null)
            {
                throw new ArgumentNullException(nameof(battleFacade));
            }

            if(nodePool == null)
            {
                throw new ArgumentNullException(nameof(nodePool));
            }

            this._battleFacade = battleFacade;
            this._nodePool = nodePool;
        }

        public List<IBacteriaSystemNode> Rebuild()
        {
            //Most likely there is a more efficient way to do this, but for first implementation we are just going to clear out old nodes
            DespawnAllNodes();

            var battleNode = AddNode(_battleFacade.GetBattleNode());

            foreach(var mapEntity in _battleFacade.MapEntities.AllStates)
            {
                //Only add map entities that are visible.
                //Bases are also allowed to be added regardless of visibility
                if(!mapEntity.IsVisibleInGame && mapEntity.BlueprintId != (int)EntityType.BASE)
                {
                    continue;
                }

                //Also don't add an entity and all its children into the tree unless there is at least one bacteria assigned to it
                if (mapEntity.Bacterias.Count == 0)
                {
                    continue;
                }

                //If an entity belongs to a non-neutral team, then we don't need to add the standalone node since it will already be added by the team
                var teamId = _battleFacade.MapEntities.GetOwningTeamId(mapEntity.Id);

                // Entities with no owning team (-1) or with a neutral team are added here; the
                // rest are added under their team below.
                if(teamId != -1 && _battleFacade.Teams.Get(teamId).GetIsNeutral() == false)
                {
                    continue;
                }

                var rootNode = AddNode(mapEntity);
                AddInheritedRelation(battleNode, rootNode);
                AddDirectedRelation(rootNode, battleNode);
            }


            foreach (var team in _battleFacade.Teams.All)
            {
                var teamNode = AddNode(team);
                AddInheritedRelation(battleNode, teamNode);
                AddDirectedRelation(teamNode, battleNode);

                foreach (var mapEntity in _battleFacade.MapEntities.GetAllOwnedEntities(team.Id))
                {
                    //Only add map entities that are visible.
                    //Bases are also allowed to be added regardless of visibility
                    if(!mapEntity.IsVisibleInGame && mapEntity.BlueprintId != (int)EntityType.BASE)
                    {
                        continue;
                    }

                    //Also don't add an entity and all its children into the tree unless there is at least one bacteria assigned to it
                    if (mapEntity.Bacterias.Count == 0)
                    {
                        continue;
                    }

                    // Entities of a neutral team are already added under the battle node above.
                    if (_battleFacade.Teams.Get(team.Id).GetIsNeutral())
                    {
                        continue;
                    }

                    // Single throws unless exactly one state in AllStates has this id.
                    var rootNode = AddNode(_battleFacade.MapEntities.AllStates.Single(x => x.Id == mapEntity.Id));
                    AddInheritedRelation(teamNode, rootNode);
                    AddDirectedRelation(rootNode, teamNode);
                }

                foreach(var research in _battleFacade.Research.GetAllForTeam(team.Id, false))
                {
                    var researchNode = AddNode(research);
                    // Unlike the other links, the inherited link goes from research to the team,
                    // so research passes its modifiers up to the team.
                    AddInheritedRelation(researchNode, teamNode);
                    AddDirectedRelation(teamNode, researchNode);
                }

                // Every team has to have a commander, because commander.Id is used for the
                // artifact lookup.
                var commander = _battleFacade.Commanders.GetForTeam(team.Id);
                var commanderNode = AddNode(commander);
                AddInheritedRelation(teamNode, commanderNode);
                AddDirectedRelation(commanderNode, teamNode);

                var alliedTroops = _battleFacade.Troops.GetAllAlliesOf(team.Id).ToList();
                for (int j = 0; j < alliedTroops.Count; j++)
                {
                    var troop = alliedTroops[j];
                    var troopNode = AddNode(troop);
                    AddInheritedRelation(commanderNode, troopNode);
                    AddDirectedRelation(troopNode, commanderNode);
                }

                foreach (var artifact in _battleFacade.Artifacts.GetForOwner(commander.Id))
                {
                    var artifactNode = AddNode(artifact);
                    AddInheritedRelation(commanderNode, artifactNode);
                    AddDirectedRelation(artifactNode, commanderNode);
                }
            }

            // A copy is returned, so the caller's list is not affected when the next rebuild
            // clears the internal one.
            return _allSpawnedNodes.ToList();
        }

        /// <summary>
        ///     Inherited relation means that the modifier should apply everything from a 
        ///     parent node to a child node
        /// </summary>
        /// <param name="from"> The starting node</param>
        /// <param name="to"> The child node to apply the modifier to</param>
        private void AddInheritedRelation(IBacteriaSystemNode from, IBacteriaSystemNode to)
        {
            from.AddInheritedRelation(to);
        }

        /// <summary>
        ///     Directed relation means that the modifier should apply changes from
        ///     a node to all of its inherited nodes
        /// </summary>
        /// <param name="from">The originating node</param>
        /// <param name="to">The target to apply the node to</param>
        private void AddDirectedRelation(IBacteriaSystemNode from, IBacteriaSystemNode to)
        {
            from.AddDirectedRelation(to);
        }

        private IBacteriaSystemNode AddNode(IBacteriaOwner value)
        {
            var spawnedNode = _nodePool.Spawn(value);
            _allSpawnedNodes.Add(spawnedNode);

            return spawnedNode;
        }

        private void DespawnAllNodes()
        {
            for(int i = 0; i < _allSpawnedNodes.Count; i++)
            {
                // The cast assumes every node came from this pool's Spawn.
                _nodePool.Despawn((BacteriaSystemNode)_allSpawnedNodes[i]);
            }

            _allSpawnedNodes.Clear();
        }

        public void Dispose()
        {
            DespawnAllNodes();
        }
    }
}
