namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>The store a desktop build was bought from; None for a build without a store.</summary>
    public enum StandaloneVendor
    {
        None = 0,
    }
}
