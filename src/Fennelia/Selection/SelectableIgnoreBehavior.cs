using UnityEngine;

namespace Fennelia.Selection
{
    /// <summary>
    /// Marks an object, and everything under it, as not part of its parent's selectable shape:
    /// raycasts, outlines and selection bounds skip its renderers.
    /// </summary>
    public class SelectableIgnoreBehavior : MonoBehaviour
    {
    }
}
