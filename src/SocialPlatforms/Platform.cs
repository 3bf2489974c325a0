namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>
    /// The distribution platform a build runs on. Common is the plain build sold without a
    /// store account; Windows, Mac and Linux are the operating systems' own stores.
    /// </summary>
    public enum Platform
    {
        Common = 0,
        Steam = 1,
        Epic = 2,
        Windows = 3,
        Mac = 4,
        Linux = 5,
        PlayStation = 6,
        Console = 7,
    }
}
