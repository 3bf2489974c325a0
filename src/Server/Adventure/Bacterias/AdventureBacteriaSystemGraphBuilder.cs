/*
 * Builds the adventure bacteria graph from the gamestate. One global adventure node sits at the
 * root, with map entities that have no existing owning team beneath it. Each team then hangs below
 * the root with its owned entities and their stored troops, its researches, and its commanders
 * with their troops and artifacts. Nodes come from a shared pool and are tracked in one list, so
 * each Rebuild first hands the previous graph's nodes back, and Dispose does the same. Almost
 * every parent-child pair gets an inherited relation one way and a directed relation back, which
 * the modifier handlers later follow to find a commander, team or adventure node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Server.Bacterias;
using SongsOfConquest.Server.Gamestate;

namespace SongsOfConquest.Server.Adventure.Bacterias
{
    public class AdventureBacteriaSystemGraphBuilder : IBacteriaSystemGraphBuilder, IDisposable
    {
        private const string _graphPlotterPrefix = "AdventureBacteriaGraph_Team_";
        private IServerAdventureFacade _adventureFacade;
        private BacteriaSystemNode.Pool _nodePool;
        /// <summary>
        /// Every node spawned since the last despawn, and the only record used to hand nodes back
        /// to the pool, so each node must be created through AddNode.
        /// </summary>
        private List<IBacteriaSystemNode> _allSpawnedNodes = new List<IBacteriaSystemNode>();

        public AdventureBacteriaSystemGraphBuilder(IServerAdventureFacade adventureFacade, BacteriaSystemNode.Pool nodePool)
        {
            if (adventureFacade == null)
            {
                 throw new ArgumentNullException(nameof(adventureFacade));
            }

            if (nodePool == null)
            {
                 throw new ArgumentNullException(nameof(nodePool));
            }

            _adventureFacade = adventureFacade;
            _nodePool = nodePool;
        }

        /// <summary>
        /// Discards the previous graph and builds a new one. The returned list is a separate copy,
        /// so the next Rebuild's Clear does not empty it, though the nodes in it are despawned
        /// then.
        /// </summary>
        public List<IBacteriaSystemNode> Rebuild()
        {
            // Returns the last graph's nodes to the pool first; without this the old nodes would
            // stay in the list next to the new ones.
            DespawnAllNodes();
            var nodeAdventure = AddNode(_adventureFacade.GetGlobalNode());

            foreach (var entityState in _adventureFacade.MapEntities.AllStates)
            {
                // Hidden entities and entities carrying no bacteria get no node; the team loop
                // below uses the same filter.
                if(entityState.IsVisibleInGame == false || entityState.Bacterias.Count == 0)
                {
                    continue;
                }

                int entityOwnerId = _adventureFacade.MapEntities.GetOwningTeamId(entityState.Id);

                // An owner id of -1, or an id for which Teams.Get returns null, keeps the entity
                // here under the adventure node. Entities of an existing team are skipped so they
                // do not get a second node in the team loop.
                if(entityOwnerId != -1 && _adventureFacade.Teams.Get(entityOwnerId) != null)
                {
                    continue; // Will be made when building team structure
                }

                var nodeEntity = AddNode(entityState);

                AddInheritedRelation(nodeAdventure, nodeEntity);
                AddDirectedRelation(nodeEntity, nodeAdventure);
            }

            for (int teamIndex = 0; teamIndex < _adventureFacade.Teams.All.Length; teamIndex++)
            {
                var team = _adventureFacade.Teams.All[teamIndex];
                // Every team gets a node, even one with no bacteria, since its entities,
                // researches and commanders hang below it.
                var nodeTeam = AddNode(team);
                AddInheritedRelation(nodeAdventure, nodeTeam);
                AddDirectedRelation(nodeTeam, nodeAdventure);

                foreach (var entity in _adventureFacade.MapEntities.GetAllOwnedEntities(team.Id))
                {
                    if(entity.IsVisibleInGame == false || entity.Bacterias.Count == 0)
                    {
                        continue;
                    }
                    
                    // Single throws if no state, or more than one, has this id. The node is built
                    // from the state found in AllStates, not from the owned entity object.
                    var entityState = _adventureFacade.MapEntities.AllStates.Single(x => x.Id == entity.Id);
                    var nodeEntity = AddNode(entityState);
                    AddInheritedRelation(nodeTeam, nodeEntity);
                    AddDirectedRelation(nodeEntity, nodeTeam);

                    var storedTroops = _adventureFacade.MapEntities.GetStoredTroops(entity.Id);
                    if (storedTroops != null && storedTroops.Length > 0)
                    {
                        for (int stIndex = 0; stIndex < storedTroops.Length; stIndex++)
                        {
                            var storedTroop = storedTroops[stIndex];
                            var nodeStoredTroop = AddNode(storedTroop);
                            AddInheritedRelation(nodeEntity, nodeStoredTroop);
                            AddDirectedRelation(nodeStoredTroop, nodeEntity);
                        }
                    }
                }

                // Research is linked the other way round from every other pair: the research node
                // holds the inherited relation to the team, and the team holds the directed
                // relation to the research.
                var researches = _adventureFacade.Research.GetAllForTeam(team.Id, false);
                foreach (var research in researches)
                {
                    var researchNode = AddNode(research);
                    AddInheritedRelation(researchNode, nodeTeam);
                    AddDirectedRelation(nodeTeam, researchNode);
                }
                

                var commanders = _adventureFacade.Commanders.GetForTeam(team.Id, false, team.GetIsNeutral());
                foreach (var commander in commanders)
                {
                    var commanderNode = AddNode(commander);
                    AddInheritedRelation(nodeTeam, commanderNode);
                    AddDirectedRelation(commanderNode, nodeTeam);

                    // Troops and artifacts are read per commander and linked below the commander
                    // node, so each holds a directed relation to its commander.
                    var commanderTroops = _adventureFacade.Troops.GetForCommander(commander.Id);
                    foreach (var troop in commanderTroops)
                    {
                        var troopNode = AddNode(troop);
                        AddInheritedRelation(commanderNode, troopNode);
                        AddDirectedRelation(troopNode, commanderNode);
                    }

                    var artifacts = _adventureFacade.Artifacts.GetForOwner(commander.Id);
                    foreach (var artifact in artifacts)
                    {
                        var artifactNode = AddNode(artifact);
                        AddInheritedRelation(commanderNode, artifactNode);
                        AddDirectedRelation(artifactNode, commanderNode);
                    }
                }
            }

            return _allSpawnedNodes.ToList();
        }

        private void AddInheritedRelation(IBacteriaSystemNode from, IBacteriaSystemNode to)
        {
            from.AddInheritedRelation(to);
        }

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

        /// <summary>
        /// Casts back to the concrete BacteriaSystemNode that the pool's Despawn takes. The list is
        /// cleared afterwards, so a repeated call does nothing.
        /// </summary>
        private void DespawnAllNodes()
        {
            for (int i = 0; i < _allSpawnedNodes.Count; i++)
            {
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
