using System;

namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>A set of platforms; each platform is the bit at its Platform value.</summary>
    [Flags]
    public enum PlatformMask
    {
        Common = 1 << Platform.Common,
        Steam = 1 << Platform.Steam,
        Epic = 1 << Platform.Epic,
        Windows = 1 << Platform.Windows,
        Mac = 1 << Platform.Mac,
        Linux = 1 << Platform.Linux,
        PlayStation = 1 << Platform.PlayStation,
        Console = 1 << Platform.Console,
    }
}
