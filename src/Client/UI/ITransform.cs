using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A place in the scene: its engine transform, its world and local position, whether it is
    /// active, and the removal of its children.
    /// </summary>
    public interface ITransform
    {
        Transform MonoTransform { get; }
        Vector3 Position { get; set; }
        Vector3 LocalPosition { get; set; }
        bool Active { get; set; }

        /// <summary>Destroys every child, at once when immediate, else at the end of the frame.</summary>
        void DestroyAllChildren(bool immediate = false);
    }
}
