namespace SongsOfConquest.Client.UI
{
    /// <summary>A UI element that has a selectable (for navigation and interactability).</summary>
    public interface IUISelectableHolder
    {
    }
}
