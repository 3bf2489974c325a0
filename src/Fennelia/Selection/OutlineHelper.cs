using System.Collections.Generic;
using UnityEngine;

namespace Fennelia.Selection
{
    /// <summary>
    /// Records which objects are outlined and in which colour; the outline itself is not drawn.
    /// </summary>
    public static class OutlineHelper
    {
        private static readonly Dictionary<Transform, Color> _outlines = new Dictionary<Transform, Color>();

        public static void SetOutline(Transform root, Color color)
        {
            if (root == null)
            {
                return;
            }

            _outlines[root] = color;
        }

        public static void ClearOutline(Transform root)
        {
            if (root == null)
            {
                return;
            }

            _outlines.Remove(root);
        }
    }
}
