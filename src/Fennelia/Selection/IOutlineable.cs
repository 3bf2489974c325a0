using UnityEngine;

namespace Fennelia.Selection
{
    /// <summary>
    /// Something that can be outlined in a colour to show hover or selection.
    /// </summary>
    public interface IOutlineable
    {
        void SetOutline(Color color);
        void ClearOutline();
    }
}
