using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace Fennelia.AtmosphereNS
{
    /// <summary>
    /// The weather nodes currently on the map, and the weather they give at a world position.
    /// </summary>
    public static class Atmosphere
    {
        private static readonly List<IAtmosphereComponent> _nodes = new List<IAtmosphereComponent>();

        public static IReadOnlyList<IAtmosphereComponent> Nodes => _nodes;

        public static void AddNode(IAtmosphereComponent node)
        {
            if (node != null && !_nodes.Contains(node))
            {
                _nodes.Add(node);
            }
        }

        public static void RemoveNode(IAtmosphereComponent node)
        {
            _nodes.Remove(node);
        }

        /// <summary>
        /// The base weather blended towards every node by that node's influence at the position;
        /// nodes are applied in the order they were added.
        /// </summary>
        public static AtmosphereCondition Evaluate(float3 position, AtmosphereCondition baseCondition)
        {
            var result = baseCondition;
            foreach (var node in _nodes)
            {
                result = AtmosphereCondition.Lerp(result, node.Condition, GetInfluence(node, position));
            }

            return result;
        }

        /// <summary>
        /// 1 within the node's radius on the ground plane, falling linearly to 0 at radius plus
        /// blend distance.
        /// </summary>
        public static float GetInfluence(IAtmosphereComponent node, float3 position)
        {
            var center = node.Position;
            var dx = position.x - center.x;
            var dz = position.z - center.z;
            var distance = (float)Math.Sqrt(dx * dx + dz * dz);
            if (distance <= node.Radius)
            {
                return 1f;
            }

            if (node.BlendDistance <= 0f)
            {
                return 0f;
            }

            return Math.Max(0f, 1f - (distance - node.Radius) / node.BlendDistance);
        }
    }
}
