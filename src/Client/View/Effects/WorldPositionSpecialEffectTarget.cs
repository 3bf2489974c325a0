using UnityEngine;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// A special effect target that is only a place in the world (a tile, a clicked point): all
    /// its attachment points are that place.
    /// </summary>
    public class WorldPositionSpecialEffectTarget : ISpecialEffectTarget
    {
        private class PositionNodes : ICharacterNodes
        {
            private readonly Transform _node;

            public PositionNodes(Transform node)
            {
                _node = node;
            }

            public Transform HeadNode => _node;
            public Transform IdleChestNode => _node;
            public Transform DialogueNode => _node;
        }

        private readonly Vector3 _position;
        private PositionNodes _nodes;

        public WorldPositionSpecialEffectTarget(Vector3 position)
        {
            _position = position;
        }

        public ICharacterNodes CharacterNodes
        {
            get
            {
                if (_nodes == null)
                {
                    var node = new GameObject(nameof(WorldPositionSpecialEffectTarget)).transform;
                    node.position = _position;
                    _nodes = new PositionNodes(node);
                }
                return _nodes;
            }
        }
    }
}
