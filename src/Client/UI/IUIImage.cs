using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>A UI element that shows a sprite.</summary>
    public interface IUIImage
    {
        Sprite Sprite { get; set; }
        Color SpriteColor { get; set; }
        Material Material { get; set; }
        bool PreserveAspect { get; set; }
        float FillAmount { get; set; }
        void SetNativeSize();
    }
}
