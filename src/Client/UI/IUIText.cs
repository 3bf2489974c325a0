using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>A UI element that shows a text.</summary>
    public interface IUIText
    {
        Color TextColor { get; set; }
    }
}
