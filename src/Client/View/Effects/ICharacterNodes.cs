using UnityEngine;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// The points of a character figure where effects, numbers and speech attach: its head, its
    /// chest in the idle pose, and where its dialogue shows.
    /// </summary>
    public interface ICharacterNodes
    {
        Transform HeadNode { get; }
        Transform IdleChestNode { get; }
        Transform DialogueNode { get; }
    }
}
