/*
 * Passes the ITransform members straight through to this object's own transform and game object.
 */
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>An ITransform over the engine transform of its game object.</summary>
    public class UnityTransform : MonoBehaviour, ITransform
    {
        public Transform MonoTransform => transform;

        public Vector3 Position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Vector3 LocalPosition
        {
            get => transform.localPosition;
            set => transform.localPosition = value;
        }

        public bool Active
        {
            get => gameObject.activeSelf;
            // Reads activeSelf, so it stays true while a parent is inactive.
            set => gameObject.SetActive(value);
        }

        /// <summary>
        /// Hands the work to TransformChildren.DestroyAll, which detaches each child at once.
        /// </summary>
        public void DestroyAllChildren(bool immediate = false) => TransformChildren.DestroyAll(transform, immediate);
    }
}
