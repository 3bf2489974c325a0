namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>Which players a lobby admits: those of every platform, or only of the host's platform.</summary>
    public enum CrossplayRealm
    {
        Crossplay = 0,
        PlatformOnly = 1,
    }
}
