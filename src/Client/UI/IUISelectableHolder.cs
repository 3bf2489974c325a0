using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
    /// <summary>A UI element that has a selectable (for navigation and interactability).</summary>
    public interface IUISelectableHolder
    {
        Selectable GetSelectable();
    }
}
