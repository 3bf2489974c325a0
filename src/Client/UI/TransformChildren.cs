using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>Removal of the children of a transform.</summary>
    public static class TransformChildren
    {
        public static void DestroyAll(Transform parent, bool immediate)
        {
            if (parent == null)
            {
                return;
            }
            var children = new List<Transform>();
            for (int i = 0; i < parent.childCount; i++)
            {
                children.Add(parent.GetChild(i));
            }
            foreach (var child in children)
            {
                // Detached at once either way, so the parent has no children after this call.
                child.SetParent(null);
                Object.Destroy(child.gameObject);
            }
        }
    }
}
