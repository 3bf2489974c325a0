using System.Collections.Generic;
using System.Threading;
using Bitwave.Platform;
using Cysharp.Threading.Tasks;

namespace SongsOfConquest.SocialPlatforms
{
    /// <summary>Facts about the platform and its signed-in user that online play needs.</summary>
    public interface IPlatformUtility
    {
        Platform CurrentPlatform { get; }

        /// <summary>Network id of the primary signed-in user.</summary>
        NativeUserID PrimaryUserNetworkID { get; }

        /// <summary>The user id written as text (as players report it), or null when it is not one.</summary>
        NativeUserID TryParseFromString(string userId);

        /// <summary>Whether parental or platform restrictions allow playing with anyone's content.</summary>
        bool CanPlayWithUnrestrictedContent();

        /// <summary>The crossplay groups the user may join.</summary>
        UniTask<IReadOnlyList<CrossplayRealm>> GetAvailableCrossplayRealms(bool forceUpdate, CancellationToken cancellationToken);
    }
}
