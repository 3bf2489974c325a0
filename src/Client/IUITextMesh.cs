namespace SongsOfConquest.Client
{
    /// <summary>A text on the UI whose text can be read and replaced.</summary>
    public interface IUITextMesh
    {
        string Text { get; set; }
    }
}
