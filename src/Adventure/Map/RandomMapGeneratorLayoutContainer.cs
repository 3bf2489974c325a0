/*
 * Holds a named map generator layout together with per-node metadata, and keeps grouped elements
 * consistent. SyncLayout runs four passes: nodes, node children, connections and metadata. Each
 * pass collects elements by group number, skips group 0, takes the first member in array order as
 * the template, and copies a fixed set of its settings onto every member of that group. The
 * metadata pass matches layout nodes and children to NodeMetadata entries by id. Nothing is synced
 * until SyncLayout is called.
 */
using System.Linq;
using Fennelia.MapGenerator;
using Unity.Mathematics;

namespace SongsOfConquest.Adventure.Map
{
    /// <summary>
    /// Per-node settings kept beside the layout and found by id, not by position.
    /// </summary>
    [System.Serializable]
    public class NodeMetadata
    {
        /// <summary>
        /// Matched against the ids of layout nodes and children. Both TryGetMetadata and
        /// SyncMetadata use the first entry carrying a given id.
        /// </summary>
        public int                            id;
        public AdventureMapEntities[]         primaryBuilding;
        public string[]                       regionIdentifier;
        public bool                           isClaimed;
        public bool                           largeCenterArea;
        public int2                           difficulty;
        public GuardTier                      guardTier;
    }
    
    [System.Serializable]
    public class RandomMapGeneratorLayoutContainer
    {
        public string                                        name;
        public bool                                          isForced;
        public MapGeneratorLayout                            layout;
        public bool                                          isOfficial;

        /// <summary>
        /// Set only by the constructor. SyncMetadata changes fields of its entries, but the array
        /// is never resized.
        /// </summary>
        private NodeMetadata[]                               _nodeMetadata;

        public RandomMapGeneratorLayoutContainer(string name, bool isForced, MapGeneratorLayout layout, bool isOfficial, NodeMetadata[] nodeMetadata)
        {
            this.name = name;
            this.isForced = isForced;
            this.layout = layout;
            this._nodeMetadata = nodeMetadata;
            this.isOfficial = isOfficial;
        }

        /// <summary>
        /// Linear search by id. Returns the first match, or false with null when no entry has that
        /// id.
        /// </summary>
        public bool TryGetMetadata(int nodeId, out NodeMetadata metadata)
        {
            for (int i = 0; i < _nodeMetadata.Length; i++)
            {
                metadata = _nodeMetadata[i];
                if (metadata.id == nodeId)
                {
                    return true;
                }
            }

            metadata = null;
            return false;
        }

        public void SyncLayout()
        {
            SyncNodes();
            SyncNodeChildren();
            SyncConnections();
            SyncMetadata();
        }
        
        private void SyncNodes()
        {
            // Pairs each node with its position so group members can be written back by index.
            var nodes = layout.nodes
                .Select((x, index) => new
                {
                    index = index,
                    group = x.group
                })
                .ToArray();
            
            var uniqueGroups = nodes
                .Select(x => x.group)
                .Distinct()
                .ToArray();
 
            for (int i = 0; i < uniqueGroups.Length; i++)
            {
                var group = uniqueGroups[i];
                // Group 0 means ungrouped, and those nodes are left alone.
                if (group == 0)
                {
                    continue;
                }

                var groupedNodes = nodes
                    .Where(x => x.group == group)
                    .ToArray();

                // The template is the group's first node in array order. For groups [0, 3, 3, 7],
                // node 0 is untouched, node 2 takes node 1's fill, spawnChance, largeCenterArea
                // and difficultyModifier, and node 3 copies itself.
                var main = layout.nodes[groupedNodes.First().index];

                foreach (var node in groupedNodes)
                {
                    // The element is read, edited and stored back, so the change holds even if
                    // nodes are value types.
                    var copy = layout.nodes[node.index];
                    copy.fill             = main.fill;
                    copy.spawnChance      = main.spawnChance;
                    copy.largeCenterArea  = main.largeCenterArea;
                    copy.difficultyModifier = main.difficultyModifier;
                    layout.nodes[node.index] = copy;
                }
            }
        }

