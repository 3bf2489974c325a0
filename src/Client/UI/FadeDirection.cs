namespace SongsOfConquest.Client.UI
{
    /// <summary>Whether a fade shows (fades in) or hides (fades out).</summary>
    public enum FadeDirection
    {
        FadeIn,
        FadeOut,
    }
}
