namespace SongsOfConquest.SocialPlatforms
{
    public static class PlatformMaskExtensions
    {
        /// <summary>Whether the platform is one of the set.</summary>
        public static bool Includes(this PlatformMask mask, Platform platform)
        {
            var bit = (PlatformMask)(1 << (int)platform);
            return (mask & bit) != 0;
        }
    }
}
