using System.Collections.Generic;

namespace Fennelia.AtmosphereNS
{
    /// <summary>
    /// The weather nodes currently on the map, and the weather they give at a world position.
    /// </summary>
    public static class Atmosphere
    {
        private static readonly List<IAtmosphereComponent> _nodes = new List<IAtmosphereComponent>();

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
    }
}