        private void SyncNodeChildren()
        {
            // Flattens every child of every node into one list holding its parent's position and
            // its own, so one child group can span several parent nodes.
            NodeChildContainer[] children = layout.nodes
                .SelectMany((node, nodeIndex) =>
                {
                    var result = new NodeChildContainer[node.children.count];
                    
                    for (int i = 0; i < node.children.count; i++)
                    {
                        var child = node.children[i];
                        result[i] = new NodeChildContainer
                        {
                            group          = child.group,
                            nodeIndex      = nodeIndex,
                            childIndex  = i
                        };
                    }

                    return result;
                })
                .ToArray();
            
            var uniqueGroups = children
                .Select(x => x.group)
                .Distinct()
                .ToArray();

            for (int i = 0; i < uniqueGroups.Length; i++)
            {
                var group = uniqueGroups[i];
                if (group == 0)
                {
                    continue;
                }

                var groupedNodes = children
                    .Where(x => x.group == group)
                    .ToArray();

                // The template is the first grouped child in node order, then in child order.
                var main = layout.nodes[groupedNodes.First().nodeIndex].children[groupedNodes.First().childIndex];

                foreach (var node in groupedNodes)
                {
                    var parentNode = layout.nodes[node.nodeIndex];
                    var copy       = parentNode.children[node.childIndex];
                    
                    copy.difficulty             = main.difficulty;
                    copy.spawnChance            = main.spawnChance;
                    copy.road                   = main.road;
                    copy.guardChance            = main.guardChance;
                    copy.parentGrowthBeforeBirth = main.parentGrowthBeforeBirth;
                    copy.fill                   = main.fill;
                    copy.difficultyModifier     = main.difficultyModifier;
                    copy.largeCenterArea        = main.largeCenterArea;

                    // Both writes are needed: the edited child goes back into its parent, then the
                    // parent goes back into the node array.
                    parentNode.children[node.childIndex] = copy;
                    layout.nodes[node.nodeIndex] = parentNode;
                }
            }
        }

        private void SyncConnections()
        {
            // Uses the same grouping as SyncNodes, applied to connections, with the group's first
            // connection as the template.
            var nodes = layout.connections
                .Select((x, index) => new
                {
                    index = index,
                    group = x.group
                })
                .ToArray();
            
            var uniqueGroups = nodes
                .Select(x => x.group)
                .Distinct()
                .ToArray();
 
            for (int i = 0; i < uniqueGroups.Length; i++)
            {
                var group = uniqueGroups[i];
                if (group == 0)
                {
                    continue;
                }

                var groupedConnections = nodes
                    .Where(x => x.group == group)
                    .ToArray();

                var main = layout.connections[groupedConnections.First().index];

                foreach (var connection in groupedConnections)
                {
                    var copy = layout.connections[connection.index];
                    copy.difficulty             = main.difficulty;
                    copy.spawnChance            = main.spawnChance;
                    copy.road                   = main.road;
                    copy.guardTier              = main.guardTier;
                    copy.guardChance            = main.guardChance;
                    layout.connections[connection.index] = copy;
                }
            }
        }

        private void SyncMetadata()
        {
            // Nodes and children are listed together with their position in _nodeMetadata, or -1
            // when no entry has their id. Nodes come first, so a node is the template when a group
            // holds both.
            var allNodes = layout.nodes
                .Select((x, index) => new
                {
                    id = x.id,
                    group = x.group,
                    index = GetNodeMetadataIndex(x.id)
                })
                .ToList();

            var allChildren = layout.nodes
                .SelectMany((node, nodeIndex) =>
                {
                    var result = new MapGeneratorLayoutNodeChild[node.children.count];
                    
                    for (int i = 0; i < node.children.count; i++)
                    {
                        result[i] = node.children[i];
                    }

                    return result;
                });
            
            allNodes.AddRange(allChildren
                .Select(x => new
                {
                    id = x.id,
                    group = x.group,
                    index = GetNodeMetadataIndex(x.id)
                }));
            
            var uniqueGroups = allNodes
                .Select(x => x.group)
                .Distinct()
                .ToArray();
 
            for (int i = 0; i < uniqueGroups.Length; i++)
            {
                var group = uniqueGroups[i];
                if (group == 0)
                {
                    continue;
                }

                // Members without metadata are dropped, and a group in which none of them has
                // metadata is skipped.
                var groupedNodes = allNodes
                    .Where(x => x.group == group && x.index >= 0)
                    .ToArray();

                if (groupedNodes.Length == 0)
                {
                    continue;
                }

                // NodeMetadata is a class, so copy is the same object and its fields change in
                // place; storing it back leaves the array holding the same reference.
                var main = _nodeMetadata[groupedNodes.First().index];

                foreach (var groupedNode in groupedNodes)
                {
                    var copy = _nodeMetadata[groupedNode.index];
                    copy.isClaimed               = main.isClaimed;
                    copy.largeCenterArea         = main.largeCenterArea;
                    copy.primaryBuilding         = main.primaryBuilding;
                    copy.regionIdentifier        = main.regionIdentifier;
                    copy.difficulty              = main.difficulty;
                    _nodeMetadata[groupedNode.index] = copy;
                }
            }
        }

        /// <summary>
        /// Returns the position of the first entry with this id, or -1.
        /// </summary>
        private int GetNodeMetadataIndex(int id)
        {
            for (int i = 0; i < _nodeMetadata.Length; i++)
            {
                if (_nodeMetadata[i].id == id)
                {
                    return i;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Locates a child by its parent node's position and by its own position in that node's
        /// children.
        /// </summary>
        private struct NodeChildContainer
        {
            public int group;
            public int nodeIndex;
            public int childIndex;
        }
    }
}
