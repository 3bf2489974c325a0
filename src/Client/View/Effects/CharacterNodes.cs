using UnityEngine;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// The attachment points of a figure, set on its prefab; a point left unset is the figure's
    /// own transform.
    /// </summary>
    public class CharacterNodes : MonoBehaviour, ICharacterNodes
    {
        [SerializeField] private Transform _headNode;
        [SerializeField] private Transform _idleChestNode;
        [SerializeField] private Transform _dialogueNode;

        public Transform HeadNode => _headNode != null ? _headNode : transform;
        public Transform IdleChestNode => _idleChestNode != null ? _idleChestNode : transform;
        public Transform DialogueNode => _dialogueNode != null ? _dialogueNode : HeadNode;
    }
}
