namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>Which platform and store this build runs on, and the test branch it came from.</summary>
    public class PlatformInformation
    {
        public PlatformInformation(Platform platform, StandaloneVendor standaloneVendor, string betaName)
        {
            Platform = platform;
            StandaloneVendor = standaloneVendor;
            BetaName = betaName ?? string.Empty;
        }

        /// <summary>The offline build: the plain platform, no store, no test branch.</summary>
        public static PlatformInformation Local() => new PlatformInformation(Platform.Common, StandaloneVendor.None, string.Empty);

        public Platform Platform { get; }

        public StandaloneVendor StandaloneVendor { get; }

        /// <summary>Test branch name; empty for the regular release.</summary>
        public string BetaName { get; }
    }
}
