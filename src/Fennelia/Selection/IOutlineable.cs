using System;
using UnityEngine;

namespace Fennelia.Selection
{
    /// <summary>
    /// Something that can be outlined in a colour to show hover or selection.
    /// </summary>
    public interface IOutlineable
    {
        Action<Color> OnSetOutline { get; set; }
        Action OnClearedOutline { get; set; }
        void SetOutline(Color color);
        void ClearOutline();
    }
}
