namespace SongsOfConquest.Client.UI
{
    /// <summary>A UI element that shows a sprite.</summary>
    public interface IUIImage
    {
    }
}
