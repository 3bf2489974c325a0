using System;

namespace Fennelia.SocialPlatforms
{
    /// <summary>The signed-in user of the social platform the game runs on.</summary>
    public interface ISocialManager
    {
        /// <summary>Raised when the user signs in or out.</summary>
        event Action OnAuthenticationChanged;

        bool IsLoggedIn { get; }

        string userId { get; }

        string PlatformName { get; }

        /// <summary>Name of the test branch the game was started from; empty for the regular release.</summary>
        string CurrentBetaName { get; }
    }
}
